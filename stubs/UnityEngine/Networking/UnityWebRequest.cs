// Stand-in for UnityEngine.Networking (UnityWebRequest and its upload and download handlers):
// real HTTP through System.Net.Http, whose answer the frame loop hands over on a later frame.
// Only this machine is reached: a request to any host other than loopback fails with an error.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine.StandIn;

namespace UnityEngine.Networking
{
    public class UnityWebRequest
    {
        private readonly string _url, _method;
        private readonly Dictionary<string, string> _headers = new Dictionary<string, string>();
        private UnityWebRequestAsyncOperation _operation;

        public UnityWebRequest(string url, string method) { _url = url; _method = method; }

        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isDone { get; private set; }
        public bool isNetworkError { get; private set; }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() }; }

        public void SetRequestHeader(string name, string value)
        {
            if (_operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent and its request headers cannot be altered");
            _headers[name] = value;
        }

        /// <summary>
        /// There is no Dispose here, while Unity's UnityWebRequest is IDisposable and is meant to
        /// be disposed after use.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its field cannot be altered");
            _operation = new UnityWebRequestAsyncOperation();
            Network.Send(_url, _method, uploadHandler == null ? null : uploadHandler._data, _headers, r =>
            {
                responseCode = r.Code;
                error = r.Error;
                isNetworkError = r.Code == 0;
                if (downloadHandler != null) downloadHandler._data = r.Body;
                isDone = true;
                _operation.Complete();
            });
            return _operation;
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class DownloadHandler
    {
        internal byte[] _data;

        public string text { get { return _data == null ? string.Empty : System.Text.Encoding.UTF8.GetString(_data); } }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public class UploadHandler
    {
        internal byte[] _data;
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { _data = data; }
    }
}

namespace UnityEngine.StandIn
{
    /// <summary>The network as the stand-in sees it: HTTP reaches loopback only; Ping answers
    /// from <see cref="PingHost"/>, never from the address the code names.</summary>
    public static class Network
    {
        /// <summary>The host on this machine that answers every Ping.</summary>
        public static string PingHost = "127.0.0.1";

        /// <summary>Real seconds the frame loop waits, on the frame after a request, for its
        /// answer before it lets the frames go on and keeps looking each frame.</summary>
        public static float WaitSeconds = 10f;

        /// <summary>
        /// Redirects are not followed here, so a 3xx answer comes back as it is; Unity follows
        /// redirects up to the request's redirectLimit, which is 32 by default.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient(new HttpClientHandler { UseProxy = false, AllowAutoRedirect = false })
        {
            // Every request here gives up after 60 seconds with "Request timeout"; Unity's timeout
            // defaults to 0, which means no limit.
            Timeout = TimeSpan.FromSeconds(60)
        };

        internal sealed class Answer
        {
            public long Code;
            public byte[] Body;
            public string Error;
        }

        public static bool IsLoopback(string host)
        {
            if (string.IsNullOrEmpty(host)) return false;
            if (string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase)) return true;
            IPAddress ip;
            return IPAddress.TryParse(host.Trim('[', ']'), out ip) && IPAddress.IsLoopback(ip);
        }

        internal static void Send(string url, string method, byte[] body, Dictionary<string, string> headers, Action<Answer> done)
        {
            Uri uri;
            Task<Answer> task;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
                task = Task.FromResult(new Answer { Error = "Malformed URL" });
            else if (!IsLoopback(uri.Host))
                task = Task.FromResult(new Answer { Error = "Cannot connect to destination host" });
            else
                task = SendAsync(uri, method, body, new Dictionary<string, string>(headers));
            Await(task, done, true);
        }

        private static async Task<Answer> SendAsync(Uri uri, string method, byte[] body, Dictionary<string, string> headers)
        {
            try
            {
                using (var request = new HttpRequestMessage(new HttpMethod(method ?? "GET"), uri))
                {
                    if (body != null) request.Content = new ByteArrayContent(body);
                    foreach (var h in headers)
                    {
                        if (request.Content != null && string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                            request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        else
                            request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                    using (var response = await Client.SendAsync(request).ConfigureAwait(false))
                    {
                        int code = (int)response.StatusCode;
                        return new Answer
                        {
                            Code = code,
                            Body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false),
                            Error = code >= 400 ? "HTTP/1.1 " + code + " " + response.ReasonPhrase : null
                        };
                    }
                }
            }
            catch (TaskCanceledException) { return new Answer { Error = "Request timeout" }; }
            catch (Exception) { return new Answer { Error = "Cannot connect to destination host" }; }
        }

        private static void Await(Task<Answer> task, Action<Answer> done, bool first)
        {
            Engine.Post(() =>
            {
                // The first frame after sending blocks for up to WaitSeconds, while Unity never
                // stalls a frame to wait for a request.
                if (first && !task.IsCompleted) ((IAsyncResult)task).AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(WaitSeconds));
                if (task.IsCompleted) done(task.Result);
                else Await(task, done, false);
            });
        }
    }
}
