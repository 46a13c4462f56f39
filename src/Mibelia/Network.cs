/*
 * Keeps one persistent network component that polls a fixed endpoint to decide whether the game is
 * online. It also wraps each game-server call (starting, updating, finishing or leaving a session,
 * scores, prizes, location config, login) in fire-and-forget async methods. Most calls fetch a
 * named query from the GraphApi in rehabooReference, set its arguments and post it. The session
 * mutations instead build their JSON body by hand and send it through PostCustomAsync, and every
 * shown request ends in OnQueryResponse, which hands a QueryResponse to the caller's callback.
 * currentGameSessionId is set by GetSessionFromResponse after StartNewGame, so a session must be
 * started before it can be updated, finished or left.
 */
using GraphQlClient.Core;
using GraphQlClient.EventCallbacks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PriteFen;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using static GraphQlClient.Core.GraphApi;
using Debug = UnityEngine.Debug;

namespace Mibelia
{
    /// <summary>
    /// Unity component that also serves as a static access point through instance; it expects a
    /// QRFunctions component on the same GameObject for QR generation.
    /// </summary>
    public class Network : MonoBehaviour
    {

        private readonly string appAddress = "https://app.game-service.example/graphql";
        /// <summary>
        /// Seconds between repeated connection checks, compared against unscaled time so checks
        /// continue while Time.timeScale is zero.
        /// </summary>
        private float connectionCheckDelay = 90f;
        public string latestPlayerName = "";
        public string latestCallbackUrl = "";
        public string latestGuestScoreId = "";

        /// <summary>
        /// Set by the first instance to run Awake; later duplicates destroy themselves, so this
        /// points at the surviving object.
        /// </summary>
        public static Network instance;
        
        public TextMeshProUGUI debugText;
        public GraphApi rehabooReference;
        public string graphQLServerAddress;
        public string latestResponseRaw;
        public QueryResponse queryResponse;
        /// <summary>
        /// Static so other code can read IsConnected without a reference; each check first resets
        /// it to false, so it reads false while a check is still in flight.
        /// </summary>
        private static bool isConnected = false;
        public static bool IsConnected { get { return isConnected; } }
        private string htmlText;
        
        /// <summary>
        /// Unscaled time at which the last periodic check began; starting at 0 means Update's first
        /// repeat fires once unscaledTime passes connectionCheckDelay.
        /// </summary>
        private float checkTime = 0;

        public int latestPlayerScore = 0;
        /// <summary>
        /// Static session id written by GetSessionFromResponse; ConstantUpdate, FinishSession and
        /// LeaveGameEarly refuse to send while it is null or empty.
        /// </summary>
        public static string currentGameSessionId;
        private QRFunctions qr;

        public bool debugConnected = false;


        public void Awake()
        {
            // Singleton guard: the first instance claims the slot, and any later one is destroyed.
            if (instance == null)
            {
                instance = this;
            }
            else if (instance != this)
            {
                Destroy(gameObject);
                // Returning here keeps a destroyed duplicate from being marked DontDestroyOnLoad.
                return;
            }
            // The surviving instance persists across scene loads, so the session id and latest
            // score fields survive a scene change.
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// Coroutine that yields until the GET completes, then sets isConnected from the outcome: a
        /// network error, a non-2xx status or a body without the marker word all count as offline.
        /// </summary>
        IEnumerator CheckConnectionUri(string uri)
        {
            // Reset before sending so readers never see a stale true while the request is pending.
            isConnected = false;
            using (UnityWebRequest webRequest = UnityWebRequest.Get(uri))
            {
                yield return webRequest.SendWebRequest();
                if (webRequest.isNetworkError)
                {
                    Debug.Log("Network error: " + webRequest.error);
                    isConnected = false;
                }
                else
                {
                    // Accepts status codes from 200 through 298.
                    if ((int)webRequest.responseCode < 299 && (int)webRequest.responseCode >= 200)
                    {
                        // Only the first 1520 characters are searched, or the whole body if it is
                        // shorter; a successful page lacking the marker word is treated as a
                        // redirect page rather than the real service.
                        if(!webRequest.downloadHandler.text.Substring(0, Math.Min(1520, webRequest.downloadHandler.text.Length)).Contains("Rehaboo"))
                        {
                            Debug.Log("No connection - redirected");
                            isConnected = false;
                        }
                        else
                        {
                            isConnected = true;
                        }
                    }
                    else
                    {
                        isConnected = false;
                    }
                }
            }

            // Mirrors the static result into an instance field so it can be watched on the
            // component.
            debugConnected = isConnected;
        }

        private void CheckConnection()
        {
            // Run as a coroutine because CheckConnectionUri yields on the web request; overlapping
            // checks are possible if one takes longer than the delay.
            StartCoroutine(CheckConnectionUri("https://game-service.example/connection/"));
        }


        private void Start()
        {
            qr = GetComponent<QRFunctions>();
            // Immediate first check on start; Update repeats it afterwards.
            CheckConnection();
        }

        private void Update()
        {
            // With delay 90 and checkTime 0, the next check starts once unscaledTime exceeds 90,
            // then checkTime becomes that time and the following one comes 90 seconds later.
            if (Time.unscaledTime > checkTime + connectionCheckDelay)
            {
                checkTime = Time.unscaledTime;
                CheckConnection();
            }
        }

        /// <summary>
        /// Starts a session, waits two seconds for the reply to set currentGameSessionId, then
        /// finishes it with fixed values; if the reply arrives later than that, FinishSession logs
        /// an error and returns.
        /// </summary>
        IEnumerator TestSessions()
        {
            StartNewGame(GetSessionFromResponse);
            yield return new WaitForSeconds(2);
            FinishSession(10,4,6,1,"","events","metadata");
            yield return null;
        }

        private void OnDisable()
        {

        }

        /// <summary>
        /// Turns a finished request into a QueryResponse and passes it to the callback if one was
        /// given, so callers handle transport failures and server replies the same way.
        /// </summary>
        public void OnQueryResponse(UnityWebRequest request, Action<QueryResponse> callback, TextMeshProUGUI verboseLog = null)
        {
            if (request.result != UnityWebRequest.Result.Success)
            {
                if (verboseLog != null)
                {
                    verboseLog.text += "HTTP error code: " + request.responseCode + "\n";
                }
                // On transport or HTTP failure a response is built with exactly one error whose
                // message is the request's error text, and data left unset.
                QueryResponse response = new QueryResponse();
                response.errors = new QueryError[1];
                response.errors[0] = new QueryError();
                response.errors[0].message = request.error;
                callback?.Invoke(response);
            }
            else
            {
                if (verboseLog != null)
                {
                    verboseLog.text += "HTTP response code: " + request.responseCode + "\n";
                }
                // A successful HTTP result can still carry GraphQL errors inside the parsed body;
                // the raw text is kept because StoreLatestConfig re-parses it.
                QueryResponse response = JsonConvert.DeserializeObject<QueryResponse>(request.downloadHandler.text);
                response.rawResponse = request.downloadHandler.text;
                callback?.Invoke(response);
            }
        }

        /// <summary>
        /// Filters the scores in place to those created in the current local year and month,
        /// returning the same response object; a score from the same month of a different year is
        /// dropped. It returns null when data or scores are missing.
        /// </summary>
        public static QueryResponse GetMonthlyScoresFromResponse(QueryResponse response)
        {
            DateTime date = DateTime.Now;
            if (response.data != null)
            {
                if (response.data.scores != null)
                {
                    List<LocationScore> relevantScores = new List<LocationScore>();
                    for (int i = 0; i < response.data.scores.Length; i++)
                    {
                        DateTime scoreDate = response.data.scores[i].createdOn;
                        if (response.data.scores[i].createdOn.Year == date.Year && response.data.scores[i].createdOn.Month == date.Month)
                        {
                            relevantScores.Add(response.data.scores[i]);
                        }
                    }
                    response.data.scores = relevantScores.ToArray();
                    return response;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Callback for StartNewGame that stores the returned session id; on errors or missing data
        /// the previous id is left unchanged.
        /// </summary>
        public static void GetSessionFromResponse(QueryResponse response)
        {
            if(response.data != null)
            {
                if(response.data.startNewGame != null)
                {
                    currentGameSessionId = response.data.startNewGame.gameSessionId;
                    Debug.Log("Game session id: " + currentGameSessionId);
                }
            }
        }

        public void StartNewGame()
        {
            StartNewGame(GetSessionFromResponse);
        }

        /// <summary>
        /// A non-empty playerId selects the registered path; otherwise the session is started as a
        /// guest.
        /// </summary>
        public void StartNewGame(Action<QueryResponse> callback)
        {
            if (MibevikData.playerId != null && MibevikData.playerId.Length > 0)
            {
                StartNewGameRegistered(callback);
            }
            else
            {
                StartNewGameGuest(callback);
            }
        }

        public async void StartNewGameRegistered(Action<QueryResponse> callback)
        {
            Query startNewGameQuery = rehabooReference.GetQueryByName("StartNewGame", Query.Type.Mutation);

            // A stored license takes priority: when present, it is sent instead of locationId.
            string license = PlayerPrefs.GetString("RehabooOnlineLicense", "");
            if (license != null && license.Length > 0)
            {
                startNewGameQuery.SetArgs(new { appName = "Rehaboo", license, playerId = MibevikData.playerId });
            }
            else
            {
                startNewGameQuery.SetArgs(new { appName = "Rehaboo", locationId = MibevikData.locationId, playerId = MibevikData.playerId });
            }

            var result = await rehabooReference.Post(startNewGameQuery);
            OnQueryResponse(result, callback);
        }

        public async void StartNewGameGuest(Action<QueryResponse> callback)
        {
            Query startNewGameQuery = rehabooReference.GetQueryByName("StartNewGame", Query.Type.Mutation);

            // totemId is sent only when positive; otherwise the guest session is identified by
            // locationId alone.
            if (MibevikData.totemId > 0)
            {
                startNewGameQuery.SetArgs(new { appName = "Rehaboo", locationId = MibevikData.locationId, totemId = MibevikData.totemId });
            }
            else
            {
                startNewGameQuery.SetArgs(new { appName = "Rehaboo", locationId = MibevikData.locationId });
            }

            var result = await rehabooReference.Post(startNewGameQuery);
            OnQueryResponse(result, callback);
        }

        /// <summary>
        /// Guards against sending updates before a session exists, then sends without a callback.
        /// </summary>
        public void ConstantUpdate(int distance, int stars, float time)
        {
            if (currentGameSessionId == null || currentGameSessionId.Length == 0)
            {
                Debug.LogError("Cannot send constant update, currentGameSessionId is not set");
                return;
            }
            ConstantUpdateAsync(distance, stars, time);
        }


        public async void ConstantUpdateAsync(int distance, int stars, float time)
        {
            // Double serialization: the inner object becomes a JSON string, which is then escaped
            // as the value of "metadata". With distance 5, stars 2 and time 1.5 the inner text is
            // {"distance":5,"stars":2,"time":1.5}, and after the outer braces are stripped the
            // fragment is "metadata":"{\"distance\":5,\"stars\":2,\"time\":1.5}", ready to splice
            // into the variables object.
            var details = JsonConvert.SerializeObject(new { metadata = JsonConvert.SerializeObject(new { distance, stars, time }) });
            details = details.Substring(1, details.Length - 2);

            string req = "";
            // The request body is assembled by hand as a query string followed by a variables
            // object, not through GraphApi's named queries.
            string json = " { \"query\": \" mutation constantUpdates($gameSessionId: ID!, $metadata: String) { constantUpdates(gameSessionId: $gameSessionId, metadata: $metadata) { result } } \" , ";
            // Doubled braces in the interpolated string emit literal braces; the final pair closes
            // the variables object and then the outer request object.
            string vars = $" \"variables\" : {{\"gameSessionId\":\"{currentGameSessionId}\", {details} }} }}";
            req = json + vars;

            var result = await PostCustomAsync(rehabooReference.url, req);
            // With a null callback the reply is parsed but nobody is notified of its result.
            OnQueryResponse(result, null);
        }



        /// <summary>
        /// After the session-id guard, registered players finish without a callback, while guests
        /// get StoreSessionCallbackUrl so the returned URL and score id can be turned into a QR
        /// code.
        /// </summary>
        public void FinishSession(int score, int distance, int stars, float time, string exerciseJson, string eventsJson, string metadataJson)
        {
            if (currentGameSessionId == null || currentGameSessionId.Length == 0)
            {
                Debug.LogError("Error, attempting to finish game without session id");
                return;
            }
            if (MibevikData.playerId != null && MibevikData.playerId.Length > 0)
            {
                FinishSessionRegistered(score, distance, stars, time, exerciseJson, eventsJson, metadataJson, null);
            }
            else
            {
                FinishSessionGuest(score, distance, stars, time, exerciseJson, eventsJson, metadataJson, StoreSessionCallbackUrl);
            }
        }

        public async void FinishSessionGuest(int score, int distance, int stars, float time, string exerciseJson, string eventsJson, string metadataJson, Action<QueryResponse> callback)
        {
            // Each string argument becomes a "name":value fragment with quotes and backslashes
            // escaped by the serializer; a null argument becomes "name":null.
            var detailsEvents = JsonConvert.SerializeObject(new { events = eventsJson });
            detailsEvents = detailsEvents.Substring(1, detailsEvents.Length - 2);

            var detailsMetadata = JsonConvert.SerializeObject(new { metadata = metadataJson });
            detailsMetadata = detailsMetadata.Substring(1, detailsMetadata.Length - 2);

            var detailsExercise = JsonConvert.SerializeObject(new { exercise = exerciseJson });
            detailsExercise = detailsExercise.Substring(1, detailsExercise.Length - 2);

            string req = "";
            // The guest mutation also requests callbackURL and guestScoreID, which
            // StoreSessionCallbackUrl reads from finishGame.
            string json = " { \"query\": \" mutation finishGame($gameSessionId: ID!, $score: Int!, $timePlayed: Float!, $stars: Int!, $distance: Int!, $events: String, $metadata: String, $exercise: String) { finishGame(gameSessionId: $gameSessionId, score: $score, timePlayed: $timePlayed, stars: $stars, distance: $distance, events: $events, metadata: $metadata, exercise: $exercise) { result callbackURL guestScoreID } } \" , ";
            // time is written with three decimals in the invariant culture so a locale using a
            // decimal comma cannot break the JSON number; 12.3456 becomes 12.346.
            string vars = $" \"variables\" : {{\"gameSessionId\":\"{currentGameSessionId}\", \"score\":{score}, \"timePlayed\":{time.ToString("0.000", System.Globalization.CultureInfo.InvariantCulture)}, \"stars\":{stars}, \"distance\":{distance}, {detailsEvents}, {detailsMetadata}, {detailsExercise} }} }}";
            req = json + vars;

            var result = await PostCustomAsync(rehabooReference.url, req);
            OnQueryResponse(result, callback);
        }

        public async void FinishSessionRegistered(int score, int distance, int stars, float time, string exerciseJson, string eventsJson, string metadataJson, Action<QueryResponse> callback)
        {
            var detailsEvents = JsonConvert.SerializeObject(new { events = eventsJson });
            detailsEvents = detailsEvents.Substring(1, detailsEvents.Length - 2);

            var detailsMetadata = JsonConvert.SerializeObject(new { metadata = metadataJson });
            detailsMetadata = detailsMetadata.Substring(1, detailsMetadata.Length - 2);

            var detailsExercise = JsonConvert.SerializeObject(new { exercise = exerciseJson });
            detailsExercise = detailsExercise.Substring(1, detailsExercise.Length - 2);

            string req = "";
            // Same mutation as the guest path, but it selects only result, since registered scores
            // need no callback URL.
            string json = " { \"query\": \" mutation finishGame($gameSessionId: ID!, $score: Int!, $timePlayed: Float!, $stars: Int!, $distance: Int!, $events: String, $metadata: String, $exercise: String) { finishGame(gameSessionId: $gameSessionId, score: $score, timePlayed: $timePlayed, stars: $stars, distance: $distance, events: $events, metadata: $metadata, exercise: $exercise) { result } } \" , ";
            string vars = $" \"variables\" : {{\"gameSessionId\":\"{currentGameSessionId}\", \"score\":{score}, \"timePlayed\":{time.ToString("0.000", System.Globalization.CultureInfo.InvariantCulture)}, \"stars\":{stars}, \"distance\":{distance}, {detailsEvents}, {detailsMetadata}, {detailsExercise} }} }}";
            req = json + vars;

            var result = await PostCustomAsync(rehabooReference.url, req);
            OnQueryResponse(result, callback);
        }

        public void LeaveGameEarly(int score, int distance, int stars, float time,
        string exerciseJson, string eventsJson, Action<QueryResponse> callback = null)
        {
            // Sends only when a session id exists; otherwise it logs an error and no callback is
            // invoked.
            if (currentGameSessionId != null && currentGameSessionId.Length > 0)
            {
                LeaveGameEarlyAsync(score, distance, stars, time, exerciseJson, eventsJson, callback);
            }
            else
            {
                Debug.LogError("No session ID, cannot end session early");
            }
        }

        public async void LeaveGameEarlyAsync(int score, int distance, int stars, float time,
        string exerciseJson, string eventsJson, Action<QueryResponse> callback)
        {
            // score, distance, stars, time and the events text are packed together into one JSON
            // string and sent as the single metadata variable.
            var details = JsonConvert.SerializeObject(new { metadata = JsonConvert.SerializeObject(new { score, distance, stars, time, events=eventsJson }) });
            details = details.Substring(1, details.Length - 2);

            string req = "";
            string json = " { \"query\": \" mutation leaveGameEarly($gameSessionId: ID!, $metadata: String) { leaveGameEarly(gameSessionId: $gameSessionId, metadata: $metadata) { result } } \" , ";
            string vars = $" \"variables\" : {{\"gameSessionId\":\"{currentGameSessionId}\", {details} }} }}";
            req = json + vars;

            var result = await PostCustomAsync(rehabooReference.url, req);
            OnQueryResponse(result, callback);
        }

        /// <summary>
        /// Posts a prebuilt JSON body and returns the finished request for OnQueryResponse, raising
        /// the client library's begin and end events around it. It adds an "Authorization: JWT
        /// token" header only when a token is given.
        /// </summary>
        public static async Task<UnityWebRequest> PostCustomAsync(string url, string details,string authToken = null)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(details);

            // PostWwwForm only creates a POST request; its form body is replaced by the raw JSON
            // upload handler on the next line.
            var webRequest = UnityWebRequest.PostWwwForm(url, "POST");
            webRequest.uploadHandler = new UploadHandlerRaw(bytes);
            webRequest.SetRequestHeader("Content-Type", "application/json");
            if (!string.IsNullOrEmpty(authToken))
            {
                webRequest.SetRequestHeader("Authorization", $"JWT {authToken}");
            }

            var evt = new OnRequestBegin();
            evt.FireEvent();

            try
            {

                await webRequest.SendWebRequest();
            }
            catch (Exception e)
            {
                // A thrown exception is logged and reported through an ended event carrying the
                // exception, then execution continues below, so a second ended event fires with
                // the body text and the request is still returned.
                Debug.Log("Post exception." + e.Message);

                var evtResEr = new OnRequestEnded(e);
                evtResEr.FireEvent();

            }


            Debug.Log($"{webRequest.downloadHandler.text}");
            OnRequestEnded evtRes = new OnRequestEnded(webRequest.downloadHandler.text);
            evtRes.FireEvent();return webRequest;
        }

        /// <summary>
        /// Guest-finish callback: it stores the callback URL and score id from finishGame.
        /// Otherwise it logs any error messages and clears both fields, so a QR code is not
        /// generated from a previous game's URL.
        /// </summary>
        public void StoreSessionCallbackUrl(QueryResponse response)
        {
            if (response.data != null && response.data.finishGame != null)
            {
                latestCallbackUrl = response.data.finishGame.callbackURL;
                latestGuestScoreId = response.data.finishGame.guestScoreID;
                Debug.Log("Latest callback URL: " + latestCallbackUrl);
                Debug.Log("Latest score ID: " + latestGuestScoreId);
            }
            else
            {
                Debug.Log("No latestCallbackUrl in response");
                if (response.errors != null && response.errors.Length > 0)
                {
                    foreach (QueryError error in response.errors)
                    {
                        if (error.message != null)
                        {
                            Debug.LogError("ERROR: " + error.message);
                        }
                    }
                }
                ClearLatestGuestScoreId();
            }
        }

        public async void GetAllScores(int location, Action<QueryResponse> callback)
        {
            Query getScores = rehabooReference.GetQueryByName("AllScores",Query.Type.Query);
            getScores.SetArgs(new { location = location });

            var result = await rehabooReference.Post(getScores);
            OnQueryResponse(result, callback);
        }

        /// <summary>
        /// The monthlyScores flag selects the AllScores query; otherwise the location-specific
        /// score query is used.
        /// </summary>
        public void GetScoresForLocationId(int location, Action<QueryResponse> callback)
        {
            if (MibevikData.Instance.monthlyScores)
            {
                GetAllScores(location, callback);
            }
            else
            {
                GetScoresForLocation(location, callback);
            }
        }

        public async void GetScoresForLocation(int location, Action<QueryResponse> callback)
        {
            Query getScores = rehabooReference.GetQueryByName("GetScoresForLocation", Query.Type.Query);
            getScores.SetArgs(new { location = location });

            var result = await rehabooReference.Post(getScores);
            OnQueryResponse(result, callback);
        }

        /// <summary>
        /// Thin public wrapper; the callback receives the server's reply unchanged.
        /// </summary>
        public void CheckIfScoreClaimedByUser(string scoreId, Action<QueryResponse> callback)
        {
            CheckIfScoreClaimed(scoreId, callback);
        }

        public async void CheckIfScoreClaimed(string scoreId, Action<QueryResponse> callback)
        {
            Query checkScore = rehabooReference.GetQueryByName("CheckIfScoreClaimed", Query.Type.Query);
            checkScore.SetArgs(new { scoreId = scoreId });

            var result = await rehabooReference.Post(checkScore);
            OnQueryResponse(result, callback);
        }

        public void CheckLicense(string license, string machineId, Action<QueryResponse> callback)
        {
            ValidateLicense(license, machineId, callback);
        }

        public async void ValidateLicense(string license, string machineId, Action<QueryResponse> callback)
        {
            Query validateLicense = rehabooReference.GetQueryByName("ValidateLicense", Query.Type.Mutation);
            validateLicense.SetArgs(new { license = license, machineId = machineId });

            var result = await rehabooReference.Post(validateLicense);
            OnQueryResponse(result, callback);
        }

        public void PlayerLogin(string email, string password, Action<QueryResponse> callback, TextMeshProUGUI verboseLog = null)
        {
            TokenAuth(email, password, callback, verboseLog);
        }

        /// <summary>
        /// Posts the TokenAuth mutation with the credentials and, when a log label is given,
        /// appends the request URL before the HTTP status.
        /// </summary>
        public async void TokenAuth(string email, string password, Action<QueryResponse> callback, TextMeshProUGUI verboseLog = null)
        {
            Query tokenAuth = rehabooReference.GetQueryByName("TokenAuth", Query.Type.Mutation);
            tokenAuth.SetArgs(new { email = email, password = password });

            UnityWebRequest request = await rehabooReference.Post(tokenAuth);
            if (verboseLog != null)
            {
                verboseLog.text += "Login request url: " + request.url + "\n";
            }
            OnQueryResponse(request, callback, verboseLog);
        }

        public void SendToken(string token, Action<QueryResponse> callback)
        {
            GetMe(token, callback);
        }

        /// <summary>
        /// Stores the token on the GraphApi for its later posts, then sends a literal me query
        /// carrying the token and reports through the usual response path.
        /// </summary>
        public async void GetMe(string token, Action<QueryResponse> callback)
        {
            rehabooReference.SetAuthToken(token);
            string q = "query { me{displayName identifier picture(size: \"128x128\") } }";

            var result = await HttpHandler.PostAsync(rehabooReference.url, q, token);
            OnQueryResponse(result, callback);
        }

        public void GetPlayerName(string playerId, Action<QueryResponse> callback)
        {
            GetPlayerNameAsync(playerId, callback);
        }

        public async void GetPlayerNameAsync(string playerId, Action<QueryResponse> callback)
        {
            Query playerName = rehabooReference.GetQueryByName("PlayerName", Query.Type.Query);
            playerName.SetArgs(new { playerId = playerId });

            var result = await rehabooReference.Post(playerName);
            OnQueryResponse(result, callback);
        }

        public void SendNewPrizeWin(PrizeData prizeData, Action<QueryResponse> callback)
        {
            // A null prize is rejected here, so the async method below can read its fields
            // directly.
            if (prizeData == null)
            {
                Debug.LogError("Error: No prize data to send");
                return;
            }

            SendNewPrizeWinAsync(prizeData, callback);
        }

        public async void SendNewPrizeWinAsync(PrizeData prizeData, Action<QueryResponse> callback)
        {

            Query newPrizeWin = rehabooReference.GetQueryByName("NewRandomWinChance", Query.Type.Mutation);
            newPrizeWin.SetArgs(new { competitionName = prizeData.competitionName, location = prizeData.location, prize = prizeData.prize });

            var result = await rehabooReference.Post(newPrizeWin);
            OnQueryResponse(result, callback);
        }

        public void GetWinsForLocation(int location, Action<QueryResponse> callback)
        {
            GetWinsForLocationAsync(location, callback);
        }

        public async void GetWinsForLocationAsync(int location, Action<QueryResponse> callback)
        {
            Query getRandomPrizeWinChances = rehabooReference.GetQueryByName("RandomWinChances", Query.Type.Query);
            getRandomPrizeWinChances.SetArgs(new { location = location });

            var result = await rehabooReference.Post(getRandomPrizeWinChances);
            OnQueryResponse(result, callback);
        }

        public void GetConfigForLocation(int location, Action<QueryResponse> callback)
        {
            GetConfigForLocationAsync(location, callback);
        }

        public async void GetConfigForLocationAsync(int location, Action<QueryResponse> callback)
        {
            Query getLocationConfig = rehabooReference.GetQueryByName("LocationConfig", Query.Type.Query);
            getLocationConfig.SetArgs(new { locationId = location });

            var result = await rehabooReference.Post(getLocationConfig);
            OnQueryResponse(result, callback);
        }

        /// <summary>
        /// Reads data.location.config from the raw reply text and replaces the difficulty levels
        /// with it. Only the config lookup and cast sit in the try, so data and location must exist
        /// in the reply; when the lookup fails, the existing levels are left untouched.
        /// </summary>
        public void StoreLatestConfig(QueryResponse response)
        {
            if (response.rawResponse != null)
            {
                JObject root = JToken.Parse(response.rawResponse)["data"].Value<JObject>()["location"].Value<JObject>();
                bool success = false;
                JArray configArray = null;
                try
                {
                    configArray = (JArray)root["config"];
                    success = true;
                }
                catch (Exception e)
                {
                    Debug.LogError("StoreLatestConfig: " + e.Message);
                }
                if (success)
                {
                    // Each config entry is converted by DifficultyData and the resulting list
                    // replaces MibevikData's levels as a whole.
                    List<DifficultyData> difficultyDataList = DifficultyData.DifficultyDataListFromConfig(configArray);
                    MibevikData.Instance.DifficultyLevels = difficultyDataList;
                }
                else
                {
                    Debug.Log("No config in response");
                }
            }
            else
            {
                Debug.LogError("Error: No config received");
            }
        }

        /// <summary>
        /// Always keeps the raw text; the label is updated only when it is assigned, since Unity
        /// objects compare false once destroyed or unset.
        /// </summary>
        public void SetDebugText(string text)
        {
            latestResponseRaw = text;
            if (debugText)
            {
                debugText.text = text;
            }
        }


        /// <summary>
        /// Requires the full newScore.score.user path. On success both the local fields and
        /// MibevikData's name are updated; otherwise only the local fields are reset to "NONE" and
        /// 0.
        /// </summary>
        public void StoreLatestPlayerName(QueryResponse response)
        {
            if (response.data != null && response.data.newScore != null &&
                response.data.newScore.score != null && response.data.newScore.score.user != null)
            {
                latestPlayerName = response.data.newScore.score.user.displayName;
                latestPlayerScore = response.data.newScore.score.score;
                MibevikData.Instance.latestPlayerName = response.data.newScore.score.user.displayName;
                Debug.Log("Latest player name: " + latestPlayerName);
            }
            else
            {
                latestPlayerName = "NONE";
                latestPlayerScore = 0;
            }
        }

        /// <summary>
        /// Same pattern as StoreSessionCallbackUrl, but it reads newGuestScore instead of
        /// finishGame.
        /// </summary>
        public void StoreLatestCallbackUrl(QueryResponse response)
        {
            if (response.data != null && response.data.newGuestScore != null)
            {
                latestCallbackUrl = response.data.newGuestScore.callbackURL;
                latestGuestScoreId = response.data.newGuestScore.guestScoreID;
            }
            else
            {
                Debug.Log("No score id in response");
                if (response.errors != null && response.errors.Length > 0)
                {
                    foreach (QueryError error in response.errors)
                    {
                        if (error.message != null)
                        {
                            Debug.LogError("ERROR: " + error.message);
                        }
                    }
                }
                ClearLatestGuestScoreId();
            }
        }

        /// <summary>
        /// Emptying latestCallbackUrl is what makes GenerateQRForLatestScore refuse to draw a code.
        /// </summary>
        public void ClearLatestGuestScoreId()
        {
            latestCallbackUrl = "";
            latestGuestScoreId = "";
        }

        public string GetLatestGuestScoreId()
        {
            return latestGuestScoreId;
        }

        /// <summary>
        /// Draws the QR code into the caller's image from the latest callback URL. With no URL, it
        /// replaces the texture with a blank one of the same size, which requires the image to
        /// already hold a texture.
        /// </summary>
        public void GenerateQRForLatestScore(ref RawImage qrImage)
        {
            if (latestCallbackUrl != null && latestCallbackUrl.Length > 0)
            {
                qr.GenerateQRForScore(latestCallbackUrl, ref qrImage);
            }
            else
            {
                Debug.LogError("No callback url to generate QR code from");
                qrImage.texture = new Texture2D(qrImage.texture.width, qrImage.texture.height, TextureFormat.RGBA32, false);
            }
        }


        private string ChangeCallbackAddress(string callback, string prefix)
        {
            if (!callback.Contains("https://"))
            {
                return callback;
            }
            else
            {
                return "https://" + prefix + callback.Substring(callback.IndexOf('.'));
            }
        }

        /// <summary>
        /// Blocking request that returns at most the first 80 characters of a 2xx response. A
        /// non-2xx status yields an empty string, and any exception also returns an empty string;
        /// the local htmlText hides the field of the same name.
        /// </summary>
        public string GetHtmlFromUri(string resource)
        {
            string htmlText = string.Empty;
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(resource);

            try
            {
                using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
                {
                    if ((int)resp.StatusCode < 299 && (int)resp.StatusCode >= 200)
                    {
                        using (StreamReader sr = new StreamReader(resp.GetResponseStream()))
                        {
                            // A single Read fills the buffer; all 80 slots are then appended,
                            // including any that a short read leaves as '\0'.
                            char[] cs = new char[80];
                            sr.Read(cs, 0, cs.Length);
                            foreach (char ch in cs)
                            {
                                htmlText += ch;
                            }
                        }
                    }
                }
            }
            catch
            {
                return "";
            }
            
            return htmlText;
        }
    }
}
