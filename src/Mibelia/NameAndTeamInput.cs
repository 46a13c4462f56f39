/*
 * Collects a player name and a team name, prefills both from PlayerPrefs and closes itself either
 * on confirm or after a timeout. OnEnable starts the timeout clock and fills the fields, and
 * Update watches that clock and calls Skip once it runs out. SaveInfo flashes an error image for
 * an empty field; otherwise it stores name plus team as MibevikData.anonymousAvatar and saves both
 * fields for the next opening. Skip and the timeout leave the avatar empty.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Mibelia {
    /// <summary>
    /// Screen that gets the player name and team name. The Combination string is stored as the player avatar
    /// and it should be possible to search for it in the backed even after sorting results by unique avatars.
    /// </summary>
    public class NameAndTeamInput : MonoBehaviour
    {
        public Canvas canvas;
        public TMP_InputField nameInput;
        public TMP_InputField teamInput;
        public Image nameErrorImage;
        public Image teamErrorImage;

        /// <summary>
        /// Seconds the screen may stay open before Update gives up and calls Skip.
        /// </summary>
        private readonly float timeoutDuration = 120.0f;
        /// <summary>
        /// Time.time when the screen was enabled; zero means no timeout is running.
        /// </summary>
        private float openTime;
        private readonly string nameKey = "AcMoUserName";
        private readonly string teamKey = "AcMoTeamId";

        void Update()
        {
            // Nothing to time while openTime is cleared.
            if(openTime == 0.0f)
            {
                return;
            }
            if (Time.time - openTime > timeoutDuration)
            {
                Debug.Log("Name and Team input timeout");
                // Cleared before Skip so the timeout fires once, not on every later frame.
                openTime = 0;
                Skip();
            }
        }

        void OnEnable()
        {
            openTime = Time.time;
            string name = PlayerPrefs.GetString(nameKey, "");
            // A name already held in MibevikData takes precedence over the one saved in
            // PlayerPrefs.
            if(!string.IsNullOrEmpty(MibevikData.playerName))
            {
                name = MibevikData.playerName;
            }
            if (string.IsNullOrEmpty(name))
            {
                nameInput.text = "";
            }
            else
            {
                nameInput.text = name;
            }
            string team = PlayerPrefs.GetString(teamKey, "");
            if (string.IsNullOrEmpty(team))
            {
                teamInput.text = "";
            }
            else
            {
                teamInput.text = team;
            }

            // Hides error images that a flash may have left visible when the screen last closed.
            nameErrorImage.enabled = false;
            teamErrorImage.enabled = false;
        }

        public void SaveInfo()
        {
            if (nameInput.text.Length == 0)
            {
                // Stops any flash still running for either field, so only one error image fades at
                // a time.
                StopAllCoroutines();
                StartCoroutine(NameErrorFlash());
                return;
            }
            if (teamInput.text.Length == 0)
            {
                StopAllCoroutines();
                StartCoroutine(TeamErrorFlash());
                return;
            }
            // No separator is added, so name "abc" with team "12" gives "abc12".
            string full_name = string.Format("{0}{1}", nameInput.text, teamInput.text);
            MibevikData.anonymousAvatar = full_name;
            Debug.Log("Name and Team string: " + full_name);
            // The fields are saved separately so that OnEnable can prefill them next time.
            PlayerPrefs.SetString(nameKey, nameInput.text);
            PlayerPrefs.SetString(teamKey, teamInput.text);
            PlayerPrefs.Save();
            gameObject.SetActive(false);
        }

        public void Skip()
        {
            MibevikData.anonymousAvatar = "";
            gameObject.SetActive(false);
        }
        private IEnumerator NameErrorFlash()
        {
            nameErrorImage.enabled = true;
            float timer = 0.0f;
            float flashDuration = 1.0f;
            while (timer < flashDuration)
            {
                // Alpha falls from 1 toward 0 as the timer grows, fading the red image over the
                // one-second flash.
                nameErrorImage.color = new Color(1, 0, 0, 1 - timer);
                timer += Time.deltaTime;
                yield return null;
            }
            // Hidden again so the faded image does not keep covering the field.
            nameErrorImage.enabled = false;
        }

        private IEnumerator TeamErrorFlash()
        {
            teamErrorImage.enabled = true;
            float timer = 0.0f;
            float flashDuration = 1.0f;
            while (timer < flashDuration)
            {
                teamErrorImage.color = new Color(1, 0, 0, 1 - timer);
                timer += Time.deltaTime;
                yield return null;
            }
            teamErrorImage.enabled = false;
        }
    }
}
