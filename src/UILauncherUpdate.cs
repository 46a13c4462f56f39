/*
 * Checks at start whether the running build's version matches the latest version published online.
 * If they differ, it shows the first child object, whose Download opens the platform's installer
 * link and quits.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Networking;

public class UILauncherUpdate : MonoBehaviour
{
    private string urlMac = "https://downloads.example/ActiveMotion.dmg";
    private string urlWin = "https://downloads.example/ActiveMotion_Installer.exe";
    private string url;
    private string versionUrlMac = "https://downloads.example/version_mac.txt";
    private string versionUrlWin = "https://downloads.example/version_win.txt";
    private string versionUrl;

    // Start is called before the first frame update
    void Start()
    {
        // Uses the Mac URLs on macOS and the Windows URLs otherwise.
        bool isMac = Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor;
        url = isMac ? urlMac : urlWin;
        versionUrl = isMac ? versionUrlMac : versionUrlWin;
        StartCoroutine(CheckVersion());
    }

    IEnumerator CheckVersion()
    {
        // The local version comes from a "version" text asset in Resources. If that asset is
        // missing, the version stays empty and any fetched version counts as outdated.
        TextAsset version = Resources.Load("version") as TextAsset;
        string currentVersion = "";
        if (version)
        {
            currentVersion = version.text;
        }
        string latestVersion = "";

        using (UnityWebRequest www = UnityWebRequest.Get(versionUrl))
        {
            yield return www.SendWebRequest();
            if (www.isNetworkError || www.isHttpError)
            {
                UnityEngine.Debug.LogError(www.error);
            }
            else
            {
                latestVersion = www.downloadHandler.text;
            }
        }
        // An empty string means the request failed or the server returned no text. Both cases
        // count as unverified, not outdated.
        if (latestVersion.Length == 0)
        {
            UnityEngine.Debug.LogError("Failed to verify game version.");
        }
        else if (latestVersion.ToUpper() == currentVersion.ToUpper())
        {
            UnityEngine.Debug.Log("Game version verified. No need to update.");
        }
        else
        {
            UnityEngine.Debug.Log("Game version is outdated.");
            transform.GetChild(0).gameObject.SetActive(true);
        }
    }

    public void Download()
    {
        // Process.Start hands the URL to the operating system to open.
        Process.Start(url);
        Application.Quit();
    }
}
