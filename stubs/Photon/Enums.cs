// Stand-in for Photon PUN classic's enums and the [PunRPC] attribute, with the values the
// project's scripts name (and the states the local-room stand-in passes through).
using System;

/// <summary>Marks a method that PhotonView.RPC may call by name.</summary>
[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute
{
}

public enum PhotonTargets
{
    AllBuffered
}

/// <summary>The client's detailed state; Photon Voice's client reports its state with it too.</summary>
public enum ClientState
{
    Uninitialized,
    PeerCreated,
    ConnectingToMasterserver,
    ConnectedToMaster,
    ConnectedToLobby,
    Joining,
    Joined,
    Leaving,
    ConnectedToGameserver,
    Disconnecting,
    Disconnected
}

public enum ConnectionState
{
    Disconnected,
    Connecting,
    Connected,
    Disconnecting
}

public enum DisconnectCause
{
    ExceptionOnConnect,
    DisconnectByServerTimeout,
    DisconnectByClientTimeout,
    InternetConnectionFailure,
    InvalidAuthentication,
    MaxCcuReached
}

public enum ServerConnection
{
    MasterServer,
    GameServer
}

public enum CustomAuthenticationType
{
    Custom
}

/// <summary>The cloud regions this stand-in offers (none: no region chosen yet).</summary>
public enum CloudRegionCode
{
    eu, us, usw, cae, sa, asia, jp, kr, @in, au, ru, rue, none
}

namespace ExitGames.Client.Photon.LoadBalancing
{
    /// <summary>The voice client's states as the scripts name them here. The callers compare
    /// them with PhotonVoiceNetwork.ClientState, which other scripts compare with the global
    /// ClientState (the name a file importing this namespace resolves to), so both name one
    /// enum: these are its values.</summary>
    public static class ClientState
    {
        public const global::ClientState Uninitialized = global::ClientState.Uninitialized;
        public const global::ClientState PeerCreated = global::ClientState.PeerCreated;
        public const global::ClientState ConnectedToGameserver = global::ClientState.ConnectedToGameserver;
    }
}
