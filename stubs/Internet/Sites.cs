// Stand-in for the public web sites that the reachability probe fetches: a listener on loopback
// (127.0.0.1, a free port) that answers every request with 200 and a short page. The player and
// the tests start it and point the probe at it, so no run leaves this machine.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Internet.StandIn
{
    public static class Sites
    {
        private static readonly object Gate = new object();
        private static HttpListener _listener;

        /// <summary>The base URL ("http://127.0.0.1:PORT/"); null while stopped.</summary>
        public static string BaseAddress { get; private set; }

        /// <summary>Starts listening (once) and returns the base URL.</summary>
        public static string Start()
        {
            lock (Gate)
            {
                for (int attempt = 0; _listener == null; attempt++)
                {
                    var probe = new TcpListener(IPAddress.Loopback, 0);
                    probe.Start();
                    int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                    probe.Stop();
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
                    BaseAddress = "http://127.0.0.1:" + port + "/";
                    new Thread(() => Serve(listener)) { IsBackground = true, Name = "Web sites stand-in" }.Start();
                }
                return BaseAddress;
            }
        }

        private static void Serve(HttpListener listener)
        {
            var page = Encoding.UTF8.GetBytes("<html><body>ok</body></html>");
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
                try
                {
                    context.Response.StatusCode = 200;
                    context.Response.ContentType = "text/html";
                    context.Response.ContentLength64 = page.Length;
                    context.Response.OutputStream.Write(page, 0, page.Length);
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
