// Stand-in for Unity (UnityEngine.Networking): UnityWebRequest doing real HTTP with HttpClient, written
// from the game's calls. Setting: the environment variable FOF_UPDATE_SERVER (e.g. http://127.0.0.1:8123),
// when set, replaces "https://game.example" at the start of any requested URL.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>Only for the game's AcceptAllNotNullCertificates to build; the game sets no certificate handler.</summary>
    public class CertificateHandler
    {
        protected virtual bool ValidateCertificate(byte[] certificateData) => false;
    }

    public class DownloadHandler
    {
        readonly byte[] content;
        internal DownloadHandler(byte[] content) { this.content = content ?? new byte[0]; }

        public byte[] data => content;
        public string text => Encoding.UTF8.GetString(content);
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequest webRequest;

        internal override bool Poll()
        {
            if (!done && webRequest.Finish()) Complete();
            return done;
        }
    }

    public class UnityWebRequest : IDisposable
    {
        public const string UpdateServerVariable = "FOF_UPDATE_SERVER";
        const string GameHost = "https://game.example";

        sealed class Result
        {
            public long code;
            public byte[] body;
            public Dictionary<string, string> headers;
        }

        static readonly HttpClient sharedClient = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        Task<Result> task;
        Dictionary<string, string> responseHeaders;

        readonly string url;
        /// <summary>Seconds; 0 means no timeout.</summary>
        public int timeout { get; set; }
        /// <summary>Set once a response was received; null if none.</summary>
        public DownloadHandler downloadHandler { get; private set; }
        public long responseCode { get; private set; }
        bool finished;
        public bool isNetworkError { get; private set; }
        public bool isHttpError => responseCode >= 400;

        UnityWebRequest(string url) { this.url = url; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri);

        /// <summary>The requested address after the FOF_UPDATE_SERVER setting is applied.</summary>
        static string ResolveUrl(string url)
        {
            var server = Environment.GetEnvironmentVariable(UpdateServerVariable);
            if (string.IsNullOrEmpty(server) || url == null) return url;
            if (!url.StartsWith(GameHost, StringComparison.OrdinalIgnoreCase)) return url;
            if (url.Length > GameHost.Length && "/?#:".IndexOf(url[GameHost.Length]) < 0) return url;
            return server.TrimEnd('/') + url.Substring(GameHost.Length);
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (task != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its field cannot be altered");
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            string target = ResolveUrl(url);
            int seconds = timeout;
            task = Task.Run(() => Exchange(target, seconds));
            Engine.TrackOperation(op);
            return op;
        }

        /// <summary>A failed or timed-out exchange faults the task: Finish makes it a network error.</summary>
        static async Task<Result> Exchange(string target, int seconds)
        {
            using var cts = seconds > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(seconds)) : new CancellationTokenSource();
            using var request = new HttpRequestMessage(HttpMethod.Get, target);
            using var response = await sharedClient.SendAsync(request, HttpCompletionOption.ResponseContentRead, cts.Token).ConfigureAwait(false);
            var body = await response.Content.ReadAsByteArrayAsync(cts.Token).ConfigureAwait(false);
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var h in response.Headers) headers[h.Key] = string.Join(", ", h.Value);
            foreach (var h in response.Content.Headers) headers[h.Key] = string.Join(", ", h.Value);
            return new Result { code = (long)response.StatusCode, body = body, headers = headers };
        }

        /// <summary>Copies the finished exchange into the request (main thread); true once done.</summary>
        internal bool Finish()
        {
            if (finished) return true;
            if (task == null || !task.IsCompleted) return false;
            if (task.IsCompletedSuccessfully)
            {
                var r = task.Result;
                responseCode = r.code;
                downloadHandler = new DownloadHandler(r.body);
                responseHeaders = r.headers;
            }
            else isNetworkError = true;
            finished = true;
            return true;
        }

        /// <summary>Case-insensitive; content headers too; null when absent.</summary>
        public string GetResponseHeader(string name)
        {
            if (responseHeaders == null || name == null) return null;
            return responseHeaders.TryGetValue(name, out var v) ? v : null;
        }

        public void Dispose() { }
    }
}
