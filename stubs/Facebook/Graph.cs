// Stand-in for the Facebook Graph API's profile pictures: a listener on loopback (127.0.0.1, the
// same port on each run while it is free, as the avatar addresses that the back-end keeps name it)
// that answers every request with a blank placeholder picture (a white PNG of 128 x 128). The
// player and the tests start it and set FacebookController.graphHost to its address, so no run
// leaves this machine.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;

namespace Facebook.StandIn
{
    public static class Graph
    {
        private static readonly object Gate = new object();
        private static string _baseAddress;
        private const int Port = 47710;

        /// <summary>Starts listening (once) and returns the base URL ("http://127.0.0.1:PORT").</summary>
        public static string Start()
        {
            lock (Gate)
            {
                if (_baseAddress == null)
                {
                    var picture = new Texture2D(128, 128).EncodeToPNG();
                    var head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: image/png\r\nContent-Length: " + picture.Length + "\r\nConnection: close\r\n\r\n");
                    var answer = new byte[head.Length + picture.Length];
                    head.CopyTo(answer, 0);
                    picture.CopyTo(answer, head.Length);
                    var listener = new TcpListener(IPAddress.Loopback, Port);
                    try { listener.Start(); }
                    catch (SocketException)
                    {
                        listener = new TcpListener(IPAddress.Loopback, 0);
                        listener.Start();
                    }
                    _baseAddress = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
                    new Thread(() => Internet.StandIn.Sites.Serve(listener, answer)) { IsBackground = true, Name = "Facebook Graph stand-in" }.Start();
                }
                return _baseAddress;
            }
        }
    }
}
