// Stand-in for the public web sites that the reachability probe fetches: a listener on loopback
// (127.0.0.1, a free port) that answers every request with 200 and a short page. The player and
// the tests start it and point the probe at it, so no run leaves this machine.
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Internet.StandIn
{
    public static class Sites
    {
        private static readonly object Gate = new object();
        private static string _baseAddress;

        /// <summary>Starts listening (once) and returns the base URL ("http://127.0.0.1:PORT/").</summary>
        public static string Start()
        {
            lock (Gate)
            {
                if (_baseAddress == null)
                {
                    var listener = new TcpListener(IPAddress.Loopback, 0);
                    listener.Start();
                    _baseAddress = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
                    var answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/html\r\nContent-Length: 2\r\nConnection: close\r\n\r\nok");
                    new Thread(() => Serve(listener, answer)) { IsBackground = true, Name = "Web sites stand-in" }.Start();
                }
                return _baseAddress;
            }
        }

        /// <summary>Answers every request on the listener with the same response (the Facebook
        /// Graph stand-in serves its picture through it too).</summary>
        internal static void Serve(TcpListener listener, byte[] answer)
        {
            while (true)
            {
                try
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        stream.ReadTimeout = 2000;
                        var reader = new StreamReader(stream, Encoding.ASCII);
                        while (!string.IsNullOrEmpty(reader.ReadLine())) { } // the request's head
                        stream.Write(answer, 0, answer.Length);
                    }
                }
                catch (IOException)
                {
                    // The client went away; the next request is served all the same.
                }
            }
        }
    }
}
