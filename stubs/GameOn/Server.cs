// Stand-in for the GameOn tournament service's HTTP endpoint: listens on loopback (127.0.0.1, a
// free port) and hands each request to the service; the player and the tests start it and point
// the client at BaseAddress. The player keeps the service's state in a file of the server's own
// (Keep), loaded at start and written after each request. Engine.Reset puts the service back to
// its seed.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine.StandIn;

namespace GameOn.StandIn
{
    public static class Server
    {
        private static readonly object Gate = new object();
        private static HttpListener _listener;
        private static Service _service = new Service();
        private static string _stateFile;
        private static readonly Newtonsoft.Json.JsonSerializerSettings StateSettings = new Newtonsoft.Json.JsonSerializerSettings
        {
            PreserveReferencesHandling = Newtonsoft.Json.PreserveReferencesHandling.Objects,
            ObjectCreationHandling = Newtonsoft.Json.ObjectCreationHandling.Replace,
            Formatting = Newtonsoft.Json.Formatting.Indented
        };

        static Server()
        {
            Engine.ResetHook += Reset;
        }

        /// <summary>The base URL the client calls ("http://127.0.0.1:PORT/v1"); null while stopped.</summary>
        public static string BaseAddress { get; private set; }

        /// <summary>Starts listening (once) and returns the base URL.</summary>
        public static string Start()
        {
            lock (Gate)
            {
                for (int attempt = 0; _listener == null; attempt++)
                {
                    int port = FreePort();
                    var listener = new HttpListener();
                    listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                    try
                    {
                        listener.Start();
                    }
                    catch (HttpListenerException) when (attempt < 5)
                    {
                        continue;
                    }
                    _listener = listener;
                    BaseAddress = "http://127.0.0.1:" + port + "/v1";
                    new Thread(() => Serve(listener)) { IsBackground = true, Name = "GameOn stand-in" }.Start();
                }
                return BaseAddress;
            }
        }

        public static void Stop()
        {
            lock (Gate)
            {
                if (_listener == null) return;
                _listener.Close();
                _listener = null;
                BaseAddress = null;
            }
        }

        /// <summary>Forgets players, sessions, entries, scores and awards, and seeds the schedule
        /// again.</summary>
        public static void Reset()
        {
            lock (Gate)
            {
                _service = new Service();
                _stateFile = null;
            }
        }

        /// <summary>Keeps the service's state (players, tournaments with their scores, awarded
        /// prizes and their claims) in the file: loads it when there is one, and writes it after
        /// each request from now on.</summary>
        public static void Keep(string file)
        {
            lock (Gate)
            {
                _stateFile = file;
                if (File.Exists(file)) _service = Newtonsoft.Json.JsonConvert.DeserializeObject<Service>(File.ReadAllText(file), StateSettings);
            }
        }

        /// <summary>Called under the gate after a request.</summary>
        private static void Save()
        {
            if (_stateFile != null) File.WriteAllText(_stateFile, Newtonsoft.Json.JsonConvert.SerializeObject(_service, StateSettings));
        }

        /// <summary>Moves a tournament's start and end (how a test makes one start or finish).</summary>
        public static void SetSchedule(string tournamentId, DateTime start, DateTime end)
        {
            lock (Gate) _service.SetSchedule(tournamentId, start, end);
        }

        /// <summary>Sets the attempts a player who enters the tournament gets.</summary>
        public static void SetAttempts(string tournamentId, int attempts)
        {
            lock (Gate) _service.SetAttempts(tournamentId, attempts);
        }

        /// <summary>Another player enters the tournament and submits a score; with a token, the
        /// player who signs in with it (one this service gave out on an earlier run).</summary>
        public static void AddScore(string tournamentId, string playerName, long score, string token = null)
        {
            lock (Gate) _service.AddScore(tournamentId, playerName, score, token);
        }

        /// <summary>Claims awarded prizes for the player of the session, as the game's server does
        /// over HTTP; the reply's JSON body, or null when the service refuses.</summary>
        public static string Claim(string apiKey, string sessionId, string[] awardedPrizeIds)
        {
            string body = Newtonsoft.Json.JsonConvert.SerializeObject(new { awardedPrizeIds = awardedPrizeIds });
            Service.Reply reply;
            lock (Gate)
            {
                reply = _service.Handle("POST", "/prizes/claim", new System.Collections.Specialized.NameValueCollection(), apiKey, sessionId, body);
                Save();
            }
            return reply.Status == 200 ? reply.Body : null;
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private static void Serve(HttpListener listener)
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                var request = context.Request;
                Service.Reply reply;
                try
                {
                    string body;
                    using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                    string path = request.Url.AbsolutePath;
                    if (path.StartsWith("/v1/", StringComparison.Ordinal)) path = path.Substring(3);
                    lock (Gate)
                    {
                        reply = _service.Handle(request.HttpMethod, path, request.QueryString, request.Headers["X-Api-Key"], request.Headers["Session-Id"], body);
                        Save();
                    }
                }
                catch (Newtonsoft.Json.JsonException e)
                {
                    reply = Service.Fail(400, "Bad request body: " + e.Message);
                }
                catch (Exception e)
                {
                    reply = Service.Fail(500, e.Message);
                }
                try
                {
                    var bytes = Encoding.UTF8.GetBytes(reply.Body);
                    context.Response.StatusCode = reply.Status;
                    context.Response.ContentType = "application/json";
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
                catch (Exception)
                {
                    // The client went away; the next request is served all the same.
                }
            }
        }
    }
}
