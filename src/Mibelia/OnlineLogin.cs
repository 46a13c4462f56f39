/*
 * Gates the start menu behind an online license check. Start loads or creates a per-install
 * machine id, takes a license from PlayerPrefs or from a License.txt file, and asks
 * RestNetwork.ValidateLicense to check it; Login does the same with the typed text. Every check
 * ends in OnLicenseQueryResponse, which re-enables input and retries after 30 seconds when no
 * answer came. On success it stores the license, updates MibevikData and starts the game. The
 * input field stays disabled while a check is pending.
 */
using System.Collections;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;
using System.IO;

namespace Mibelia
{
  public class OnlineLogin : MonoBehaviour
  {
    public string machineId;
    public string license;
    public TextMeshProUGUI statusText;
    public TMP_InputField inputField;
    public UIStartMenu startMenu;

    /// <summary>
    /// Set only by ReadLicenseFromFile; tells OnLicenseQueryResponse to rename the file after a
    /// valid check, and stays true if that rename fails.
    /// </summary>
    private bool licenseFromFile = false;

    void Start()
    {
      if (startMenu == null)
      {
        startMenu = transform.GetComponentInParent<UIStartMenu>();
      }

      if (startMenu)
      {
        startMenu.optionsButton.SetActive(false);
      }

      // Get stored machine id 
      machineId = PlayerPrefs.GetString("MibevikMachineId", "");

      // No machine id, we need to set a new one
      if (machineId == "")
      {
        // The new GUID is stored under the same key so later runs reuse it; it reaches disk at the
        // latest with the PlayerPrefs.Save after a valid license.
        Guid guid = Guid.NewGuid();
        machineId = guid.ToString();
        PlayerPrefs.SetString("MibevikMachineId", machineId);
      }

      // Get stored license, if any
      license = PlayerPrefs.GetString("MibevikOnlineLicense", "");

      statusText.text = "";

      // A saved license wins, so License.txt is only read when none is stored; the field is
      // disabled only in this branch, not for a file license.
      if (machineId.Length > 0 && license.Length > 0)
      {
        DisableInputField();
        StartCoroutine(DelayedLogin(0.1f));
      }
      else
      {
        if (ReadLicenseFromFile())
        {
          StartCoroutine(DelayedLogin(0.1f));
        }
      }
    }

    public void Login()
    {
      license = inputField.text;
      statusText.text = "";
      DisableInputField();
      StartCoroutine(RestNetwork.instance.ValidateLicense(license, machineId, OnLicenseQueryResponse));
    }
    void DisableInputField()
    {
      inputField.interactable = false;
    }
    void EnableInputField()
    {
      inputField.interactable = true;
    }

    public void OnLicenseQueryResponse(ValidateLicenseResponseModel response)
    {
      // Re-enabled on every outcome, so the user can type a new license after any failure.
      EnableInputField();

      // Null means the request or its parsing failed; the retry reuses the current license field,
      // so the same license is tried every 30 seconds until an answer arrives.
      if (response == null)
      {
        statusText.text = $"Something went wrong. Please try again.";
        statusText.text += $"\n\nRetrying...";
        StartCoroutine(DelayedLogin(30f));
        return;
      }

      // A reply without a token counts as rejected; no retry is scheduled, and a license already
      // in PlayerPrefs stays there and is tried again on the next Start.
      if (String.IsNullOrEmpty(response.access_token))
      {
        statusText.text = $"License is invalid. Please try again.";
        return;
      }

      statusText.text = $"License valid";
      // The true argument lets the search include inactive children under the root.
      transform.root.GetComponentInChildren<Crypto>(true)?.SetLicenseCheck(license, machineId);
      PlayerPrefs.SetString("MibevikOnlineLicense", license);
      // Save flushes every pending PlayerPrefs change, including a machine id created in Start.
      PlayerPrefs.Save();
      // Rename license file after successfull login to prevent repeated use of old file
      if (licenseFromFile)
      {
        LicenseFileUsed();
      }

      // Update data from response
      if (response.leaderboard != null)
      {
        MibevikData.leaderboardId = response.leaderboard.id;
        MibevikData.locationName = response.leaderboard.name;
      }

      // locationId is not changed here; only leaderboardId and locationName come from the
      // response.
      Debug.Log($"License OK. Location set to [{MibevikData.locationId}] {MibevikData.locationName}");
      MibevikData.Instance.onlineLocationSet = true;

      // Try to refresh devices, if webcam script exists on menus
      FindObjectOfType<UIWebcamSelection>()?.RefreshDevices();

      UIStartMenu.licenseChecked = true;

      if (startMenu)
      {
        startMenu.StartGame();
      }
    }

    IEnumerator DelayedBypass(float delay)
    {
      Debug.Log($"Bypassing online license check");
      yield return new WaitForSeconds(delay);

      // Try to refresh devices, if webcam script exists on menus
      FindObjectOfType<UIWebcamSelection>()?.RefreshDevices();

      if (startMenu)
      {
        startMenu.StartGame();
      }
    }
    IEnumerator DelayedLogin(float delay)
    {
      yield return new WaitForSeconds(delay);
      // Only starts the request; its answer comes later through OnLicenseQueryResponse.
      StartCoroutine(RestNetwork.instance.ValidateLicense(license, machineId, OnLicenseQueryResponse));
    }

    /// <summary>
    /// Reads License.txt from the full path of the current working directory; a missing or
    /// unreadable file is logged and gives false. Only text of exactly 19 characters after Trim is
    /// accepted, so a 19-character line with a trailing newline passes while 18 or 20 characters
    /// fail.
    /// </summary>
    bool ReadLicenseFromFile()
    {
      try
      {
        string licenseInFile = File.ReadAllText(string.Format("{0}/{1}", Path.GetFullPath("."), "License.txt"));
        licenseInFile = licenseInFile.Trim();
        if (licenseInFile.Length == 19)
        {
          license = licenseInFile;
          licenseFromFile = true;
          return true;
        }
        else
        {
          Debug.LogError("Incorrect license format in License.txt");
        }
      }
      catch (Exception e)
      {
        Debug.Log("Exception caught");
        Debug.Log(e.Message);
      }

      return false;
    }
    void LicenseFileUsed()
    {
      var oldPath = string.Format("{0}/{1}", Path.GetFullPath("."), "License.txt");
      var newPath = string.Format("{0}/{1}", Path.GetFullPath("."), "License-used.txt");
      try
      {
        // If File.Move throws, for example because License-used.txt already exists, the error is
        // ignored and licenseFromFile stays true.
        File.Move(oldPath, newPath);
        Debug.Log($"License from file applied. Renaming License file");
        licenseFromFile = false;
      }
      catch (Exception)
      {
      }
    }
  }
}
