/*
 * Fills and animates the leaderboard rows of up to three lists: a main score screen, an idle
 * screen and a menu. Rows are gathered once from each layout's children. They are then filled
 * either from local scores, kept as JSON in PlayerPrefs with one array per program, or from a
 * leaderboard query reply; a missing Network object, reply or score listing falls back to the
 * local path. With a query reply, the main list starts at the block of ten that holds the latest
 * score, highlights that row and marks other rows by the same player, and Update pulses the
 * highlighted row. Titles are rebuilt on each fill from the current program and whether the
 * network is connected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PriteFen;
using UnityEngine.UI;
using TMPro;

namespace Mibelia
{
    public class UIScoreList : MonoBehaviour
    {
        public GameObject scoreTabLayout;
        public GameObject scoreTabLayoutIdle;
        public GameObject scoreTabLayoutMenu;
        public TextMeshProUGUI topTitle;
        public TextMeshProUGUI topTitleIdle;
        public Text benchmarkText;
        public Text benchmarkTextIdle;
        public Sprite scoreTabNormal;
        public Sprite scoreTabHighlight;
        public Sprite scoreTabSameUser;
        /// <summary>
        /// Rows collected from scoreTabLayout; null until InitAndLoadScores finds them.
        /// </summary>
        private UIScoreTab[] scoreTabs;
        private UIScoreTab[] scoreTabsIdle;
        /// <summary>
        /// Menu rows; SetMenuList resets them to null so they are collected again from the new
        /// layout.
        /// </summary>
        private UIScoreTab[] scoreTabsMenu;
        public GameObject[] scoreScreenParticles;
        
        
        /// <summary>
        /// Index within scoreTabs of the row holding the player's latest score, or -1 when none is
        /// shown; only PopulateScoreListWithQuery sets it.
        /// </summary>
        private int playerScorePosition = -1;

        /// <summary>
        /// Lists are loaded each time the screen is enabled, and the screen's particle objects are
        /// switched on with it and off again in OnDisable.
        /// </summary>
        void OnEnable()
        {
            InitAndLoadScores();
            foreach(GameObject go in scoreScreenParticles)
            {
                go.SetActive(true);
            }
        }

        void OnDisable()
        {
            foreach(GameObject go in scoreScreenParticles)
            {
                go.SetActive(false);
            }
        }

        void Update()
        {
            // The bounds check keeps a position left over from an earlier fill from indexing past
            // the rows.
            if (scoreTabs != null && playerScorePosition >= 0 && playerScorePosition < scoreTabs.Length)
            {
                // Horizontal scale swings between 1.0 and 1.1 around 1.05, one cycle about every
                // 1.57 s (2π / 4), while the height stays 1.
                scoreTabs[playerScorePosition].transform.localScale = new Vector2(1.05f + (Mathf.Sin(Time.time*4.0f) * 0.05f), 1.0f);
            }
        }
        
        /// <summary>
        /// Switches the menu list to another layout; clearing the cached rows makes the next
        /// InitAndLoadScores collect them from the new object.
        /// </summary>
        public void SetMenuList(GameObject listObject)
        {
            scoreTabLayoutMenu = listObject;
            scoreTabsMenu = null;
        }

        /// <summary>
        /// Blanks every row of each list collected so far. Lists not yet collected are skipped, and
        /// menu rows are null-checked one by one.
        /// </summary>
        public void ClearScoreLists()
        {
            if (scoreTabsIdle != null)
            {
                for (int i = 0; i < scoreTabsIdle.Length; i++)
                {
                    scoreTabsIdle[i].SetBlank();
                }
            }
            if (scoreTabsMenu != null)
            {
                for (int i = 0; i < scoreTabsMenu.Length; i++)
                {
                    if (scoreTabsMenu[i] != null)
                    {
                        scoreTabsMenu[i].SetBlank();
                    }
                }
            }
            if (scoreTabs != null)
            {
                for (int i = 0; i < scoreTabs.Length; i++)
                {
                    scoreTabs[i].SetBlank();
                }
            }
        }

        /// <summary>
        /// Collects each list's rows once, including inactive children, and numbers them 1 to n in
        /// hierarchy order. PopulateScoreListWithQuery can later rewrite or clear these rank texts.
        /// </summary>
        public void InitAndLoadScores()
        {
            if (scoreTabs == null && scoreTabLayout != null)
            {
                scoreTabs = scoreTabLayout.GetComponentsInChildren<UIScoreTab>(true);
                for(int i = 0; i < scoreTabs.Length; i++)
                {
                    scoreTabs[i].rankText.text = (i+1).ToString();
                }
            }
            if (scoreTabsIdle == null && scoreTabLayoutIdle != null)
            {
                scoreTabsIdle = scoreTabLayoutIdle.GetComponentsInChildren<UIScoreTab>(true);
                for(int i = 0; i < scoreTabsIdle.Length; i++)
                {
                    scoreTabsIdle[i].rankText.text = (i+1).ToString();
                }
            }
            if (scoreTabsMenu == null && scoreTabLayoutMenu != null)
            {
                scoreTabsMenu = scoreTabLayoutMenu.GetComponentsInChildren<UIScoreTab>(true);
                for(int i = 0; i < scoreTabsMenu.Length; i++)
                {
                    scoreTabsMenu[i].rankText.text = (i+1).ToString();
                }
            }
            if (scoreTabs != null)
            {
                // When offline or without a Network object the lists are filled from local scores
                // here; otherwise the rows keep their current content.
                if (Network.instance == null || !Network.IsConnected)
                {
                    PopulateScoreListWithDaily();
                }
            }
            // Titles are set even when no rows were collected.
            SetTitles();
        }

        /// <summary>
        /// Refreshes only the idle list from local scores for the current program; scoreTabsIdle
        /// must already have been collected.
        /// </summary>
        public void UpdateIdleScreenScores()
        {
            SetTitles();
            // Load latest local score
            string localScore = PlayerPrefs.GetString("localscores", "");
            // No saved JSON means there are no scores, so every idle row is blanked.
            if (localScore.Equals(""))
            {
                for (int i = 0; i < scoreTabsIdle.Length; i++)
                {
                    scoreTabsIdle[i].SetBlank();
                }
                return;
            }
            LocalScores scores = JsonUtility.FromJson<LocalScores>(localScore);
            List<LocationScore> allScores;
            // Scores are kept per program, indexed by the Program value cast to int; a program
            // with no array gets a blank list.
            if (scores.scoreArrays[(int)MibevikData.Instance.program] == null)
            {
                for (int i = 0; i < scoreTabsIdle.Length; i++)
                {
                    scoreTabsIdle[i].SetBlank();
                }
            }
            else
            {
                // Sorted ascending and then reversed to put the highest first. OrderBy keeps equal
                // scores in stored order, so after the reversal ties appear in reverse stored
                // order.
                allScores = scores.scoreArrays[(int)MibevikData.Instance.program].scores.OrderBy(ls => ls.score).ToList();
                allScores.Reverse();
                for (int i = 0; i < allScores.Count; i++)
                {
                    // Stops once every row is filled; any further scores are not shown.
                    if (i == scoreTabsIdle.Length)
                    {
                        break;
                    }
                    scoreTabsIdle[i].SetNameAndScoreTexts(allScores[i].userName, allScores[i].score, "", "");
                }
                // Rows beyond the number of scores are blanked; for example, three scores over ten
                // rows leave rows 4 to 10 empty.
                for (int i = allScores.Count; i < scoreTabsIdle.Length; i++)
                {
                    scoreTabsIdle[i].SetBlank();
                }
                for (int i = 0; i < scoreTabsIdle.Length; i++)
                {
                    scoreTabsIdle[i].SetNoHighlight();
                }
            }
        }

        /// <summary>
        /// Sets only the idle title, for a program that may differ from the current one.
        /// </summary>
        public void SetIdleListTitle(Program p)
        {
            string title = GetTitleForProgram(p);
            if (topTitleIdle)
            {
                topTitleIdle.text = title;
            }
        }

        void SetTitles()
        {
            string title = GetTitleForProgram(MibevikData.Instance.program);
            if (topTitle)
            {
                topTitle.text = title;
            }
            if (topTitleIdle)
            {
                topTitleIdle.text = title;
            }
        }

        /// <summary>
        /// Only a connected, non-Casual program gets a second line: the TOPLIST text, a newline,
        /// then the P_LEVEL text, a colon and the program's level text. Casual and offline both get
        /// the TOPLIST text alone.
        /// </summary>
        private string GetTitleForProgram(Program program)
        {
            string title;
            if (program == Program.Casual)
            {
                title = LocalizationManager.instance.GetText("TOPLIST");
            }
            else if (Network.instance != null && Network.IsConnected)
            {
                title = LocalizationManager.instance.GetText("TOPLIST")
                        + "\n" + LocalizationManager.instance.GetText("P_LEVEL") + ": " + LocalizationManager.instance.GetText(program.GetLevelKey());
            }
            else
            {
                title = LocalizationManager.instance.GetText("TOPLIST");
            }
            return title;
        }

        /// <summary>
        /// Fills the main, idle and menu lists with the same saved scores for the current program.
        /// Every loop runs over the main list's length and uses that index for the idle and menu
        /// rows, so those lists need at least as many rows as the main one, and scoreTabsIdle must
        /// already be collected.
        /// </summary>
        public void PopulateScoreListWithLocalScores()
        {
            SetTitles();
            // Load latest local scores
            string localScore = PlayerPrefs.GetString("localscores", "");
            if (localScore.Equals(""))
            {
                for (int i = 0; i < scoreTabs.Length; i++)
                {
                    scoreTabs[i].SetBlank();
                    scoreTabsIdle[i].SetBlank();
                    if (scoreTabsMenu != null)
                    {
                        scoreTabsMenu[i].SetBlank();
                    }
                }
                return;
            }
            LocalScores allScores = JsonUtility.FromJson<LocalScores>(localScore);
            List<LocationScore> scores;
            // Same per-program lookup as the idle refresh; a missing array blanks all three lists.
            if (allScores.scoreArrays[(int)MibevikData.Instance.program] == null)
            {
                for (int i = 0; i < scoreTabs.Length; i++)
                {
                    scoreTabs[i].SetBlank();
                    scoreTabsIdle[i].SetBlank();
                    if (scoreTabsMenu != null)
                    {
                        scoreTabsMenu[i].SetBlank();
                    }
                }
            }
            else
            {
                // Highest score first, with the same tie order as in UpdateIdleScreenScores.
                scores = allScores.scoreArrays[(int)MibevikData.Instance.program].scores.OrderBy(ls => ls.score).ToList();
                scores.Reverse();
                for (int i = 0; i < scores.Count; i++)
                {
                    if (i == scoreTabs.Length)
                    {
                        break;
                    }
                    scoreTabs[i].SetNameAndScoreTexts(scores[i].userName, scores[i].score, "", "");
                    scoreTabsIdle[i].SetNameAndScoreTexts(scores[i].userName, scores[i].score, "", "");
                    if (scoreTabsMenu != null)
                    {
                        scoreTabsMenu[i].SetNameAndScoreTexts(scores[i].userName, scores[i].score, "", "");
                    }
                }
                for (int i = scores.Count; i < scoreTabs.Length; i++)
                {
                    scoreTabs[i].SetBlank();
                    scoreTabsIdle[i].SetBlank();
                    if (scoreTabsMenu != null)
                    {
                        scoreTabsMenu[i].SetBlank();
                    }
                }
                // Local fills clear all highlights; only the query path marks the player's rows.
                for (int i = 0; i < scoreTabs.Length; i++)
                {
                    scoreTabs[i].SetNoHighlight();
                    scoreTabsIdle[i].SetNoHighlight();
                    if (scoreTabsMenu != null)
                    {
                        scoreTabsMenu[i].SetNoHighlight();
                    }
                }
            }
        }

        /// <summary>
        /// Falls back to the local scores; each failure in the query path ends up here.
        /// </summary>
        void PopulateScoreListWithDaily()
        {
            PopulateScoreListWithLocalScores();
        }

        /// <summary>
        /// Fills the lists from a leaderboard query reply, falling back to local scores when there
        /// is no Network object, no reply or data, or no score listing.
        /// </summary>
        public void PopulateScoreListWithQuery(QueryResponse query)
        {
            if (Network.instance == null)
            {
                Debug.LogError("No Network object found");
                PopulateScoreListWithDaily();
                return;
            }
            // Errors in the reply are logged, but the fill still goes ahead when data is present.
            if(query != null && query.errors != null && query.errors.Length > 0)
            {
                foreach(QueryError error in query.errors)
                {
                    if(error.message != null)
                    {
                        Debug.LogError("ERROR: " + error.message);
                    }
                    
                }
            }
            if (query == null || query.data == null)
            {
                Debug.LogError("No Leaderboard query reply received");
                PopulateScoreListWithDaily();
                return;
            }
            
            SetTitles();

            LocationScore[] responseScores = null;
            // Monthly mode reads its listing through Network.GetMonthlyScoresFromResponse;
            // otherwise the reply's topScores are used.
            if (MibevikData.Instance.monthlyScores)
            {
                QueryResponse monthlyResponse = Network.GetMonthlyScoresFromResponse(query);
                
                if (monthlyResponse.data != null && monthlyResponse.data.scores != null)
                {
                    responseScores = monthlyResponse.data.scores;
                }
                else
                {
                    Debug.LogError("No monthly score listing found");
                    PopulateScoreListWithDaily();
                    return;
                }

            }
            else
            {
                responseScores = query.data.topScores;
                if (responseScores == null)
                {
                    Debug.LogError("No score listing found");
                    PopulateScoreListWithDaily();
                    return;
                }
            }

            // Cleared before the search so Update stops pulsing when the latest score is not
            // found.
            playerScorePosition = -1;

            // Highest first, as in the local path.
            List<LocationScore> scores = responseScores.OrderBy(ls => ls.score).ToList();
            scores.Reverse();
            // An entry without a user is a guest's and goes by "Guest" in every list below.
            string Name(LocationScore score) => score.user == null ? "Guest" : score.user.displayName;
            // The player's row is found by matching the latest score. For a guest, that is any
            // Guest entry with that score; otherwise it is an entry with that score under
            // latestPlayerName. The first match from the top wins, so of two equal entries the
            // higher-ranked one is taken.
            int latestScorePosition = -1;
            // If we know latest guest score, look for it
            if(Network.instance.latestGuestScoreId != null && Network.instance.latestGuestScoreId.Length > 0)
            {
                for(int i = 0; i < scores.Count; i++)
                {
                    if(scores[i].score == MibevikData.Instance.latestScore && Name(scores[i]).Equals("Guest"))
                    {
                        latestScorePosition = i;
                        Debug.Log("Latest guest score on position " + i.ToString());
                        break;
                    }
                }
            }
            else
            {
                for(int i = 0; i < scores.Count; i++)
                {
                    if(scores[i].score.Equals(MibevikData.Instance.latestScore) && Name(scores[i]).Equals(MibevikData.Instance.latestPlayerName))
                    {
                        latestScorePosition = i;
                        Debug.Log("Latest registered score on position " + i.ToString());
                        break;
                    }
                }
            }
            
            // Page size is ten. A latest score at index 23 gives page 2, so the main list starts
            // at index 20 and shows ranks from 21; with no match it shows from the top.
            int tenScorePage = 0;
            if (latestScorePosition >= 0)
            {
                tenScorePage = latestScorePosition / 10;
            }
            
            int scoreTabPosition = 0;
            // Rank texts are rewritten with the true rank, overriding the 1-to-n numbering from
            // InitAndLoadScores.
            for (int i = (tenScorePage * 10); i < scores.Count; i++)
            {
                if (scoreTabPosition == scoreTabs.Length)
                {
                    break;
                }
                scoreTabs[scoreTabPosition].SetNameAndScoreTexts(Name(scores[i]), scores[i].score, scores[i].totem == null ? "" : scores[i].totem.name, "");
                scoreTabs[scoreTabPosition].rankText.text = (i + 1).ToString();
                // The matched row gets the highlight sprite and a starting scale of 1.05, and its
                // row index goes to Update for pulsing; in the page example, index 23 lands on row
                // 3.
                if(i == latestScorePosition)
                {
                    playerScorePosition = scoreTabPosition;
                    scoreTabs[scoreTabPosition].SetTabSprite(scoreTabHighlight);
                    scoreTabs[scoreTabPosition].transform.localScale = new Vector2(1.05f, 1f);
                    scoreTabs[scoreTabPosition].SetNoHighlight();
                }
                else
                {
                    scoreTabs[scoreTabPosition].SetTabSprite(scoreTabNormal);
                    scoreTabs[scoreTabPosition].transform.localScale = Vector2.one;
                }
                scoreTabs[scoreTabPosition].SetAvatarIcon(null);
                scoreTabPosition++;
            }
            // Rows past the end of the listing are blanked, reset to the normal sprite and scale,
            // and lose their rank number.
            for (int i = scoreTabPosition; i < scoreTabs.Length; i++)
            {
                scoreTabs[i].SetBlank();
                scoreTabs[i].SetTabSprite(scoreTabNormal);
                scoreTabs[i].transform.localScale = Vector2.one;
                scoreTabs[i].rankText.text = "";
                scoreTabs[i].SetAvatarIcon(null);
            }

            // The idle and menu lists always start from the top of the listing; they get neither
            // the player's page nor the row highlight.
            for (int i = 0; i < scores.Count; i++)
            {
                if (i == scoreTabsIdle.Length)
                {
                    break;
                }
                scoreTabsIdle[i].SetNameAndScoreTexts(Name(scores[i]), scores[i].score, scores[i].totem == null ? "" : scores[i].totem.name, "");
                scoreTabsIdle[i].SetAvatarIcon(null);
            }

            for (int i = scores.Count; i < scoreTabsIdle.Length; i++)
            {
                scoreTabsIdle[i].SetBlank();
                scoreTabsIdle[i].SetAvatarIcon(null);
            }

            if (scoreTabsMenu != null)
            {
                for (int i = 0; i < scores.Count; i++)
                {
                    if (i == scoreTabsMenu.Length)
                    {
                        break;
                    }
                    scoreTabsMenu[i].SetNameAndScoreTexts(Name(scores[i]), scores[i].score, scores[i].totem == null ? "" : scores[i].totem.name, "");
                    scoreTabsMenu[i].SetAvatarIcon(null);
                }
                for (int i = scores.Count; i < scoreTabsMenu.Length; i++)
                {
                    scoreTabsMenu[i].SetBlank();
                    scoreTabsMenu[i].SetAvatarIcon(null);
                }
            }

            // Marks other entries by the same player on the page: the same name with a different
            // score gets the same-user sprite and highlight. The index i plus the page offset is
            // the entry shown on row i. The player's own row, whose score equals latestScore, goes
            // to SetNoHighlight and keeps its highlight sprite.
            for (int i = 0; i < scoreTabs.Length; i++)
            {
                if (i + (tenScorePage*10) < scores.Count && Name(scores[i + (tenScorePage*10)]).Equals(MibevikData.Instance.latestPlayerName) && !scores[i + (tenScorePage*10)].score.Equals(MibevikData.Instance.latestScore))
                {
                    scoreTabs[i].SetTabSprite(scoreTabSameUser);
                    scoreTabs[i].SetSameUserHighlight();
                }
                else
                {
                    scoreTabs[i].SetNoHighlight();
                }
            }
        }
    }
}
