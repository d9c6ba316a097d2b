// Stand-in for Photon Voice (PUN classic add-on): the voice client's connection state, the
// settings and the recorder's switches, as plain state. No audio is captured, sent or played.
using System;
using UnityEngine;
using UnityEngine.StandIn;

public class PhotonVoiceNetwork : MonoBehaviour
{
    private static PhotonVoiceNetwork _instance;
    private static bool _connecting;

    static PhotonVoiceNetwork()
    {
        Engine.ResetHook += Clear;
        Clear();
    }

    private static void Clear()
    {
        _instance = null;
        _connecting = false;
        Client = new VoiceClient();
        MicrophoneDevice = null;
        AudioSourceFactory = null;
    }

    /// <summary>The kept voice object, made when first asked for.</summary>
    public static PhotonVoiceNetwork instance
    {
        get
        {
            if (_instance == null)
            {
                var go = new GameObject("PhotonVoiceNetwork");
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<PhotonVoiceNetwork>();
            }
            return _instance;
        }
    }

    public static VoiceClient Client { get; private set; }
    public static ClientState ClientState { get { return Client.State; } }
    public static string MicrophoneDevice { get; set; }

    /// <summary>Makes a recorder's audio source (called by PhotonVoiceRecorder.UpdateAudioSource).</summary>
    public static Func<PhotonVoiceRecorder, object> AudioSourceFactory { get; set; }

    /// <summary>Connects the voice client: on a later frame it reaches the game server, and the
    /// frame after joins the voice room of the current PUN room.</summary>
    public static bool Connect()
    {
        var s = Client.State;
        if (_connecting || (s != ClientState.Uninitialized && s != ClientState.PeerCreated && s != ClientState.Disconnected)) return false;
        _connecting = true;
        var client = Client;
        Engine.Post(() =>
        {
            if (client != Client || !_connecting) return;
            _connecting = false;
            client.Change(ClientState.ConnectedToGameserver);
            Engine.Post(() =>
            {
                if (client == Client && client.State == ClientState.ConnectedToGameserver && PhotonNetwork.inRoom) client.Change(ClientState.Joined);
            });
        });
        return true;
    }

    public static void Disconnect()
    {
        var s = Client.State;
        _connecting = false;
        if (s == ClientState.Uninitialized || s == ClientState.PeerCreated || s == ClientState.Disconnected || s == ClientState.Disconnecting) return;
        var client = Client;
        client.Change(ClientState.Disconnecting);
        // A disconnected voice client is back to a fresh peer, which its callers connect again.
        Engine.Post(() => { if (client.State == ClientState.Disconnecting) client.Change(ClientState.PeerCreated); });
    }

    public class VoiceClient
    {
        public Action<ClientState> OnStateChangeAction;
        public Action<int, byte, float[]> OnAudioFrameAction;

        public byte GlobalAudioGroup { get; set; }
        internal ClientState State { get; private set; } = ClientState.PeerCreated;

        internal void Change(ClientState state)
        {
            State = state;
            if (OnStateChangeAction != null) OnStateChangeAction(state);
        }
    }
}

public class PhotonVoiceSettings : MonoBehaviour
{
    private static PhotonVoiceSettings _instance;

    static PhotonVoiceSettings()
    {
        Engine.ResetHook += () => _instance = null;
    }

    /// <summary>The settings, on the kept voice object.</summary>
    public static PhotonVoiceSettings Instance
    {
        get
        {
            if (_instance == null)
            {
                var go = PhotonVoiceNetwork.instance.gameObject;
                _instance = go.GetComponent<PhotonVoiceSettings>();
                if (_instance == null) _instance = go.AddComponent<PhotonVoiceSettings>();
            }
            return _instance;
        }
    }

    public enum MicAudioSourceType
    {
        Unity
    }

    public bool AutoConnect = true;
    public bool AutoDisconnect;
    public bool AutoTransmit = true;
    public bool VoiceDetection;
    public int PlayDelayMs = 200;
    public bool DebugInfo;
    public MicAudioSourceType MicrophoneType = MicAudioSourceType.Unity;
    public int SamplingRate = 24000;
}

public class PhotonVoiceRecorder : MonoBehaviour
{
    internal object _audioSource;

    public bool Transmit { get; set; }
    public string MicrophoneDevice { get; set; }
    public bool VoiceDetectorCalibrating { get; private set; }

    private void Awake()
    {
        Transmit = PhotonVoiceSettings.Instance.AutoTransmit;
    }

    /// <summary>Makes the audio source again, through the factory when one is set.</summary>
    public void UpdateAudioSource()
    {
        var factory = PhotonVoiceNetwork.AudioSourceFactory;
        _audioSource = factory == null ? null : factory(this);
    }

    /// <summary>Calibrates the voice detector for the given simulated milliseconds.</summary>
    public void VoiceDetectorCalibrate(int durationMs)
    {
        VoiceDetectorCalibrating = true;
        Engine.Post(() => VoiceDetectorCalibrating = false, durationMs / 1000f);
    }
}

public class PhotonVoiceSpeaker : MonoBehaviour
{
    /// <summary>No remote voice is ever played here.</summary>
    public bool IsPlaying { get { return false; } }
}
