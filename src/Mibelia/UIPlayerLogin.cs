/*
 * Drives a login form that fills in saved credentials, logs in with email and password, then
 * exchanges the returned token for player details. A successful login response stores the token in
 * MibevikData and starts the token query. The token response stores the player name, id and
 * picture, and either saves or clears the remembered credentials. It then moves on to character
 * selection, or hides this object when no start menu is set. Guest play clears the player data and
 * takes the same exit. With verbose on, each step appends a trace to verboseStatusText, which is
 * logged at the end of a successful token query.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Mibelia
{
    public class UIPlayerLogin : MonoBehaviour
    {
        public UIStartMenu startMenu;
        public TextMeshProUGUI statusText;
        public TextMeshProUGUI verboseStatusText;

        public TMP_InputField emailInput;
        public TMP_InputField passwordInput;

        public Toggle rememberMe;

        public bool verbose;

        /// <summary>
        /// Token from the last successful login response, kept in MibevikData.authToken as well.
        /// </summary>
        string token = "";
        
        // Web urls
        readonly string resetAddress = "https://app.playerportal.example/reset";
        readonly string registerAddress = "https://app.playerportal.example/";

        /// <summary>
        /// PlayerPrefs key under which the remembered email is stored.
        /// </summary>
        readonly string emailKey = "MibevikOnlinePlayerEmail";

        Crypto crypto;

        private void OnEnable()
        {
            crypto = GetComponent<Crypto>();
            if (crypto)
            {
                string _email = PlayerPrefs.GetString(emailKey);
                // A missing PlayerPrefs key yields an empty string, so the email field is filled
                // only when something was saved.
                if (_email != null && _email.Length > 0)
                {
                    emailInput.text = _email;
                }
                string _pass = "";
                crypto.GetPassword(out _pass);
                passwordInput.text = _pass;
                
            }            
            statusText.text = "";
            if (verboseStatusText != null)
            {
                if (!verbose)
                {
                    // Without verbose the trace text is hidden rather than cleared.
                    verboseStatusText.enabled = false;
                }
                else
                {
                    verboseStatusText.text = "";
                }
            }
        }

        public void ForgotPassword()
        {
            Application.OpenURL(resetAddress);
        }
        public void RegisterPlayer()
        {
            Application.OpenURL(registerAddress);
        }
        public void PlayerLogin()
        {
            // Both fields must be non-empty; otherwise no request is sent and only the status
            // message changes.
            if (emailInput.text.Length > 0 && passwordInput.text.Length > 0)
            {
                if (verbose && verboseStatusText != null)
                {
                    verboseStatusText.text = "Attempting to log in at " + System.DateTime.Now.ToString() + "\n";
                    // The verbose text component goes to the login call here; the non-verbose path
                    // passes null.
                    Network.instance.PlayerLogin(emailInput.text, passwordInput.text, OnLoginQueryResponse, verboseStatusText);
                }
                else
                {
                    Network.instance.PlayerLogin(emailInput.text, passwordInput.text, OnLoginQueryResponse, null);
                }
            }
            else
            {
                statusText.text = "Please enter email and password";
            }

            
        }

        public void PlayAsGuest()
        {
            if (startMenu)
            {
                // Guest play wipes any identity left by an earlier login.
                MibevikData.playerName = "";
                MibevikData.playerId = "";
                MibevikData.playerImage = null;

                startMenu.playerLogin.SetActive(false);
                startMenu.characterSelection?.SetActive(true);
                startMenu.ShowLeaderboard();
            }
            else
            {
                gameObject.SetActive(false);
            }
        }

        public void OnLoginQueryResponse(PriteFen.QueryResponse response)
        {
            // Only the first error reaches the status text; verbose mode appends every message.
            if (response.errors != null && response.errors.Length > 0)
            {
                statusText.text = "Error: " + response.errors[0].message;
                if (verbose && verboseStatusText != null)
                {
                    verboseStatusText.text += "Login had errors\n";
                    foreach(var error in response.errors)
                    {
                        verboseStatusText.text += error.message + "\n";
                    }
                }
            }
            else if (response.data == null || response.data.tokenAuth == null || response.data.tokenAuth.token == null)
            {
                statusText.text = "Error, incomplete response. No token found";
                if (verbose && verboseStatusText != null)
                {
                    verboseStatusText.text += "Error, incomplete response. No token found\n";
                }
            }
            else
            {
                token = response.data.tokenAuth.token;
                // The token is stored globally before the token query that depends on it is sent.
                MibevikData.authToken = token;

                if (verbose && verboseStatusText != null)
                {
                    verboseStatusText.text += "Sending user token at " + System.DateTime.Now.ToString() +"\n";
                }

                Network.instance.SendToken(token, OnTokenQueryResponse);
            }
        }

        public void OnTokenQueryResponse(PriteFen.QueryResponse response)
        {
            if (response.errors != null && response.errors.Length > 0)
            {
                if (verbose && verboseStatusText != null)
                {
                    verboseStatusText.text += "Token query had errors\n";
                    foreach (var error in response.errors)
                    {
                        verboseStatusText.text += error.message + "\n";
                    }
                }
                statusText.text = "Error: " + response.errors[0].message;
            }
            else if (response.data == null || response.data.me == null)
            {
                statusText.text = "Error, incomplete response. No player information found";
            }
            else
            {

                MibevikData.playerName = response.data.me.displayName;
                MibevikData.playerId = response.data.me.identifier;

                if (verbose && verboseStatusText != null)
                {
                    verboseStatusText.text += "Token query results\n";
                    verboseStatusText.text += "Player name: " + MibevikData.playerName + "\n";
                    verboseStatusText.text += "Player id: " + MibevikData.playerId + "\n";
                }

                // Credentials are saved only after the token query succeeds, so a failed login
                // stores nothing.
                if (rememberMe.isOn)
                {
                    PlayerPrefs.SetString(emailKey, emailInput.text);
                    if (crypto)
                    {
                        crypto.SetPassword(passwordInput.text);
                    }
                }

                if (response.data.me.picture != null && response.data.me.picture.Length > 0)     // Get player image
                {
                    // Takes the text after the first comma. For "data:image/png;base64,AAAA" that
                    // gives "AAAA". With no comma, IndexOf returns -1, so the whole string is
                    // decoded.
                    string str = response.data.me.picture.Substring(response.data.me.picture.IndexOf(',') + 1);
                    MibevikData.playerImage = new Texture2D(1, 1);
                    // LoadImage replaces the 1x1 placeholder with the decoded image's own size.
                    MibevikData.playerImage.LoadImage(System.Convert.FromBase64String(str));
                    MibevikData.playerImage.Apply();
                }

                // With remember off, the saved email is emptied and the stored password cleared.
                if (!rememberMe.isOn)
                {
                    PlayerPrefs.SetString(emailKey, "");
                    if (crypto)
                    {
                        crypto.ClearPassword();
                    }
                }

                if (verbose && verboseStatusText != null)
                {
                    // The whole trace collected during both queries is logged at Info level.
                    Logger.instance.Log(LogLevel.Info, verboseStatusText.text, "");
                }

                // Proceed to player select if exists in scene, otherwise disable this ui element
                if (startMenu)
                {
                    startMenu.playerLogin.SetActive(false);
                    startMenu.characterSelection?.SetActive(true);
                    startMenu.ShowLeaderboard();
                }
                else
                {
                    gameObject.SetActive(false);
                }
            }
        }
    }
}
