/*
 * Fills a fixed set of score rows from one of two sources: scores stored locally as JSON in
 * PlayerPrefs, or a list of server score records. It shows the stretch of ranks that holds the
 * player's latest score. Awake collects the row tabs and paints defaults. Each populate call then
 * writes names, scores and absolute ranks, recolors the rows and records in playerScorePosition
 * which tab holds the player's row. Update reads that index every frame to pulse the row's width,
 * and only the local path caches its sorted list in latestScores for ShowTopTenScores to redraw
 * from the top.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using PriteFen;
using System.Linq;
using Newtonsoft.Json;

namespace Mibelia
{
    public class UIScoreListGeneric : MonoBehaviour
    {
        public Transform listLayout;
        public UIScoreTab[] scoreTabs;
        public Color[] listColors;
        public Color currentScoreColor;
        public Color userOtherScoreColor;

        /// <summary>
        /// Index into scoreTabs of the row showing the player's latest score; -1 means none, and
        /// both populate methods set it to -1 before searching.
        /// </summary>
        private int playerScorePosition = -1;
        /// <summary>
        /// Sorted local scores, best first, kept for ShowTopTenScores; it stays null until a local
        /// load reaches the sorting step.
        /// </summary>
        private List<LocationScore> latestScores;
    
        void Awake()
        {
            // Replaces any inspector-assigned array with the tabs found under listLayout in
            // hierarchy order, so on-screen tab order is rank order.
            scoreTabs = listLayout.GetComponentsInChildren<UIScoreTab>();
            for (int i = 0; i < scoreTabs.Length; i++)
            {
                // listColors must hold at least one color or the modulo throws; colors cycle by
                // index, e.g. with three colors tab 3 gets color 0.
                scoreTabs[i].SetTabColor(listColors[i%listColors.Length]);
                scoreTabs[i].rankText.text = (i + 1).ToString();
                scoreTabs[i].gemsText.text = "999";
                scoreTabs[i].timeText.text = "Rehaboo!";
            }
        }

        void Update()
        {
            if (scoreTabs == null) return;
        
            if (playerScorePosition >= 0 && playerScorePosition < scoreTabs.Length)
            {
                // Width swings as 1.05 + 0.05·sin(4t), i.e. between 1.0 and 1.1 roughly every 1.57
                // seconds; the populate methods set scales back when the highlighted row changes.
                scoreTabs[playerScorePosition].transform.localScale = new Vector2(1.05f + Mathf.Sin(Time.time * 4f) * 0.05f, 1f);
            }
        }

        public void PopulateScoreListWithLocalScores()
        {
            string scoresJson = PlayerPrefs.GetString("localscores", "");
        
            // The empty-string default means no key was stored, so every row is blanked and
            // playerScorePosition keeps its previous value.
            if (scoresJson.Equals(""))
            {
                for (int i = 0; i < scoreTabs.Length; i++)
                {
                    scoreTabs[i].SetBlank();
                }
                return;
            }

            // The stored arrays are indexed by the current program value cast to int, so their
            // order follows that enum.
            LocalScores loadedScores = JsonUtility.FromJson<LocalScores>(scoresJson);
        
            // If there are no scores for current program stored
            if (loadedScores.scoreArrays[(int) MibevikData.Instance.program] == null) 
            {
                for (int i = 0; i < scoreTabs.Length; i++)
                {
                    scoreTabs[i].SetBlank();
                }
                return;
            }
        
            // Sort scores
            List<LocationScore> scores =
                loadedScores.scoreArrays[(int) MibevikData.Instance.program].scores.OrderBy(ls => ls.score).ToList();
            // OrderBy sorts ascending and is stable, so after Reverse equal scores appear in the
            // reverse of their stored order.
            scores.Reverse(); // Highest scores first
            latestScores = scores;
        
            // Find player score from list if exists
            playerScorePosition = -1;
            int latestScoreIndex = -1;
            for (int i = 0; i < scores.Count; i++)
            {
                // Takes the first, hence highest-placed, entry whose score equals the latest score
                // and whose display name is the literal "Guest"; among equal guest scores the one
                // listed first wins.
                if (scores[i].score == MibevikData.Instance.latestScore && scores[i].user.displayName.Equals("Guest"))
                {
                    latestScoreIndex = i;
                    Debug.Log("Latest guest score on position " + i);
                    break;
                }
            }

            // Decide two-digit scoreboard page
            int currentPage = 0;
            if (latestScoreIndex >= 0)
            {
                // Integer division picks the block of ten holding the player, e.g. index 23 gives
                // page 2 and the list starts at index 20 with rank 21; with no match it starts at
                // the top.
                currentPage = latestScoreIndex / 10;
            }
        
            // Add scores to list
            int displayedScoreIndex = 0;
            for (int i = currentPage * 10; i < scores.Count; i++)
            {
                // Stops once every tab is filled, so with more than ten tabs the rows run past the
                // page into the next block.
                if (displayedScoreIndex == scoreTabs.Length)
                {
                    break;
                }
                // A non-empty anonymous avatar name takes priority as the shown name; otherwise
                // "Guest" rows show localized text and others their display name. A missing totem
                // shows as empty text.
                if (scores[i].anonymousAvatar != null && scores[i].anonymousAvatar.Length > 0)
                {
                    scoreTabs[displayedScoreIndex].SetNameAndScoreTexts(
                        UIAvatarSelection.TranslateAvatarName(scores[i].anonymousAvatar), scores[i].score, scores[i].totem == null ? "" : scores[i].totem.name);
                }
                else
                {
                    scoreTabs[displayedScoreIndex].SetNameAndScoreTexts(
                        scores[i].user.displayName.Equals("Guest") ? LocalizationManager.instance.GetText("UI_ELDER_PLAYER") : scores[i].user.displayName, 
                        scores[i].score,
                        scores[i].totem == null ? "" : scores[i].totem.name);
                }
                    
                // Rank is the absolute position in the sorted list, not the tab index.
                scoreTabs[displayedScoreIndex].rankText.text = (i + 1).ToString();
            
                // The player's row gets the highlight color and a starting width of 1.05 that
                // Update then animates; other rows get the cycling color of their absolute index
                // and normal scale.
                if (i == latestScoreIndex)
                {
                    playerScorePosition = displayedScoreIndex;
                    scoreTabs[displayedScoreIndex].SetTabColor(currentScoreColor);
                    scoreTabs[displayedScoreIndex].transform.localScale = new Vector2(1.05f, 1f);
                }
                else
                {
                    scoreTabs[displayedScoreIndex].SetTabColor(listColors[i%listColors.Length]);
                    scoreTabs[displayedScoreIndex].transform.localScale = Vector2.one;
                }

                // SetNameAndScoreTexts has just hidden the avatar, so the icon is set here; the
                // key is the avatar text before the first '#', e.g. "fox#12" yields "fox", and an
                // empty avatar text keeps it hidden.
                if (scores[i].anonymousAvatar != null) 
                {
                    scoreTabs[displayedScoreIndex].SetAvatarIcon(scores[i].anonymousAvatar.Contains("#") ? scores[i].anonymousAvatar.Substring(0, scores[i].anonymousAvatar.IndexOf('#'))
                        : scores[i].anonymousAvatar);
                }
                else 
                {
                    scoreTabs[displayedScoreIndex].SetAvatarIcon(null);
                }
            
                displayedScoreIndex++;
            }

            // Tabs past the last score are cleared and restyled, including the rank text that
            // SetBlank leaves alone.
            for (int i = displayedScoreIndex; i < scoreTabs.Length; i++)
            {
                scoreTabs[i].SetBlank();
                scoreTabs[i].SetTabColor(listColors[i % listColors.Length]);
                scoreTabs[i].transform.localScale = Vector2.one;
                scoreTabs[i].rankText.text = "";
                scoreTabs[i].SetAvatarIcon(null);
            }

            for (int i = 0; i < scoreTabs.Length; i++)
            {
                scoreTabs[i].SetNoHighlight();
            }
        }

        public void PopulateScoreListWithQuery(List<ScoreModel> scores)
        {

            // A null or empty list logs an error and leaves every row and the highlight index as
            // they were.
            if (scores == null || scores.Count == 0)
            {
                Debug.LogError("No scores received");
                return;
            }

            playerScorePosition = -1;
            int latestScoreIndex = -1;
            // With a guest session id set, the player's row is the first one with equal points and
            // no username; otherwise it is the first with equal points and the latest player name.
            if (!string.IsNullOrEmpty(RestNetwork.instance.latestGuestSessionId))
            {
                for (int i = 0; i < scores.Count; i++)
                {
                    if (scores[i].points == MibevikData.Instance.latestScore && string.IsNullOrEmpty(scores[i].username))
                    {
                        latestScoreIndex = i;
                        Debug.Log("Latest guest score on position " + i);
                        break;
                    }
                }
            }
            else
            {
                for (int i = 0; i < scores.Count; i++)
                {
                    // A guest row's username is null, so names are compared with ==.
                    if (scores[i].points.Equals(MibevikData.Instance.latestScore) &&
                        scores[i].username == MibevikData.Instance.latestPlayerName)
                    {
                        latestScoreIndex = i;
                        Debug.Log("Latest registered score on position " + i);
                        break;
                    }
                }
            }

            // Decide two-digit scoreboard page
            int currentPage = 0;
            if (latestScoreIndex >= 0)
            {
                currentPage = latestScoreIndex / 10;
            }

            // Add scores to list
            int displayedScoreIndex = 0;
            for (int i = currentPage * 10; i < scores.Count; i++)
            {
                if (displayedScoreIndex == scoreTabs.Length)
                {
                    break;
                }

                // Server rows carry no totem or avatar, so the totem is null and the icon is
                // hidden below.
                scoreTabs[displayedScoreIndex].SetNameAndScoreTexts(
                    string.IsNullOrEmpty(scores[i].username) ? "Guest" : scores[i].username, 
                    scores[i].points,
                    null);
                scoreTabs[displayedScoreIndex].rankText.text = (i + 1).ToString();

                if (i == latestScoreIndex)
                {
                    playerScorePosition = displayedScoreIndex;
                    scoreTabs[displayedScoreIndex].SetTabColor(currentScoreColor);
                    scoreTabs[displayedScoreIndex].transform.localScale = new Vector2(1.05f, 1f);
                }
                else
                {
                    scoreTabs[displayedScoreIndex].SetTabColor(listColors[i % listColors.Length]);
                    scoreTabs[displayedScoreIndex].transform.localScale = Vector2.one;
                }
                scoreTabs[displayedScoreIndex].SetAvatarIcon(null);

                displayedScoreIndex++;
            }

            for (int i = displayedScoreIndex; i < scoreTabs.Length; i++)
            {
                scoreTabs[i].SetBlank();
                scoreTabs[i].SetTabColor(listColors[i % listColors.Length]);
                scoreTabs[i].transform.localScale = Vector2.one;
                scoreTabs[i].rankText.text = "";
                scoreTabs[i].SetAvatarIcon(null);
            }

            // Tab i shows entry i plus the page start; rows with the player's name but other
            // points get userOtherScoreColor over their cycling color. Because == is used, a null
            // latestPlayerName also tints nameless rows with other points.
            for (int i = 0; i < scoreTabs.Length; i++)
            {
                if (i + (currentPage * 10) < scores.Count && scores[i + (currentPage * 10)].username == MibevikData.Instance.latestPlayerName &&
                    !scores[i + (currentPage * 10)].points.Equals(MibevikData.Instance.latestScore))
                {
                    scoreTabs[i].SetTabColor(userOtherScoreColor);
                }
            }
        }

        public void ShowTopTenScores()
        {
            // Only the local populate method fills this list, so the rows below always come from
            // the last local load.
            if (latestScores == null)
            {
                Debug.LogError("ERROR: Cannot show top 10 scores, no scores saved from query");
                return;
            }
            
            // Shows the first entries of the cached local list, best first, with their ranks,
            // regardless of the page shown earlier.
            for (int i = 0; i < latestScores.Count; i++)
            {
                if (i == scoreTabs.Length)
                {
                    break;
                }
                // Display names are written as stored, without the avatar or localized guest
                // substitution of the populate method; playerScorePosition is untouched, so Update
                // keeps pulsing that tab index.
                scoreTabs[i].SetNameAndScoreTexts(latestScores[i].user.displayName, latestScores[i].score, latestScores[i].totem == null ? "" : latestScores[i].totem.name);
                scoreTabs[i].rankText.text = (i + 1).ToString();
                scoreTabs[i].SetTabColor(listColors[i % listColors.Length]);
                scoreTabs[i].transform.localScale = Vector2.one;
                scoreTabs[i].SetAvatarIcon(null);
            }
            
            // Starts at the list count, so when the list is longer than the tabs this loop does
            // nothing.
            for (int i = latestScores.Count; i < scoreTabs.Length; i++)
            {
                scoreTabs[i].SetBlank();
                scoreTabs[i].SetTabColor(listColors[i % listColors.Length]);
                scoreTabs[i].transform.localScale = Vector2.one;
                scoreTabs[i].SetAvatarIcon(null);
            }
        }

        public void ClearScoreList()
        {
            // Does nothing before Awake has filled scoreTabs; rank texts, scales and the highlight
            // index keep their values.
            if (scoreTabs != null)
            {
                for (int i = 0; i < scoreTabs.Length; i++)
                {
                    scoreTabs[i].SetBlank();
                    scoreTabs[i].SetTabColor(listColors[i % listColors.Length]);
                }
            }
        }

    }
}
