/*
 * Lets the user view the current license and replace it after an online check. OnEnable reloads
 * the machine id and stored license from PlayerPrefs and renders details held in the static
 * MibevikData. ApplyLicense checks the typed key, remembers it in newLicense and locks the input
 * while Network.instance.CheckLicense runs. OnLicenseQueryResponse unlocks it. On a response with
 * a location, it adopts newLicense, pushes it to Crypto, saves it, copies location, totem and
 * license data into MibevikData, and closes the panel after a second.
 */
using TMPro;
using UnityEngine;
using System.Collections;
using System;
using System.Text;
using UnityEngine.UI;

namespace Mibelia
{
    public class UILicenseManagement : MonoBehaviour
    {
        public string license;
        public string machineId;

        public TextMeshProUGUI currentInfoText;
        public TextMeshProUGUI currentLicenseText;
        public TextMeshProUGUI locationNameText;
        public TextMeshProUGUI expiresOnText;
        public TextMeshProUGUI subscriptionsText;
        public TextMeshProUGUI statusText;

        public TMP_InputField inputField;

        string newLicense;

        void OnEnable()
        {
            statusText.text = "";
            inputField.text = "";
            currentInfoText.text = "";
            machineId = PlayerPrefs.GetString("MibevikMachineId", "");
            license = PlayerPrefs.GetString("MibevikOnlineLicense", "");
            SetCurrentInfo();
        }

        void SetCurrentInfo()
        {
            string expiresOn = "";
            // An empty, missing or unparsable expiry date is displayed as Never in every case.
            if (MibevikData.expiresOn != null && MibevikData.expiresOn.Length > 0)
            {
                DateTime parsedTime = DateTime.MinValue;
                if (DateTime.TryParse(MibevikData.expiresOn, out parsedTime))
                {
                    expiresOn = parsedTime.ToString("ddd, dd MMM yyy HH:mm:ss");
                }
            }
            if (expiresOn == null || expiresOn == "")
            {
                expiresOn = "Never";
            }

            string licenseStr = license;
            // Masks two groups of four characters, so AAAA-BBBB-CCCC-DDDD becomes
            // AAAA-****-****-DDDD. Each replacement is the same length, so later indices stay in
            // place. Keys of 16 characters or fewer are shown unmasked.
            if (license != null && license.Length > 16)
            {
                StringBuilder sb = new StringBuilder(licenseStr);
                sb.Remove(5, 4); sb.Insert(5, "****");
                sb.Remove(10, 4); sb.Insert(10, "****");
                licenseStr = sb.ToString();
            }

            var stringBuilder = new StringBuilder();
            stringBuilder.AppendFormat(
                "Current license: {0}\nLocation name: {1}\nExpires on: {2}\nSubscriptions: {3}/{4}",
                licenseStr, MibevikData.locationName,
                expiresOn, MibevikData.licenseSubscriptions, MibevikData.licenseSubscriptionLimit);

            currentInfoText.text = stringBuilder.ToString();
            currentLicenseText.text = licenseStr;
            locationNameText.text = MibevikData.locationName;
            expiresOnText.text = expiresOn;
            subscriptionsText.text = string.Format("{0}/{1}", MibevikData.licenseSubscriptions, MibevikData.licenseSubscriptionLimit);
        }

        public void ApplyLicense()
        {
            // Only the length is checked here; any 19-character text, such as the four-group form
            // above, is sent for validation.
            if (inputField.text.Length != 19)
            {
                statusText.text = "Incorrect license";
                return;
            }
            if (Network.instance == null)
            {
                statusText.text = "Network not initialized";
                return;
            }

            newLicense = inputField.text;
            statusText.text = "";
            // The input stays locked until a response arrives, so the text passed below still
            // equals the newLicense saved here.
            DisableInputField();
            Network.instance.CheckLicense(inputField.text, machineId, new Action<PriteFen.QueryResponse>(OnLicenseQueryResponse));
        }

        void DisableInputField()
        {
            inputField.interactable = false;
        }
        void EnableInputField()
        {
            inputField.interactable = true;
        }

        public void OnLicenseQueryResponse(PriteFen.QueryResponse response)
        {
            // Unlocks first so the user can retry after any error outcome below.
            EnableInputField();

            // Only the first error message is shown.
            if (response.errors != null && response.errors.Length > 0)
            {
                statusText.text = "Error: " + response.errors[0].message;
                return;
            }

            if (response.data == null ||
                response.data.validateLicense == null ||
                response.data.validateLicense.location == null)
            {
                statusText.text = "Error, incomplete response. No score location found";
                return;
            }

            statusText.text = "License valid. Licence changed";
            // Only from here on does the new key replace the old one; a failed check leaves
            // license and the stored PlayerPrefs value untouched.
            this.license = newLicense;

            // Searches everything under the root, including inactive objects, and skips the update
            // if no Crypto is found.
            var crypto = transform.root.GetComponentInChildren<Crypto>(true);
            if (crypto != null)
            {
                crypto.SetLicenseCheck(license, machineId);
            }

            PlayerPrefs.SetString("MibevikOnlineLicense", license);
            PlayerPrefs.Save();

            MibevikData.locationId = response.data.validateLicense.location.id;
            MibevikData.locationName = response.data.validateLicense.location.name;
            // Totem and license blocks are optional; when absent, MibevikData keeps its earlier
            // values for them.
            if (response.data.validateLicense.totem != null)
            {
                MibevikData.totemId = response.data.validateLicense.totem.id;
                MibevikData.totemName = response.data.validateLicense.totem.name;
            }

            if (response.data.validateLicense.license != null)
            {
                MibevikData.expiresOn = response.data.validateLicense.license.expiresOn;
                MibevikData.licenseSubscriptions = response.data.validateLicense.license.subscriptions;
                MibevikData.licenseSubscriptionLimit = response.data.validateLicense.license.subscriptionLimit;
            }

            Debug.Log("License OK. Location set to [" + MibevikData.locationId.ToString() + "] " + MibevikData.locationName);
            MibevikData.Instance.onlineLocationSet = true;
            StartCoroutine(DelayedClose(1.0f));
        }

        IEnumerator DelayedClose(float delay)
        {
            // Refreshes the start menu right away, then waits the delay with the success status
            // visible before hiding the panel; a UIStartMenu must exist among the parents.
            GetComponentInParent<UIStartMenu>().RefreshPlayerData();
            yield return new WaitForSeconds(delay);
            gameObject.SetActive(false);
        }
    }
}
