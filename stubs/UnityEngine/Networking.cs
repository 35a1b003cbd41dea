// Stand-in for the Unity engine (not the engine): UnityWebRequest, UnityWebRequestTexture and WWW.
// Plain paths and file:// URLs are read from disk; http(s) is fetched for real. The environment
// variable UNITY_HOST_MAP ("host=127.0.0.1:port;other=...") points a named host at a loopback
// address (the request keeps its path and query, and goes over http).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal byte[] bytes;
        public byte[] data { get { return bytes; } }
        public string text { get { return bytes == null ? null : System.Text.Encoding.UTF8.GetString(bytes); } }
        internal virtual void Received() { }
        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D _texture;
        public Texture2D texture { get { return _texture; } }

        internal override void Received()
        {
            var t = new Texture2D(2, 2);
            _texture = t.LoadImage(bytes) ? t : null;
        }

        public static Texture2D GetContent(UnityWebRequest www) { return ((DownloadHandlerTexture)www.downloadHandler).texture; }
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient client = new HttpClient();
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        Task task;

        public string url { get; set; }
        public string method { get; set; } = "GET";
        public DownloadHandler downloadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }
        public bool isDone { get { return task != null && task.IsCompleted; } }

        public UnityWebRequest(string url) { this.url = url; downloadHandler = new DownloadHandlerBuffer(); }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri); }

        public void SetRequestHeader(string name, string value) { headers[name] = value; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (task == null) task = Task.Run(Fetch);
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            op.done = () => isDone;
            return op;
        }

        /// <summary>
        /// Does nothing in this stub, so the fetch runs on to its end; in Unity, Abort halts the
        /// transfer and the request finishes with an error.
        /// </summary>
        public void Abort() { }

        async Task Fetch()
        {
            try
            {
                var uri = Map(url);
                if (uri.IsFile)
                {
                    if (!File.Exists(uri.LocalPath)) { Fail("Cannot connect to destination host", true); return; }
                    downloadHandler.bytes = File.ReadAllBytes(uri.LocalPath);
                    responseCode = 200;
                }
                else
                {
                    var request = new HttpRequestMessage(new HttpMethod(method), uri);
                    foreach (var h in headers) request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    using (var response = await client.SendAsync(request))
                    {
                        responseCode = (long)response.StatusCode;
                        downloadHandler.bytes = await response.Content.ReadAsByteArrayAsync();
                        if (responseCode >= 400) { Fail("HTTP/1.1 " + responseCode + " " + response.ReasonPhrase, false); return; }
                    }
                }
                downloadHandler.Received();
            }
            catch (Exception e) when (e is HttpRequestException || e is IOException || e is UriFormatException || e is TaskCanceledException)
            {
                Fail(e.Message, true);
            }
        }

        void Fail(string message, bool network)
        {
            error = message;
            isNetworkError = network;
            isHttpError = !network;
        }

        /// <summary>Turns a plain path into a file URI, and a mapped host into its loopback address.</summary>
        internal static Uri Map(string url)
        {
            if (!url.Contains("://")) return new Uri(Path.GetFullPath(url));
            var uri = new Uri(url);
            var map = Environment.GetEnvironmentVariable("UNITY_HOST_MAP");
            if (string.IsNullOrEmpty(map) || uri.IsFile) return uri;
            foreach (var entry in map.Split(';').Select(e => e.Split('=')).Where(e => e.Length == 2))
            {
                if (!string.Equals(entry[0].Trim(), uri.Host, StringComparison.OrdinalIgnoreCase)) continue;
                return new Uri("http://" + entry[1].Trim() + uri.PathAndQuery);
            }
            return uri;
        }

        public void Dispose() { }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri)
        {
            return new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerTexture() };
        }
    }
}

namespace UnityEngine
{
    /// <summary>Starts its download on construction; isDone turns true without frames running.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly UnityWebRequest request;

        public WWW(string url)
        {
            request = UnityWebRequest.Get(url);
            request.SendWebRequest();
        }

        public string url { get { return request.url; } }
        public bool isDone { get { return request.isDone; } }
        public string error { get { return request.error; } }
        public string text { get { return isDone ? request.downloadHandler.text ?? string.Empty : string.Empty; } }
        public byte[] bytes { get { return isDone ? request.downloadHandler.data ?? new byte[0] : new byte[0]; } }
        public override bool keepWaiting { get { return !isDone; } }

        public Texture2D texture
        {
            get
            {
                // A failed decode leaves a blank 2x2 texture here; Unity gives its question-mark
                // image instead.
                var t = new Texture2D(2, 2);
                t.LoadImage(bytes);
                return t;
            }
        }

        public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }
        public static string UnEscapeURL(string s) { return Uri.UnescapeDataString(s.Replace('+', ' ')); }

        public void Dispose() { request.Dispose(); }
    }
}
