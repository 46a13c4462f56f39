// Stand-in for the Unity engine (not Unity's code): UnityWebRequest handing on to System.Net.Http,
// completing as an AsyncOperation a coroutine can wait for. The GAME_HOSTS environment variable
// ("host=http://127.0.0.1:port;...") sends a request for a named host to this machine, so the
// game's own URLs stay as written. A request for any other host than this machine goes nowhere:
// it ends as a connection error, as offline.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UploadHandler : IDisposable
    {
        internal byte[] payload;
        public string contentType { get; set; }
        public byte[] data => payload;
        /// <summary>
        /// Dispose does nothing in this stub, while Unity's upload handler releases its native
        /// buffer when disposed.
        /// </summary>
        public void Dispose() { }
    }
    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { payload = data; }
    }

    public class DownloadHandler : IDisposable
    {
        internal byte[] received = new byte[0];
        public byte[] data => received;
        public string text => Encoding.UTF8.GetString(received);
        public bool isDone { get; internal set; }
        public void Dispose() { }
    }
    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static readonly HttpClient client = new HttpClient();
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();

        public string url { get; set; }
        public string method { get; set; } = "GET";
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public int timeout { get; set; }
        public long responseCode { get; private set; }
        public Result result { get; private set; }
        public string error { get; private set; }
        public bool isDone { get; private set; }
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        { this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler; }

        static UnityWebRequest With(string url, string method, byte[] body, string contentType)
            => new UnityWebRequest(url, method, new DownloadHandlerBuffer(), body == null ? null : new UploadHandlerRaw(body) { contentType = contentType });
        public static UnityWebRequest Get(string uri) => With(uri, "GET", null, null);
        public static UnityWebRequest Post(string uri, string postData) => PostWwwForm(uri, postData);
        public static UnityWebRequest Post(string uri, string postData, string contentType) => With(uri, "POST", Encoding.UTF8.GetBytes(postData), contentType);
        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
            => With(uri, "POST", Encoding.UTF8.GetBytes(string.Join("&", formFields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value ?? "")))), "application/x-www-form-urlencoded");
        public static UnityWebRequest PostWwwForm(string uri, string form)
            => With(uri, "POST", string.IsNullOrEmpty(form) ? null : Encoding.UTF8.GetBytes(Uri.EscapeDataString(form)), "application/x-www-form-urlencoded");
        public static UnityWebRequest Put(string uri, string bodyData) => With(uri, "PUT", Encoding.UTF8.GetBytes(bodyData), "application/octet-stream");

        public void SetRequestHeader(string name, string value) => headers[name] = value;

        /// <summary>The URL with its host replaced by the address GAME_HOSTS maps it to; null for
        /// another host than this machine.</summary>
        internal static string Route(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)) return url;
            foreach (var pair in (Environment.GetEnvironmentVariable("GAME_HOSTS") ?? "").Split(';', ','))
            {
                var kv = pair.Split(new[] { '=' }, 2);
                if (kv.Length == 2 && kv[0].Trim().Equals(uri.Host, StringComparison.OrdinalIgnoreCase))
                    return kv[1].Trim().TrimEnd('/') + uri.PathAndQuery;
            }
            // A URL that does not parse as absolute is sent unchanged. So is a loopback URL, or
            // one whose scheme does not start with http. Only an http or https URL for another
            // host with no GAME_HOSTS entry gives null.
            return uri.IsLoopback || !uri.Scheme.StartsWith("http") ? url : null;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            var target = Route(url);
            if (target == null)
            {
                Engine.Post(() => Complete(op, 0, null, Result.ConnectionError, "Cannot resolve destination host"));
                return op;
            }
            var msg = new HttpRequestMessage(new HttpMethod(method), target);
            if (uploadHandler?.payload != null)
            {
                msg.Content = new ByteArrayContent(uploadHandler.payload);
                msg.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType ?? "application/octet-stream");
            }
            foreach (var h in headers)
            {
                if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                {
                    if (msg.Content != null) { msg.Content.Headers.Remove("Content-Type"); msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value); }
                }
                else msg.Headers.TryAddWithoutValidation(h.Key, h.Value);
            }
            var cts = new System.Threading.CancellationTokenSource();
            if (timeout > 0) cts.CancelAfter(timeout * 1000);
            client.SendAsync(msg, cts.Token).ContinueWith(async t =>
            {
                byte[] body = null; long code = 0; string err = null; var res = Result.Success;
                try
                {
                    var response = t.Result;
                    code = (long)response.StatusCode;
                    body = await response.Content.ReadAsByteArrayAsync();
                    if (!response.IsSuccessStatusCode) { res = Result.ProtocolError; err = "HTTP/1.1 " + code + " " + response.ReasonPhrase; }
                }
                catch (Exception e)
                {
                    res = Result.ConnectionError;
                    err = (e.InnerException?.InnerException ?? e.InnerException ?? e).Message;
                }
                Engine.Post(() => Complete(op, code, body, res, err));
            });
            return op;
        }

        void Complete(UnityWebRequestAsyncOperation op, long code, byte[] body, Result res, string err)
        {
            responseCode = code; result = res; error = err; isDone = true;
            if (downloadHandler != null && body != null) { downloadHandler.received = body; downloadHandler.isDone = true; }
            op.progress = 1;
            op.isDone = true;
        }

        /// <summary>
        /// Abort does nothing in this stub, so a request already sent still completes and sets its
        /// result. Unity's Abort stops the request and ends it as aborted.
        /// </summary>
        public void Abort() { }
        public void Dispose() { }
    }
}
