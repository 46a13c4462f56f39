// Stand-in for the GraphQlClient library (not the library's code): GraphApi holds the endpoint and
// its named queries; a Query gets its arguments written into its text by SetArgs and is sent as
// {"query": text} by HTTP POST through UnityWebRequest. In Unity the queries sit in a GraphApi
// asset; here that asset is a JSON text of GraphApi's fields, e.g.
// {"url": "https://...", "queries": [{"name": "StartNewGame", "type": "Mutation", "query": "mutation { startNewGame { gameSessionId } }"}]},
// read into an instance with JsonUtility.FromJsonOverwrite(text, ScriptableObject.CreateInstance<GraphApi>()).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using GraphQlClient.EventCallbacks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace GraphQlClient.Core
{
    public class GraphApi : ScriptableObject
    {
        public string url;
        public List<Query> queries = new List<Query>();
        string authToken;

        /// <summary>Sent with every later Post as the Authorization header.</summary>
        public void SetAuthToken(string auth) => authToken = auth;

        /// <summary>A fresh copy of the named query of that type, or null (logged) if there is none.</summary>
        public Query GetQueryByName(string queryName, Query.Type type)
        {
            var q = queries.FirstOrDefault(x => x.name == queryName && x.type == type);
            if (q == null) Debug.LogError("GraphApi: no " + type + " named " + queryName);
            return q == null ? null : new Query { name = q.name, type = q.type, query = q.query };
        }

        public Task<UnityWebRequest> Post(Query query) => HttpHandler.PostAsync(url, query.Text, authToken);
    }

    [Serializable]
    public class Query
    {
        public enum Type { Query, Mutation, Subscription }

        public string name;
        public Type type;
        /// <summary>The operation, its root field written without arguments: SetArgs adds them.</summary>
        public string query;
        [NonSerialized] string args = "";

        /// <summary>The text sent: the arguments go right after the root field's name (past an alias).</summary>
        internal string Text
        {
            get
            {
                int i = query.IndexOf('{') + 1;
                i = SkipName(query, i);
                int colon = SkipSpace(query, i);
                if (colon < query.Length && query[colon] == ':') i = SkipName(query, colon + 1);
                return query.Insert(i, args);
            }
        }

        /// <summary>The public members of an object (an anonymous one) as the root field's arguments: (name: value, ...).</summary>
        public void SetArgs(object inputObject)
        {
            var props = JObject.FromObject(inputObject).Properties().ToList();
            args = props.Count == 0 ? "" : "(" + string.Join(", ", props.Select(p => p.Name + ": " + Literal(p.Value))) + ")";
        }

        static string Literal(JToken value) => value switch
        {
            JObject o => "{" + string.Join(", ", o.Properties().Select(p => p.Name + ": " + Literal(p.Value))) + "}",
            JArray a => "[" + string.Join(", ", a.Select(Literal)) + "]",
            _ => value.ToString(Formatting.None),
        };

        static int SkipSpace(string s, int i) { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; return i; }
        static int SkipName(string s, int i)
        {
            i = SkipSpace(s, i);
            while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_')) i++;
            return i;
        }
    }

    public static class HttpHandler
    {
        /// <summary>POSTs {"query": details} as JSON; a token goes in the header "Authorization: JWT token".</summary>
        public static async Task<UnityWebRequest> PostAsync(string url, string details, string authToken = null)
        {
            byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { query = details }));
            var request = new UnityWebRequest(url, "POST", new DownloadHandlerBuffer(), new UploadHandlerRaw(body));
            request.SetRequestHeader("Content-Type", "application/json");
            if (!string.IsNullOrEmpty(authToken)) request.SetRequestHeader("Authorization", "JWT " + authToken);
            new OnRequestBegin().FireEvent();
            try
            {
                await request.SendWebRequest();
            }
            catch (Exception e)
            {
                Debug.Log("GraphQL post failed: " + e.Message);
                new OnRequestEnded(e).FireEvent();
                return request;
            }
            new OnRequestEnded(request.downloadHandler.text).FireEvent();
            return request;
        }
    }

    /// <summary>Lets async code await a web request; it resumes on the player loop's thread when the request is done.</summary>
    public static class UnityWebRequestAwaiterExtensions
    {
        public static UnityWebRequestAwaiter GetAwaiter(this UnityWebRequestAsyncOperation operation) => new UnityWebRequestAwaiter(operation);
    }

    public class UnityWebRequestAwaiter : INotifyCompletion
    {
        readonly UnityWebRequestAsyncOperation operation;
        public UnityWebRequestAwaiter(UnityWebRequestAsyncOperation operation) { this.operation = operation; }
        public bool IsCompleted => operation.isDone;
        public void OnCompleted(Action continuation)
        {
            if (operation.isDone) continuation();
            else operation.completed += _ => continuation();
        }
        public void GetResult() { }
    }
}

namespace GraphQlClient.EventCallbacks
{
    /// <summary>An event kind that listeners register for; FireEvent hands an instance to them.</summary>
    public abstract class Event<T> where T : Event<T>
    {
        static event Action<T> listeners;
        public static void RegisterListener(Action<T> listener) => listeners += listener;
        public static void UnregisterListener(Action<T> listener) => listeners -= listener;
        public void FireEvent() => listeners?.Invoke((T)this);
    }

    public class OnRequestBegin : Event<OnRequestBegin> { }

    public class OnRequestEnded : Event<OnRequestEnded>
    {
        public readonly bool success;
        public readonly string data;
        public readonly Exception exception;
        public OnRequestEnded(string data) { success = true; this.data = data; }
        public OnRequestEnded(Exception exception) { this.exception = exception; }
    }
}
