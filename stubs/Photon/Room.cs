// Stand-in for Photon PUN classic's players, rooms and their options, and the connection
// settings (server settings, authentication values): state that the local room service keeps.
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;

public class PhotonPlayer
{
    internal int _id;
    internal readonly bool _isLocal;

    public PhotonPlayer(bool isLocal, int actorID, string name)
    {
        _isLocal = isLocal;
        _id = actorID;
        NickName = name ?? string.Empty;
        CustomProperties = new Hashtable();
    }

    public string NickName { get; internal set; }
    public Hashtable CustomProperties { get; set; }
    public bool IsInactive { get; internal set; }

    /// <summary>Sets the properties (a null value removes its key); a player in the current
    /// room announces the change to the scripts (OnPhotonPlayerPropertiesChanged).</summary>
    public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
    {
        if (CustomProperties == null) CustomProperties = new Hashtable();
        if (!Hashtable.Apply(CustomProperties, propertiesToSet, expectedValues)) return;
        var room = PhotonNetwork.room;
        if (room != null && room._players.Contains(this))
            PhotonNetwork.Callback("OnPhotonPlayerPropertiesChanged", new object[] { this, propertiesToSet.Copy() });
    }

    /// <summary>The player after this one in the room (by actor number, wrapping round).</summary>
    public PhotonPlayer GetNext()
    {
        var room = PhotonNetwork.room;
        if (room == null || !room._players.Contains(this)) return null;
        var sorted = room._players.OrderBy(p => p._id).ToList();
        return sorted.FirstOrDefault(p => p._id > _id) ?? sorted[0];
    }

    public override string ToString() { return "#" + _id + " '" + NickName + "'"; }
}

/// <summary>A room as the lobby lists it: only the properties named for the lobby.</summary>
public class RoomInfo
{
    internal string _name;
    internal Hashtable _props = new Hashtable();
    internal byte _maxPlayers;
    internal int _playerCount;
    internal bool _isOpen = true;
    internal bool _isVisible = true;

    public string Name { get { return _name; } }
    public Hashtable CustomProperties { get { return _props; } }
    public byte MaxPlayers { get { return _maxPlayers; } }
    public virtual int PlayerCount { get { return _playerCount; } }
}

/// <summary>A room held by the local room service, with its players and master client.</summary>
public class Room : RoomInfo
{
    internal readonly List<PhotonPlayer> _players = new List<PhotonPlayer>();
    internal string[] _lobbyKeys;
    internal int _masterId;
    internal int _nextActor = 1;

    internal Room(string name, RoomOptions options)
    {
        options = options ?? new RoomOptions();
        _name = name;
        _maxPlayers = options.MaxPlayers;
        _isOpen = options.IsOpen;
        _isVisible = options.IsVisible;
        _props = options.CustomRoomProperties == null ? new Hashtable() : options.CustomRoomProperties.Copy();
        _lobbyKeys = options.CustomRoomPropertiesForLobby;
    }

    public override int PlayerCount { get { return _players.Count; } }

    /// <summary>Sets the room's properties (a null value removes its key); in the current room
    /// the change reaches the scripts (OnPhotonCustomRoomPropertiesChanged).</summary>
    public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
    {
        if (!Hashtable.Apply(_props, propertiesToSet, expectedValues)) return;
        if (PhotonNetwork.room == this)
            PhotonNetwork.Callback("OnPhotonCustomRoomPropertiesChanged", propertiesToSet.Copy());
    }

    internal PhotonPlayer Add(PhotonPlayer player)
    {
        player._id = _nextActor++;
        _players.Add(player);
        if (_players.Count == 1) _masterId = player._id;
        return player;
    }

    internal PhotonPlayer Master { get { return _players.FirstOrDefault(p => p._id == _masterId); } }

    /// <summary>Removes the player; a leaving master hands over to the lowest actor number.
    /// True when the master changed.</summary>
    internal bool Remove(PhotonPlayer player)
    {
        if (!_players.Remove(player) || player._id != _masterId || _players.Count == 0) return false;
        _masterId = _players.Min(p => p._id);
        return true;
    }

    internal RoomInfo LobbyInfo()
    {
        var info = new RoomInfo { _name = _name, _maxPlayers = _maxPlayers, _playerCount = _players.Count, _isOpen = _isOpen, _isVisible = _isVisible };
        foreach (var p in _props)
            if (_lobbyKeys != null && _lobbyKeys.Contains(p.Key as string)) info._props[p.Key] = p.Value;
        return info;
    }
}

public class RoomOptions
{
    public byte MaxPlayers { get; set; }
    public bool IsOpen { get; set; } = true;
    public bool IsVisible { get; set; } = true;
    public bool CleanupCacheOnLeave { get; set; } = true;
    public Hashtable CustomRoomProperties { get; set; }
    public string[] CustomRoomPropertiesForLobby { get; set; }
}

public class TypedLobby
{
}

/// <summary>Custom authentication values; the stand-in accepts any as given.</summary>
public class AuthenticationValues
{
    internal readonly Dictionary<string, string> _parameters = new Dictionary<string, string>();

    public CustomAuthenticationType AuthType { get; set; }

    public void AddAuthParameter(string key, string value) { _parameters[key] = value; }
}

public class ServerSettings
{
    public string AppID;
}
