/*
 * Reads the Photon round-trip time at most once per updateInterval seconds of real time, returning
 * true only when it read a new value.
 */
using UnityEngine;

namespace PribeZa.Debuger
{
    public class PingCounter
    {
        public int ping = 0;
        private float preTime = -10;
        public bool Update(float updateInterval)
        {
            if (Time.realtimeSinceStartup - preTime < updateInterval)
            {
                return false;
            }
            preTime = Time.realtimeSinceStartup;
            ping = PhotonNetwork.GetPing();
            return true;
        }

        override public string ToString()
        {
            return "PING:" + ping;
        }
    }
}
