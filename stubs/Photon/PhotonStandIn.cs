// Part of the Photon stand-in: what a test does in place of other players and the network. It
// adds rooms to the lobby, players to the current room, and breaks the connection; each change
// reaches the scripts through PUN's callbacks on a later frame.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;

public static class PhotonStandIn
{
    /// <summary>The rooms the local service holds (those the code created, those a test added).</summary>
    public static IList<Room> Rooms { get { return PhotonNetwork.Rooms.AsReadOnly(); } }

    /// <summary>A room of other players, listed in the lobby with all its properties.</summary>
    public static Room AddRoom(string name, byte maxPlayers, Hashtable properties, params string[] playerNames)
    {
        if (playerNames == null || playerNames.Length == 0) throw new ArgumentException("A room needs at least one player.");
        var props = properties ?? new Hashtable();
        var room = new Room(name, new RoomOptions { MaxPlayers = maxPlayers, CustomRoomProperties = props, CustomRoomPropertiesForLobby = props.Keys.OfType<string>().ToArray() });
        foreach (var n in playerNames) room.Add(new PhotonPlayer(false, 0, n));
        PhotonNetwork.Rooms.Add(room);
        if (PhotonNetwork.insideLobby) PhotonNetwork.Callback("OnReceivedRoomListUpdate");
        return room;
    }

    /// <summary>Another player joins the current room (OnPhotonPlayerConnected).</summary>
    public static PhotonPlayer AddRemotePlayer(string nickName, Hashtable properties = null)
    {
        var room = PhotonNetwork.room;
        if (room == null) throw new InvalidOperationException("Not in a room.");
        var player = room.Add(new PhotonPlayer(false, 0, nickName));
        if (properties != null) player.CustomProperties = properties.Copy();
        PhotonNetwork.Callback("OnPhotonPlayerConnected", player);
        return player;
    }

    /// <summary>Another player leaves the current room (OnPhotonPlayerDisconnected, then
    /// OnMasterClientSwitched when it was the master).</summary>
    public static void RemoveRemotePlayer(PhotonPlayer player)
    {
        var room = PhotonNetwork.room;
        if (room == null || player == null || player._isLocal || !room._players.Contains(player)) return;
        bool switched = room.Remove(player);
        PhotonNetwork.Callback("OnPhotonPlayerDisconnected", player);
        if (switched) PhotonNetwork.Callback("OnMasterClientSwitched", room.Master);
    }

    /// <summary>The network fails: a connection being made fails (OnFailedToConnectToPhoton),
    /// an established one drops (OnConnectionFail); OnDisconnectedFromPhoton follows.</summary>
    public static void FailConnection(DisconnectCause cause) { PhotonNetwork.Fail(cause); }
}
