/*
 * Wraps the backend REST calls as coroutines around one shared bearer token. ValidateLicense
 * trades a license and device id for that token, and GetScores, StartSession and EndSession send
 * it in their Authorization header, so they rely on an earlier successful validation. StartSession
 * stores the session id that EndSession later patches with the final points. The serializable
 * models mirror the JSON bodies, with field names equal to the JSON keys. One instance survives
 * scene loads and is reached through the static instance field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;

namespace Mibelia
{
  [Serializable]
  public class LeaderboardModel
  {
    public string id;
    public string name;
  }

  [Serializable]
  public class ScoreModel
  {
    public string session_id;
    public string player_id;
    public string username;
    public int points;
    public DateTime end_time;
  }

  [Serializable]
  public class StartSessionRequestModel
  {
    public string leaderboard_id;
    public string metadata;
  }

  [Serializable]
  public class UpdateSessionRequestModel
  {
    public int points;
    public bool ended;
  }

  [Serializable]
  public class SessionModel
  {
    public string id;
    public string player_id;
    public string leaderboard_id;
    public string installation_id;
    public int points;
    public DateTime start_time;
    public DateTime end_time;
    public string metadata;
  }

  [Serializable]
  public class ValidateLicenseRequestModel
  {
    public string license_number;
    public string device_id;
  }

  /// <summary>
  /// access_token is empty or missing when the license is rejected, which OnlineLogin treats as
  /// invalid.
  /// </summary>
  [Serializable]
  public class ValidateLicenseResponseModel
  {
    public string access_token;
    public LeaderboardModel leaderboard;
  }

  public class RestNetwork : MonoBehaviour
  {
    /// <summary>
    /// Set by the first Awake; OnlineLogin calls through it, so this component must be alive before
    /// a license check runs.
    /// </summary>
    public static RestNetwork instance;

    private readonly string apiUrl = "https://api.backend.example";

    public string sessionId;
    public string latestGuestSessionId;
    /// <summary>
    /// Written only by ValidateLicense, even when the reply has no token, and read by the three
    /// other requests.
    /// </summary>
    private string accessToken;

    public void Awake()
    {
      // The first instance is kept; a later duplicate destroys its whole GameObject and returns
      // before DontDestroyOnLoad.
      if (instance == null)
      {
        instance = this;
      }
      else if (instance != this)
      {
        Destroy(gameObject);
        return;
      }
      DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Calls the callback exactly once: with the parsed list on success, or with null when the
    /// request fails or the body can't be parsed.
    /// </summary>
    public IEnumerator GetScores(string leaderboardId, Action<List<ScoreModel>> callback)
    {
      using (UnityEngine.Networking.UnityWebRequest request = UnityEngine.Networking.UnityWebRequest.Get(apiUrl + "/leaderboards/" + leaderboardId + "/top?limit=100"))
      {
        request.SetRequestHeader("Authorization", $"Bearer {accessToken}");
        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
          string json = request.downloadHandler.text;
          List<ScoreModel> scores = null;
          try
          {
            // Newtonsoft is used because the body is a top-level JSON array, which JsonUtility
            // can't read.
            scores = JsonConvert.DeserializeObject<List<ScoreModel>>(json);
          }
          catch (Exception e)
          {
            Debug.LogError($"Error parsing List<ScoreModel> from response JSON. {json} {e.Message}");
          }
          Debug.Log(scores);
          callback?.Invoke(scores);
          yield break;
        }
        else
        {
          Debug.LogError("Error sending top scores request. " + request.responseCode + ". " + request.downloadHandler.text);
        }
      }

      callback?.Invoke(null);
    }

    public IEnumerator StartSession()
    {
      var dataObj = new StartSessionRequestModel();
      // Comes from MibevikData, which OnlineLogin fills from a successful license response;
      // metadata is left unset.
      dataObj.leaderboard_id = MibevikData.leaderboardId;
      var json = JsonUtility.ToJson(dataObj);
      using (UnityEngine.Networking.UnityWebRequest request = UnityEngine.Networking.UnityWebRequest.Post(apiUrl + "/sessions", json, "application/json"))
      {
        request.SetRequestHeader("Authorization", $"Bearer {accessToken}");
        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
          string json2 = request.downloadHandler.text;
          try
          {
            SessionModel session = JsonUtility.FromJson<SessionModel>(json2);
            // On a failed request or parse, sessionId keeps its earlier value.
            sessionId = session.id;
          }
          catch (Exception e)
          {
            Debug.LogError($"Error parsing SessionModel from response JSON. {e.Message}");
          }
        }
        else
        {
          Debug.LogError("Error sending session start request. " + request.responseCode + ". " + request.downloadHandler.text);
        }
      }
    }

    /// <summary>
    /// The request body holds only points and ended set to true. Nothing is sent when no session id
    /// is stored.
    /// </summary>
    public IEnumerator EndSession(int points, int distance, int stars, float time, string exerciseJson, string eventsJson, string metadataJson)
    {
      if (String.IsNullOrEmpty(sessionId))
      {
        Debug.LogError("Cannot end session. No session ID stored.");
      }
      else
      {
        // Copied before the request, so it names this session even if the update fails. sessionId
        // is not cleared afterwards, so another EndSession without a new StartSession patches the
        // same session.
        latestGuestSessionId = sessionId;

        // Store update data in json
        var dataObj = new UpdateSessionRequestModel();
        dataObj.points = points;
        dataObj.ended = true;
        var json = JsonUtility.ToJson(dataObj);

        using (UnityEngine.Networking.UnityWebRequest request = UnityEngine.Networking.UnityWebRequest.Put(apiUrl + "/sessions/" + sessionId, json))
        {
          // Put supplies the upload body and changing the method turns it into a PATCH;
          // Content-Type is set by hand because Put is given no JSON type.
          request.method = "PATCH";
          request.SetRequestHeader("Content-Type", "application/json");
          request.SetRequestHeader("Authorization", $"Bearer {accessToken}");

          yield return request.SendWebRequest();

          if (request.result == UnityWebRequest.Result.Success)
          {
            string json2 = request.downloadHandler.text;
            try
            {
              SessionModel session = JsonUtility.FromJson<SessionModel>(json2);
            }
            catch (Exception e)
            {
              Debug.LogError($"Error parsing SessionModel from response JSON. {e.Message}");
            }
          }
          else
          {
            Debug.LogError("Error sending session update request. " + request.responseCode + ". " + request.downloadHandler.text);
          }
        }
      }
    }

    /// <summary>
    /// Posts license and device id as form fields. A parsed reply stores the token and is passed to
    /// the callback, while a failed request or parse passes null instead.
    /// </summary>
    public IEnumerator ValidateLicense(string license, string deviceId, Action<ValidateLicenseResponseModel> callback)
    {
      Dictionary<string, string> form = new Dictionary<string, string>();
      form.Add("license_number", license);
      form.Add("device_id", deviceId);

      using (UnityWebRequest request = UnityWebRequest.Post(apiUrl + "/auth/token", form))
      {
        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
          string json = request.downloadHandler.text;
          try
          {
            ValidateLicenseResponseModel response = JsonUtility.FromJson<ValidateLicenseResponseModel>(json);
            // Stored even when empty, which replaces any earlier valid token.
            accessToken = response.access_token;
            // The callback runs inside the try, so an exception it throws is logged as a parse
            // error and followed by a second call with null.
            callback?.Invoke(response);
            yield break;
          }
          catch (Exception e)
          {
            Debug.LogError($"Error parsing ValidateLicenseResponseModel from response JSON. {e.Message}");
          }
        }
        else
        {
          Debug.LogError("Error sending license validation request. " + request.responseCode + ". " + request.downloadHandler.text);
        }
      }

      callback?.Invoke(null);
    }
  }
}
