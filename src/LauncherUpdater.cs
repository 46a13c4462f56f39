/*
 * Checks whether a local launcher file matches a published hash and downloads the launcher archive
 * when it differs.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.Networking;

public class LauncherUpdater : MonoBehaviour {
	private string launcherPath;
	private string launcherSavePath;
	private string launcherUnZipPath;
	private string launcherUrl;
	private string launcherHashUrl;

	// Start is called before the first frame update
	void Start() {

	}

	// Update is called once per frame
	void Update() {

	}

	/// <summary>
	/// Hashes the launcher with MD5 into a lowercase hex string. It then downloads the expected
	/// hash as text and compares the two case-insensitively.
	/// </summary>
	IEnumerator GetVersion() {
		string currentHash = "";
		if(!File.Exists(launcherPath)) {
			Debug.LogError("Could not find launcher. Skipping update check.");
			yield break;
		}
		using(var md5 = MD5.Create()) {
			using(var stream = File.OpenRead(launcherPath)) {
				var hash = md5.ComputeHash(stream);
				for(int i = 0; i < md5.Hash.Length; i++) {
					currentHash += md5.Hash[i].ToString("x2");
				}
			}
		}

		string latestHash = "test";
		using(UnityWebRequest www = UnityWebRequest.Get(launcherHashUrl)) {
			yield return www.SendWebRequest();

			if(www.isNetworkError || www.isHttpError) {
				Debug.LogError(www.error);
			} else {
				latestHash = www.downloadHandler.text;
			}
		}
		// An empty download is reported as a verification failure. Any text that does not match
		// starts the download coroutine.
		if(latestHash.Length == 0) {
			Debug.LogError("Failed to verify launcher version.");
		} else if(latestHash.ToUpper() == currentHash.ToUpper()) {
			Debug.Log("Launcher version verified. No need to update.");
		} else {
			Debug.Log("Launcher outdated. Updating.");
			StartCoroutine(GetZip());
		}
	}

	/// <summary>
	/// Fetches the archive and passes its bytes and the extraction path to UnZip only when the
	/// request succeeded.
	/// </summary>
	IEnumerator GetZip() {
		using(UnityWebRequest www = UnityWebRequest.Get(launcherUrl)) {
			yield return www.SendWebRequest();

			if(www.isNetworkError || www.isHttpError) {
				Debug.LogError(www.error);
			} else {
				UnZip(launcherUnZipPath, www.downloadHandler.data);
			}
		}
	}

	void UnZip(string filePath, byte[] data) {
	}
}
