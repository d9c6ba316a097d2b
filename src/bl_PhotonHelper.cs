using System;
using UnityEngine;

/// <summary>
/// Base of the battle scripts: Photon's callbacks (overridable, from Photon.PunBehaviour), the
/// object's photonView, and what the scripts ask of the room and its players (mode, teams,
/// ownership).
/// </summary>
public class bl_PhotonHelper : Photon.PunBehaviour
{
    /// <summary>The object belongs to this client.</summary>
    public bool isMine
    {
        get { return photonView.isMine; }
    }

    public bool isConnected
    {
        get { return PhotonNetwork.connected; }
    }

    /// <summary>The object is a bot (it carries bl_AISync).</summary>
    public bool IsAI
    {
        get { return GetComponent<bl_AISync>() != null; }
    }

    /// <summary>A bot that this client runs: bots belong to the room, the master client drives
    /// them.</summary>
    public bool isLocalBot
    {
        get { return IsAI && PhotonNetwork.isMasterClient; }
    }

    /// <summary>The local player's team name (its "Team" property); empty before one is set.</summary>
    public string myTeam
    {
        get { return GetTeam(PhotonNetwork.player); }
    }

    /// <summary>The room's mode (its "GameMode" property); FFA outside a room.</summary>
    public GameMode GetGameMode
    {
        get
        {
            GameMode mode;
            object value;
            if (PhotonNetwork.room != null && PhotonNetwork.room.CustomProperties.TryGetValue("GameMode", out value)
                && value is string && Enum.TryParse((string)value, out mode))
            {
                return mode;
            }
            return GameMode.FFA;
        }
    }

    /// <summary>The player's team name; empty before one is set.</summary>
    public string GetTeam(PhotonPlayer player)
    {
        object value;
        return player != null && player.CustomProperties.TryGetValue("Team", out value) && value is string ? (string)value : string.Empty;
    }

    public Team GetTeamEnum(PhotonPlayer player)
    {
        return PlayerProperties.GetPlayerTeam(player);
    }

    /// <summary>The root object of the networked object with this view ID; null when none is in
    /// the scene.</summary>
    public GameObject FindPlayerRoot(int viewID)
    {
        foreach (PhotonView view in FindObjectsOfType<PhotonView>())
        {
            if (view.viewID == viewID)
            {
                return view.transform.root.gameObject;
            }
        }
        return null;
    }
}
