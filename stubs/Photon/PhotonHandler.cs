// Stand-in for Photon PUN classic's PhotonHandler (the kept "PhotonMono" object that pings the
// regions and remembers the best one in the preferences), Region and NetworkingPeer. The regions
// are not contacted: each answers a ping with its fixed value.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using UnityEngine;
using UnityEngine.StandIn;

public class PhotonHandler : MonoBehaviour
{
    private const string BestRegionKey = "PUNCloudBestRegion";
    private static readonly Dictionary<CloudRegionCode, int> Pings = new Dictionary<CloudRegionCode, int>
    {
        { CloudRegionCode.eu, 45 }, { CloudRegionCode.us, 110 }, { CloudRegionCode.usw, 140 }, { CloudRegionCode.cae, 120 },
        { CloudRegionCode.sa, 190 }, { CloudRegionCode.asia, 220 }, { CloudRegionCode.jp, 240 }, { CloudRegionCode.kr, 250 },
        { CloudRegionCode.@in, 180 }, { CloudRegionCode.au, 290 }, { CloudRegionCode.ru, 70 }, { CloudRegionCode.rue, 95 }
    };
    private static PhotonHandler _sp;

    static PhotonHandler()
    {
        Engine.ResetHook += () => _sp = null;
    }

    public static PhotonHandler SP
    {
        get
        {
            if (_sp == null)
            {
                var go = new GameObject("PhotonMono");
                DontDestroyOnLoad(go);
                _sp = go.AddComponent<PhotonHandler>();
            }
            return _sp;
        }
    }

    /// <summary>The region kept in the player preferences (none until one is chosen).</summary>
    public static CloudRegionCode BestRegionCodeInPreferences
    {
        get
        {
            CloudRegionCode code;
            return Enum.TryParse(PlayerPrefs.GetString(BestRegionKey, string.Empty), out code) ? code : CloudRegionCode.none;
        }
        set
        {
            if (value == CloudRegionCode.none) PlayerPrefs.DeleteKey(BestRegionKey);
            else PlayerPrefs.SetString(BestRegionKey, value.ToString());
        }
    }

    /// <summary>Pings every region (answers come a frame later), fills the available regions and
    /// keeps the fastest as the best region.</summary>
    public IEnumerator PingAvailableRegionsCoroutine(bool connectToBest)
    {
        yield return null;
        PhotonNetwork.networkingPeer.AvailableRegions = PingRegions();
        BestRegionCodeInPreferences = BestPinged();
    }

    internal static List<Region> PingRegions() { return Pings.Select(p => new Region { Code = p.Key, Ping = p.Value }).ToList(); }
    internal static CloudRegionCode BestPinged() { return Pings.OrderBy(p => p.Value).First().Key; }
    internal static int PingOf(CloudRegionCode code) { int ping; return Pings.TryGetValue(code, out ping) ? ping : 0; }

    /// <summary>A region code as the scripts keep it: made from a CloudRegionCode, written by name.</summary>
    public struct RegionCode
    {
        private readonly CloudRegionCode _code;

        private RegionCode(CloudRegionCode code) { _code = code; }

        public static implicit operator RegionCode(CloudRegionCode code) { return new RegionCode(code); }

        public override string ToString() { return _code.ToString(); }
    }
}

public class Region
{
    public CloudRegionCode Code;
    public int Ping;
}

public class NetworkingPeer
{
    /// <summary>The regions with their pings; null until connected or pinged.</summary>
    public List<Region> AvailableRegions { get; internal set; }

    /// <summary>Sends a player's statistics to the other clients of the room; the local room
    /// has none to receive them.</summary>
    public void SendStatsEvent(Hashtable stats, bool reliable)
    {
    }
}
