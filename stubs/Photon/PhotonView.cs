// Stand-in for Photon PUN classic's PhotonView, Photon.PunBehaviour (the scripts' base with the
// PUN callbacks as virtual methods), PhotonStream and PhotonMessageInfo. An RPC calls the
// [PunRPC] method by name on the view's object, here, at once.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.StandIn;

public class PhotonView : MonoBehaviour
{
    internal int _viewID;
    internal int _ownerId;
    internal object[] _instantiationData;

    /// <summary>The data given to InstantiateSceneObject, already there while the object wakes.</summary>
    public object[] instantiationData { get { return _instantiationData ?? PhotonNetwork._spawningData; } }

    /// <summary>A view placed in a scene gets the next scene id when first asked.</summary>
    public int viewID
    {
        get
        {
            if (_viewID == 0) _viewID = PhotonNetwork.NextSceneViewId();
            return _viewID;
        }
        set { _viewID = value; }
    }

    /// <summary>Owned by this client; a scene object belongs to the master client.</summary>
    public bool isMine
    {
        get { return _ownerId == 0 ? PhotonNetwork.isMasterClient : PhotonNetwork.inRoom && _ownerId == PhotonNetwork.player._id; }
    }

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        if (!PhotonNetwork.inRoom)
        {
            Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" is not executed.");
            return;
        }
        parameters = parameters ?? new object[0];
        var calls = new List<KeyValuePair<MonoBehaviour, MethodInfo>>();
        foreach (var b in GetComponents<MonoBehaviour>())
        {
            var m = FindRpc(b.GetType(), methodName, parameters);
            if (m != null) calls.Add(new KeyValuePair<MonoBehaviour, MethodInfo>(b, m));
        }
        if (calls.Count == 0)
        {
            Debug.LogError("PhotonView with ID " + viewID + " has no method \"" + methodName + "\" marked with the [PunRPC] property! Args: "
                + string.Join(", ", parameters.Select(p => p == null ? "null" : p.GetType().Name)));
            return;
        }
        foreach (var call in calls)
        {
            var args = call.Value.GetParameters().Length > parameters.Length ? parameters.Concat(new object[] { new PhotonMessageInfo() }).ToArray() : parameters;
            try { call.Value.Invoke(call.Key, args); }
            catch (TargetInvocationException e) { Engine.ReportException(e.InnerException ?? e); }
        }
    }

    private static MethodInfo FindRpc(Type type, string name, object[] args)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (var m in t.GetMethods(flags))
            {
                if (m.Name != name || !m.IsDefined(typeof(PunRPC), true)) continue;
                var ps = m.GetParameters();
                int n = ps.Length > 0 && ps[ps.Length - 1].ParameterType == typeof(PhotonMessageInfo) ? ps.Length - 1 : ps.Length;
                if (n != args.Length) continue;
                bool fits = true;
                for (int i = 0; i < n; i++)
                    if (args[i] == null ? ps[i].ParameterType.IsValueType : !ps[i].ParameterType.IsInstanceOfType(args[i])) fits = false;
                if (fits) return m;
            }
        }
        return null;
    }
}

public struct PhotonMessageInfo
{
}

/// <summary>The values an observed script writes, or reads back in order.</summary>
public class PhotonStream
{
    private readonly bool _write;
    private readonly List<object> _data;

    public PhotonStream(bool write, object[] incomingData)
    {
        _write = write;
        _data = incomingData == null ? new List<object>() : new List<object>(incomingData);
    }

    public int currentItem;

    public bool isWriting { get { return _write; } }
    public int Count { get { return _data.Count; } }

    public void SendNext(object obj)
    {
        if (!_write) Debug.LogError("Error: you cannot write/send to a stream that's being read.");
        else _data.Add(obj);
    }

    public object ReceiveNext()
    {
        if (_write)
        {
            Debug.LogError("Error: you cannot read this stream that you are writing!");
            return null;
        }
        return _data[currentItem++];
    }
}

namespace Photon
{
    /// <summary>A script with PUN's callbacks, which the local room service calls by name.</summary>
    public class PunBehaviour : UnityEngine.MonoBehaviour
    {
        private PhotonView _view;

        /// <summary>The object's PhotonView; an object without one gets one, as the scene or
        /// prefab that holds such a script carries it.</summary>
        public PhotonView photonView
        {
            get
            {
                if (_view == null) _view = GetComponent<PhotonView>();
                if (_view == null) _view = gameObject.AddComponent<PhotonView>();
                return _view;
            }
        }

        public virtual void OnConnectionFail(DisconnectCause cause) { }
        public virtual void OnFailedToConnectToPhoton(DisconnectCause cause) { }
        public virtual void OnDisconnectedFromPhoton() { }
        public virtual void OnJoinedLobby() { }
        public virtual void OnLeftLobby() { }
        public virtual void OnReceivedRoomListUpdate() { }
        public virtual void OnCreatedRoom() { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnLeftRoom() { }
        public virtual void OnMasterClientSwitched(PhotonPlayer newMasterClient) { }
        public virtual void OnPhotonPlayerConnected(PhotonPlayer newPlayer) { }
        public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) { }
        public virtual void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps) { }
        public virtual void OnPhotonInstantiate(PhotonMessageInfo info) { }
        public virtual void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) { }
    }
}
