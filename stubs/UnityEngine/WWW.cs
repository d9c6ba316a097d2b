// Stand-in for UnityEngine.WWW, WWWForm and Ping. WWW is a UnityWebRequest GET (loopback only)
// that a coroutine can wait on; Ping never contacts the address it is given: it pings the host
// that StandIn.Network.PingHost names on this machine and is done a frame later at the soonest.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.Networking;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction
    {
        private readonly UnityWebRequest _request;

        public WWW(string url)
        {
            _request = UnityWebRequest.Get(url);
            _request.SendWebRequest();
        }

        public bool isDone { get { return _request.isDone; } }
        public string error { get { return _request.isDone ? _request.error : null; } }
        public override bool keepWaiting { get { return !_request.isDone; } }

        /// <summary>Art is not rebuilt: the texture keeps its blank placeholder look.</summary>
        public void LoadImageIntoTexture(Texture2D texture) { }
    }

    public class WWWForm
    {
        /// <summary>The fields in the order added: a string or, for binary data, the bytes.</summary>
        internal readonly List<KeyValuePair<string, object>> _fields = new List<KeyValuePair<string, object>>();
        internal readonly Dictionary<string, string> _fileNames = new Dictionary<string, string>();

        public void AddField(string fieldName, string value) { _fields.Add(new KeyValuePair<string, object>(fieldName, value)); }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName)
        {
            _fields.Add(new KeyValuePair<string, object>(fieldName, contents));
            _fileNames[fieldName] = fileName;
        }
    }

    public sealed class Ping
    {
        private readonly Task<long> _roundTrip;
        private readonly int _frame;
        private bool _waited;

        public Ping(string address)
        {
            _frame = Time.frameCount;
            var host = Network.PingHost;
            _roundTrip = !Network.IsLoopback(host) ? Task.FromResult(-1L) : Task.Run(() =>
            {
                try
                {
                    using (var p = new System.Net.NetworkInformation.Ping())
                    {
                        var reply = p.Send(host == "localhost" ? "127.0.0.1" : host, 2000);
                        return reply.Status == System.Net.NetworkInformation.IPStatus.Success ? reply.RoundtripTime : -1L;
                    }
                }
                catch (Exception) { return -1L; }
            });
        }

        /// <summary>True from the frame after the ping was sent once the host answered; a host
        /// that does not answer leaves it false, as an unreachable address does.</summary>
        public bool isDone
        {
            get
            {
                if (Time.frameCount <= _frame) return false;
                if (!_waited) { _waited = true; _roundTrip.Wait(TimeSpan.FromSeconds(Network.WaitSeconds)); }
                return _roundTrip.IsCompleted && _roundTrip.Result >= 0;
            }
        }

        public int time { get { return isDone ? (int)_roundTrip.Result : -1; } }
    }
}
