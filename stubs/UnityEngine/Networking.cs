// Stand-in for UnityWebRequest (real HTTP with HttpClient, file:// from disk, base URLs mapped by GAME_URL_MAP) and WWW.EscapeURL.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW
    {
        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text { get; internal set; } = "";
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    /// <summary>
    /// One request. The URL is first rewritten by the setting GAME_URL_MAP ("from-prefix=to-prefix;..."): a request
    /// whose URL starts with a mapped prefix goes to the other prefix instead. A file:// URL is read from disk (a
    /// folder reads its index.json); anything else is sent with HttpClient on a background task.
    /// </summary>
    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        static readonly HttpClient Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        readonly object _lock = new object();
        readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        readonly Stopwatch _clock = new Stopwatch();
        Task _task;
        bool _finished, _disposed;
        float _sentAt;

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public string url { get; set; }
        public string method { get; set; }
        /// <summary>Seconds; 0 means no timeout.</summary>
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError => responseCode >= 400;
        public bool isDone { get { lock (_lock) return _finished; } }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET) { downloadHandler = new DownloadHandlerBuffer() };

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_disposed) throw new ObjectDisposedException(nameof(UnityWebRequest));
            if (_task != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its state cannot be changed");
            var target = MapUrl(url);
            _sentAt = Time.realtimeSinceStartup;
            _clock.Start();
            // A file is read at once, so the run stays deterministic; HTTP goes to a background task.
            _task = target.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? Task.FromResult(ReadFile(target)) : Task.Run(() => SendHttp(target));
            var op = new UnityWebRequestAsyncOperation(this);
            Engine.PendingOperations.Add(op);
            return op;
        }

        /// <summary>Rewrites the URL by the first prefix of GAME_URL_MAP it starts with.</summary>
        static string MapUrl(string url)
        {
            var map = Environment.GetEnvironmentVariable("GAME_URL_MAP");
            if (string.IsNullOrEmpty(map)) return url;
            foreach (var pair in map.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                int eq = pair.IndexOf('=');
                if (eq <= 0) continue;
                var from = pair.Substring(0, eq);
                if (url.StartsWith(from, StringComparison.Ordinal)) return pair.Substring(eq + 1) + url.Substring(from.Length);
            }
            return url;
        }

        bool ReadFile(string fileUrl)
        {
            var path = Uri.UnescapeDataString(fileUrl.Substring("file://".Length));
            if (Directory.Exists(path)) path = Path.Combine(path, "index.json");
            if (!File.Exists(path)) return Finish(0, null, "Cannot open file " + path, network: true);
            return Finish(200, File.ReadAllText(path), null, network: false);
        }

        async Task SendHttp(string target)
        {
            using var timeoutCancel = CancellationTokenSource.CreateLinkedTokenSource(_cancel.Token);
            if (timeout > 0) timeoutCancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            try
            {
                using var message = new HttpRequestMessage(new HttpMethod(method), target);
                using var response = await Client.SendAsync(message, timeoutCancel.Token);
                var body = await response.Content.ReadAsStringAsync(timeoutCancel.Token);
                int code = (int)response.StatusCode;
                Finish(code, body, code >= 400 ? $"HTTP/1.1 {code} {response.ReasonPhrase}" : null, network: false);
            }
            catch (OperationCanceledException)
            {
                Finish(0, null, _cancel.IsCancellationRequested ? "Request aborted" : "Request timeout", network: true);
            }
            catch (HttpRequestException e)
            {
                var text = e.HttpRequestError switch
                {
                    HttpRequestError.NameResolutionError => "Cannot resolve destination host",
                    HttpRequestError.ConnectionError => "Cannot connect to destination host",
                    HttpRequestError.SecureConnectionError => "Unable to complete SSL connection",
                    _ => e.Message
                };
                Finish(0, null, text, network: true);
            }
            catch (Exception e)
            {
                Finish(0, null, e.Message, network: true);
            }
        }

        /// <summary>Records the outcome once; a later outcome (say, the task ending after Abort) is ignored.</summary>
        bool Finish(long code, string text, string err, bool network)
        {
            lock (_lock)
            {
                if (_finished) return false;
                responseCode = code;
                if (downloadHandler != null && text != null) downloadHandler.text = text;
                error = err;
                isNetworkError = network;
                _finished = true;
                return true;
            }
        }

        /// <summary>
        /// Whether the outcome is in. Network time is wall-clock time: while a request is out, the engine's frames
        /// wait so that simulated time does not run ahead of it (as game timers and the network keep pace in Unity).
        /// </summary>
        internal bool Poll()
        {
            if (isDone) return true;
            double ahead = (Time.realtimeSinceStartup - _sentAt) - _clock.Elapsed.TotalSeconds;
            if (ahead > 0 && _task != null) _task.Wait(TimeSpan.FromSeconds(ahead));
            return isDone;
        }

        public void Abort()
        {
            if (_disposed) throw new ObjectDisposedException(nameof(UnityWebRequest));
            if (Finish(0, null, "Request aborted", network: true)) _cancel.Cancel();
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            Finish(0, null, "Request aborted", network: true);
            _cancel.Cancel();
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; }
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }

        // Completes on a later frame than the one that sent the request, once the request has its outcome.
        internal override void Tick()
        {
            if (Time.frameCount <= StartFrame || !webRequest.Poll()) return;
            Engine.PendingOperations.Remove(this);
            Finish();
        }
    }
}
