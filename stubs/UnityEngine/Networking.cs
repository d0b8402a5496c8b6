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
    public class CertificateHandler
    {
        protected virtual bool ValidateCertificate(byte[] certificateData) => false;
        internal bool Validate(byte[] certificateData) => ValidateCertificate(certificateData);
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
        public UnityWebRequest webRequest { get; internal set; }

        internal override bool Poll()
        {
            if (!done && webRequest.Finish()) Complete();
            return done;
        }
    }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string UpdateServerVariable = "FOF_UPDATE_SERVER";
        const string GameHost = "https://game.example";

        sealed class Result
        {
            public bool received;
            public long code;
            public byte[] body;
            public Dictionary<string, string> headers;
            public string error;
        }

        static readonly HttpClient sharedClient = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        Task<Result> task;
        Dictionary<string, string> responseHeaders;

        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        /// <summary>Seconds; 0 means no timeout.</summary>
        public int timeout { get; set; }
        public CertificateHandler certificateHandler { get; set; }
        /// <summary>Set once a response was received; null if none.</summary>
        public DownloadHandler downloadHandler { get; set; }
        public long responseCode { get; private set; }
        bool finished;
        public bool isNetworkError { get; private set; }
        public bool isHttpError => responseCode >= 400;
        public string error { get; private set; }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET);

        /// <summary>The requested address after the FOF_UPDATE_SERVER setting is applied.</summary>
        public static string ResolveUrl(string url)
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
            string verb = method ?? kHttpVerbGET;
            int seconds = timeout;
            var handler = certificateHandler;
            task = Task.Run(() => Exchange(target, verb, seconds, handler));
            Engine.TrackOperation(op);
            return op;
        }

        static async Task<Result> Exchange(string target, string verb, int seconds, CertificateHandler certificates)
        {
            var result = new Result();
            HttpClient client = sharedClient;
            HttpClientHandler ownHandler = null;
            try
            {
                if (certificates != null)
                {
                    ownHandler = new HttpClientHandler
                    {
                        ServerCertificateCustomValidationCallback = (msg, cert, chain, errors) => certificates.Validate(cert?.RawData)
                    };
                    client = new HttpClient(ownHandler) { Timeout = Timeout.InfiniteTimeSpan };
                }
                using var cts = seconds > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(seconds)) : new CancellationTokenSource();
                using var request = new HttpRequestMessage(new HttpMethod(verb), target);
                using var response = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead, cts.Token).ConfigureAwait(false);
                var body = await response.Content.ReadAsByteArrayAsync(cts.Token).ConfigureAwait(false);
                var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var h in response.Headers) headers[h.Key] = string.Join(", ", h.Value);
                foreach (var h in response.Content.Headers) headers[h.Key] = string.Join(", ", h.Value);
                result.code = (long)response.StatusCode;
                result.body = body;
                result.headers = headers;
                result.received = true;
            }
            catch (OperationCanceledException) { result.error = "Request timeout"; }
            catch (Exception e) { result.error = "Cannot connect to destination host (" + e.Message + ")"; }
            finally
            {
                if (ownHandler != null) client.Dispose();
            }
            return result;
        }

        /// <summary>Copies the finished exchange into the request (main thread); true once done.</summary>
        internal bool Finish()
        {
            if (finished) return true;
            if (task == null || !task.IsCompleted) return false;
            var r = task.IsCompletedSuccessfully ? task.Result : new Result { error = "Cannot connect to destination host" };
            if (r.received)
            {
                responseCode = r.code;
                downloadHandler = new DownloadHandler(r.body);
                responseHeaders = r.headers;
                if (r.code >= 400) error = "HTTP/1.1 " + r.code;
            }
            else
            {
                isNetworkError = true;
                error = r.error;
            }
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
