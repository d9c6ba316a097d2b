// Stand-in for Photon PUN classic's PhotonNetwork. The game server is not rebuilt: this is a
// local room service. Connecting (any AppID, custom auth as given) reaches the master server and
// joins the lobby; rooms live here in memory (a test may add some through PhotonStandIn); the
// creator of a room is its master client; offline mode makes its room at once; a player who
// joins a room follows its master's level (automaticallySyncScene). RPCs and
// Instantiate act locally. The callbacks reach the scripts by name, as PUN sends them, on a later
// frame through the engine's frame loop.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

public static class PhotonNetwork
{
    internal static readonly List<Room> Rooms = new List<Room>();
    private static readonly List<GameObject> Instantiated = new List<GameObject>();
    private static PhotonPlayer _player;
    private static Room _room;
    private static ClientState _state;
    private static bool _offline;
    private static bool _insideLobby;
    private static int _sceneViews;
    private static int _playerViews;
    private static CloudRegionCode _region;

    static PhotonNetwork()
    {
        Engine.ResetHook += Clear;
        Clear();
    }

    private static void Clear()
    {
        Rooms.Clear();
        Instantiated.Clear();
        _player = new PhotonPlayer(true, -1, string.Empty);
        _room = null;
        _state = ClientState.PeerCreated;
        _offline = _insideLobby = false;
        _sceneViews = _playerViews = 0;
        _region = CloudRegionCode.none;
        Server = ServerConnection.MasterServer;
        PhotonServerSettings = new ServerSettings();
        networkingPeer = new NetworkingPeer();
        AuthValues = null;
        automaticallySyncScene = false;
        isMessageQueueRunning = true;
        InstantiateInRoomOnly = true;
        SendMonoMessageTargetType = typeof(MonoBehaviour);
    }

    // ---------------------------------------------------------------- settings and state

    public static ServerSettings PhotonServerSettings { get; private set; }
    public static NetworkingPeer networkingPeer { get; private set; }
    public static AuthenticationValues AuthValues { get; set; }
    public static bool automaticallySyncScene { get; set; }
    public static bool isMessageQueueRunning { get; set; }
    public static bool InstantiateInRoomOnly { get; set; }

    /// <summary>Callbacks go to the scripts on the objects that hold a component of this type.</summary>
    public static Type SendMonoMessageTargetType { get; set; }

    public static ServerConnection Server { get; private set; }
    public static PhotonPlayer player { get { return _player; } }
    public static string playerName { get { return _player.NickName; } set { _player.NickName = value ?? string.Empty; } }
    public static Room room { get { return _room; } }
    public static bool inRoom { get { return _room != null; } }
    public static bool insideLobby { get { return _insideLobby; } }
    public static ClientState connectionStateDetailed { get { return _state; } }
    public static bool connecting { get { return _state == ClientState.ConnectingToMasterserver; } }

    public static bool connected
    {
        get
        {
            return _offline || _state == ClientState.ConnectedToMaster || _state == ClientState.ConnectedToLobby
                || _state == ClientState.Joining || _state == ClientState.Joined || _state == ClientState.Leaving;
        }
    }

    public static bool connectedAndReady
    {
        get { return _offline || _state == ClientState.ConnectedToMaster || _state == ClientState.ConnectedToLobby || _state == ClientState.Joined; }
    }

    public static ConnectionState connectionState
    {
        get
        {
            if (connecting) return ConnectionState.Connecting;
            if (_state == ClientState.Disconnecting) return ConnectionState.Disconnecting;
            return connected ? ConnectionState.Connected : ConnectionState.Disconnected;
        }
    }

    public static bool isMasterClient { get { return _offline || (_room != null && _room._masterId == _player._id); } }
    public static PhotonPlayer masterClient { get { return _room == null ? null : _room.Master; } }
    public static PhotonPlayer[] playerList { get { return _room == null ? new PhotonPlayer[0] : _room._players.ToArray(); } }
    public static PhotonPlayer[] otherPlayers { get { return _room == null ? new PhotonPlayer[0] : _room._players.Where(p => p != _player).ToArray(); } }

    /// <summary>The shared clock, in seconds.</summary>
    public static double time { get { return Time.realtimeSinceStartup; } }

    /// <summary>
    /// Gives the fixed value this stub keeps for the connected region (eu gives 45), whereas PUN
    /// measures the round trip of the live connection.
    /// </summary>
    public static int GetPing() { return connected && !_offline ? PhotonHandler.PingOf(_region) : 0; }

    public static bool offlineMode
    {
        get { return _offline; }
        set
        {
            if (value == _offline) return;
            if (value && connected)
            {
                Debug.LogError("Can't start OFFLINE mode while connected!");
                return;
            }
            _offline = value;
            _room = null;
            _player._id = -1;
            _state = value ? ClientState.ConnectedToMaster : ClientState.PeerCreated;
            if (value) Callback("OnConnectedToMaster");
        }
    }

    // ---------------------------------------------------------------- connection

    public static bool ConnectUsingSettings(string gameVersion)
    {
        if (_offline)
        {
            Debug.LogError("ConnectUsingSettings() disabled. Can't connect while in offline mode.");
            return false;
        }
        if (_state != ClientState.PeerCreated && _state != ClientState.Disconnected)
        {
            Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while disconnected. Current state: " + _state);
            return false;
        }
        _state = ClientState.ConnectingToMasterserver;
        Engine.Post(() =>
        {
            if (_state != ClientState.ConnectingToMasterserver) return;
            networkingPeer.AvailableRegions = PhotonHandler.PingRegions();
            if (PhotonHandler.BestRegionCodeInPreferences == CloudRegionCode.none)
                PhotonHandler.BestRegionCodeInPreferences = PhotonHandler.BestPinged();
            _region = PhotonHandler.BestRegionCodeInPreferences;
            _state = ClientState.ConnectedToMaster;
            Server = ServerConnection.MasterServer;
            Raise("OnConnectedToPhoton");
            // The lobby is joined after every connect and, below, after every room left; PUN does
            // so only while autoJoinLobby is true (its default), a setting this stub does not
            // have.
            JoinLobbyLater();
        });
        return true;
    }

    public static bool OverrideBestCloudServer(CloudRegionCode region)
    {
        PhotonHandler.BestRegionCodeInPreferences = region;
        return true;
    }

    public static void Disconnect()
    {
        if (_offline)
        {
            _offline = false;
            DropRoom();
            _state = ClientState.Disconnected;
            Callback("OnDisconnectedFromPhoton");
            return;
        }
        if (!connected && !connecting) return;
        _state = ClientState.Disconnecting;
        Engine.Post(() =>
        {
            if (_state != ClientState.Disconnecting) return;
            Lost();
            Raise("OnDisconnectedFromPhoton");
        });
    }

    /// <summary>The connection ends as if the network failed (PhotonStandIn.FailConnection).</summary>
    internal static void Fail(DisconnectCause cause)
    {
        if (_offline) return;
        bool wasConnecting = connecting;
        if (!wasConnecting && !connected) return;
        Lost();
        Callback(wasConnecting ? "OnFailedToConnectToPhoton" : "OnConnectionFail", cause);
        Callback("OnDisconnectedFromPhoton");
    }

    private static void Lost()
    {
        DropRoom();
        _insideLobby = false;
        _state = ClientState.Disconnected;
        Server = ServerConnection.MasterServer;
    }

    public static bool JoinLobby()
    {
        if (_offline || _insideLobby || _state != ClientState.ConnectedToMaster) return false;
        JoinLobbyLater();
        return true;
    }

    private static void JoinLobbyLater()
    {
        Engine.Post(() =>
        {
            if (_state != ClientState.ConnectedToMaster) return;
            _insideLobby = true;
            _state = ClientState.ConnectedToLobby;
            Raise("OnJoinedLobby");
            Raise("OnReceivedRoomListUpdate");
        });
    }

    /// <summary>The rooms visible in the lobby, with the properties named for the lobby.</summary>
    public static RoomInfo[] GetRoomList()
    {
        if (_offline || !connected) return new RoomInfo[0];
        return Rooms.Where(r => r._isVisible).Select(r => r.LobbyInfo()).ToArray();
    }

    // ---------------------------------------------------------------- rooms

    private static bool OnMaster(string operation)
    {
        if (!_offline && _room == null && (_state == ClientState.ConnectedToMaster || _state == ClientState.ConnectedToLobby)) return true;
        Debug.LogError(operation + " failed. Client is not on Master Server or not yet ready to call operations. Wait for callback: OnJoinedLobby or OnConnectedToMaster.");
        return false;
    }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (string.IsNullOrEmpty(roomName)) roomName = Guid.NewGuid().ToString();
        if (_offline) return EnterOffline(roomName, roomOptions, true);
        if (!OnMaster("CreateRoom")) return false;
        var back = _state;
        _state = ClientState.Joining;
        Engine.Post(() =>
        {
            if (_state != ClientState.Joining) return;
            if (Rooms.Any(r => r.Name == roomName))
            {
                _state = back;
                Raise("OnPhotonCreateRoomFailed", new object[] { (short)32766, "A game with the specified id already exist." });
                return;
            }
            // The typedLobby argument is ignored here, so every room is listed in the one lobby;
            // PUN files the room under the lobby given.
            var created = new Room(roomName, roomOptions);
            Rooms.Add(created);
            Enter(created);
            Raise("OnCreatedRoom");
            Raise("OnJoinedRoom");
        });
        return true;
    }

    public static bool JoinRoom(string roomName)
    {
        if (string.IsNullOrEmpty(roomName))
        {
            Debug.LogError("JoinRoom failed. A roomname is required.");
            return false;
        }
        if (_offline) return EnterOffline(roomName, null, false);
        if (!OnMaster("JoinRoom")) return false;
        var back = _state;
        _state = ClientState.Joining;
        Engine.Post(() =>
        {
            if (_state != ClientState.Joining) return;
            var target = Rooms.FirstOrDefault(r => r.Name == roomName);
            string error = target == null ? "Game does not exist" : !target._isOpen ? "Game closed"
                : target.MaxPlayers > 0 && target.PlayerCount >= target.MaxPlayers ? "Game full" : null;
            if (error != null)
            {
                _state = back;
                Raise("OnPhotonJoinRoomFailed", new object[] { (short)(target == null ? 32758 : target._isOpen ? 32765 : 32764), error });
                return;
            }
            Enter(target);
            Raise("OnJoinedRoom");
            object scene;
            if (automaticallySyncScene && target.CustomProperties.TryGetValue(SceneKey, out scene) && scene is string)
                LoadLevel((string)scene);
        });
        return true;
    }

    private static bool EnterOffline(string roomName, RoomOptions options, bool created)
    {
        if (_room != null)
        {
            Debug.LogError("In offline mode you still have to leave a room to enter another.");
            return false;
        }
        Enter(new Room(roomName, options));
        if (created) Callback("OnCreatedRoom");
        Callback("OnJoinedRoom");
        return true;
    }

    private static void Enter(Room target)
    {
        target.Add(_player);
        _room = target;
        _insideLobby = false;
        _state = ClientState.Joined;
        if (!_offline) Server = ServerConnection.GameServer;
    }

    public static bool LeaveRoom(bool becomeInactive = true)
    {
        if (_room == null)
        {
            Debug.LogWarning("PhotonNetwork.room is null. You don't have to call LeaveRoom() when you're not in one. State: " + _state);
            return false;
        }
        if (_offline)
        {
            DropRoom();
            _state = ClientState.ConnectedToMaster;
            Callback("OnLeftRoom");
            return true;
        }
        _state = ClientState.Leaving;
        Engine.Post(() =>
        {
            if (_state != ClientState.Leaving) return;
            DropRoom();
            _state = ClientState.ConnectedToMaster;
            Server = ServerConnection.MasterServer;
            Raise("OnLeftRoom");
            JoinLobbyLater();
        });
        return true;
    }

    /// <summary>Leaves the room here: what this client instantiated is destroyed, an empty room
    /// closes, and a remaining player takes over as master.</summary>
    private static void DropRoom()
    {
        foreach (var go in Instantiated) if (go != null) UnityEngine.Object.Destroy(go);
        Instantiated.Clear();
        if (_room == null) return;
        _room.Remove(_player);
        if (_room._players.Count == 0) Rooms.Remove(_room);
        _room = null;
        _player._id = -1;
    }

    public static bool SetMasterClient(PhotonPlayer masterClientPlayer)
    {
        if (!isMasterClient || _room == null || masterClientPlayer == null || !_room._players.Contains(masterClientPlayer)) return false;
        _room._masterId = masterClientPlayer._id;
        Callback("OnMasterClientSwitched", masterClientPlayer);
        return true;
    }

    /// <summary>Nothing waits to be sent: every call acts at once or answers on a later frame.</summary>
    public static void SendOutgoingCommands()
    {
    }

    /// <summary>The room property that names the master's level, as PUN keeps it: a player who
    /// joins the room with automaticallySyncScene on loads that level.</summary>
    public const string SceneKey = "curScn";

    /// <summary>Loads the scene by name; the master's level is kept in its room for the players
    /// who join later.</summary>
    public static void LoadLevel(string levelName)
    {
        if (automaticallySyncScene && _room != null && isMasterClient) _room._props[SceneKey] = levelName;
        // PUN's LoadLevel also sets isMessageQueueRunning to false while the level loads; this
        // stub leaves it as it is.
        SceneManager.LoadScene(levelName);
    }

    // ---------------------------------------------------------------- objects

    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group)
    {
        if (!connected || (InstantiateInRoomOnly && _room == null))
        {
            Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room. Current connectionStateDetailed: " + _state);
            return null;
        }
        // The group argument is ignored here; PUN sends the instantiation to that interest group.
        return Spawn(prefabName, position, rotation, _player._id, null);
    }

    public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data)
    {
        if (_room == null || !isMasterClient)
        {
            Debug.LogError("Failed to InstantiateSceneObject prefab: " + prefabName + ". Client is not the MasterClient in a room.");
            return null;
        }
        return Spawn(prefabName, position, rotation, 0, data);
    }

    /// <summary>The data of the object being instantiated, which its views report while it wakes.</summary>
    internal static object[] _spawningData;

    private static GameObject Spawn(string prefabName, Vector3 position, Quaternion rotation, int owner, object[] data)
    {
        var prefab = Resources.Load<GameObject>(prefabName);
        if (prefab == null)
        {
            Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder.");
            return null;
        }
        _spawningData = data;
        GameObject go;
        try { go = (GameObject)UnityEngine.Object.Instantiate(prefab, position, rotation); }
        finally { _spawningData = null; }
        var views = go.GetComponentsInChildren<PhotonView>(true);
        // A prefab without a PhotonView gets one added here; PUN's Instantiate logs an error and
        // returns null for such a prefab.
        if (views.Length == 0) views = new[] { go.AddComponent<PhotonView>() };
        foreach (var v in views)
        {
            v._instantiationData = data;
            v._ownerId = owner;
            v._viewID = owner == 0 ? NextSceneViewId() : owner * 1000 + (++_playerViews % 1000);
        }
        Instantiated.Add(go);
        var info = new PhotonMessageInfo();
        foreach (var b in go.GetComponents<MonoBehaviour>()) Messages.Send(b, "OnPhotonInstantiate", info);
        return go;
    }

    internal static int NextSceneViewId() { return ++_sceneViews; }

    /// <summary>Destroys an object made by Instantiate, when this client owns it (or, for a scene
    /// object, is the master client); out of a room, the local copy goes without that check.</summary>
    public static void Destroy(GameObject targetGo)
    {
        if (targetGo == null) return;
        var view = targetGo.GetComponent<PhotonView>();
        if (view == null)
        {
            Debug.LogError("Failed to 'network-remove' GameObject because it has no PhotonView: " + targetGo.name);
            return;
        }
        if (inRoom && !view.isMine && !isMasterClient)
        {
            Debug.LogError("Failed to 'network-remove' GameObject. Client is neither owner nor master client: " + targetGo.name);
            return;
        }
        Instantiated.Remove(targetGo);
        UnityEngine.Object.Destroy(targetGo);
    }

    // ---------------------------------------------------------------- callbacks

    /// <summary>Raises the callback on a later frame.</summary>
    internal static void Callback(string method, object arg = null) { Engine.Post(() => Raise(method, arg)); }

    /// <summary>Calls the method by name on every script of the active objects that hold a
    /// component of SendMonoMessageTargetType, as PUN sends its callbacks.</summary>
    internal static void Raise(string method, object arg = null)
    {
        var type = SendMonoMessageTargetType ?? typeof(MonoBehaviour);
        var targets = Engine.FindAll<Component>().Where(c => type.IsInstanceOfType(c) && c.gameObject.activeInHierarchy)
            .Select(c => c.gameObject).Distinct().ToList();
        foreach (var go in targets)
        {
            foreach (var b in go.GetComponents<MonoBehaviour>())
            {
                if (b == null || !go.activeInHierarchy) continue;
                var m = Messages.Find(b.GetType(), method);
                if (m == null) continue;
                var ps = m.GetParameters();
                if (ps.Length == 1 && (arg == null ? ps[0].ParameterType.IsValueType : !ps[0].ParameterType.IsInstanceOfType(arg))) continue;
                Messages.Send(b, method, arg);
            }
        }
    }
}
