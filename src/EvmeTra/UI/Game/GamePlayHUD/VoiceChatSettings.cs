/*
 * Connects the two voice toggle buttons to Photon Voice. The "All" button connects or disconnects
 * the voice client and saves that choice in PlayerPrefs, where a missing entry counts as on. The
 * "You" button sets Transmit on the local player's recorder and sets the global AutoTransmit.
 * Awake subscribes the handlers, and Start lines the "All" button up with the saved choice. A
 * local player spawn captures the recorder and resyncs the buttons two frames later, while voice
 * client state changes resync them immediately. In tutor mode none of this is wired. Two command
 * handlers change the mic volume and the voice pitch.
 */
using UnityEngine;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using CytaVan.Common.Utils.Singleton;
using EvmeTra.App;

namespace EvmeTra.UI.Game.GamePlayHUD
{
    /// <summary>
    /// Voice chat settings UI
    /// </summary>
    public class VoiceChatSettings : MonoBehaviour
    {
        [SerializeField]
        private ToggleButton btnVoiceChat_All;
        [SerializeField]
        private ToggleButton btnVoiceChat_You;

        private bl_GameManager gameManager;
        private PhotonVoiceRecorder rec;

        /// <summary>
        /// Makes the voice detector calibration in SetRec happen at most once for this component.
        /// </summary>
        private bool calibrated = false;
        /// <summary>
        /// Set in Awake; when true no handlers are subscribed, so Start and OnDestroy return early
        /// to keep subscribe and unsubscribe paired.
        /// </summary>
        private bool isTutor = false;

        /// <summary>
        /// Holds 1 for on and 0 for off; every read passes a default of 1, so voice chat counts as
        /// on until the user turns it off.
        /// </summary>
        private string voiceChatConnectKey = "VoiceChatConnect";

        /// <summary>
        /// Toggle voice chat button action to connect on/off the user voice chat 
        /// </summary>
        private void OnToggleButtonClick_All(bool isOn, GameObject activeState)
        {
            // Saved before the connection call so that resuming from pause and the next Start use
            // the same choice.
            PlayerPrefs.SetInt(voiceChatConnectKey, isOn ? 1:0);
            CheckConnection(isOn);
        }

        /// <summary>
        /// Connect or disconnect voice chat
        /// </summary>
        private void CheckConnection(bool isOn)
        {
            // Connects only from ConnectedToLobby or PeerCreated and disconnects only when Joined;
            // in any other client state the request does nothing.
            if (isOn)
            {
                //Try to connect to the voice chat
                if (PhotonVoiceNetwork.ClientState == ClientState.ConnectedToLobby
                    || PhotonVoiceNetwork.ClientState == ClientState.PeerCreated)
                {
                    PhotonVoiceNetwork.Connect();
                }
            }
            else
            {
                if (PhotonVoiceNetwork.ClientState == ClientState.Joined)
                {
                    //turn off communications
                    PhotonVoiceNetwork.Disconnect();
                }
            }
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            // Pausing passes false and disconnects a joined client; resuming reconnects only if
            // the saved choice is on.
            CheckConnection(!pauseStatus && PlayerPrefs.GetInt(voiceChatConnectKey, 1) > 0);
        }

        /// <summary>
        /// Toggle voice chat button action to turn on/off the user microphone
        /// </summary>
        private void OnToggleButtonClick_You(bool isOn, GameObject activeState)
        {
            // Turning the microphone on forces the "All" toggle on as well, so there is a
            // connection to transmit over.
            if (isOn && !btnVoiceChat_All.IsOn)
            {
                btnVoiceChat_All.Toggle();
            }

            // The recorder is only captured on local player spawn, so before that the toggle
            // changes the button alone.
            if (rec == null || rec.Equals(null))
            {
                return;
            }
            rec.Transmit = isOn;
            PhotonVoiceSettings.Instance.AutoTransmit = isOn;
        }

        private void OnStateChange(ClientState state)
        {
            // Ignores the state argument and reads the client's current state; "All" shows on only
            // when the client is Joined.
            btnVoiceChat_All.IsOn = (PhotonVoiceNetwork.ClientState == ClientState.Joined);
            SetRec();
        }

        private void Awake()
        {
            // The tutor check has to run before any subscription so that tutor scenes skip all
            // voice wiring.
            gameManager = bl_UtilityHelper.GetGameManager;
            isTutor = gameManager != null && gameManager.IsTutor;
            if(isTutor)
            {
                return;
            }

            btnVoiceChat_All.OnToggleButtonClick += OnToggleButtonClick_All;
            btnVoiceChat_You.OnToggleButtonClick += OnToggleButtonClick_You;
            PhotonVoiceNetwork.Client.OnStateChangeAction += this.OnStateChange;
            bl_EventHandler.OnLocalPlayerSpawn += OnLocalPlayerSpawn;
        }

        /// <summary>
        /// Expects the value at index 1 of args; null or a one-element array gives the error
        /// string. Example: { "cmd", "0.5" } parses 0.5 with the current culture and stores it as
        /// MicVolume.
        /// </summary>
        private object CMDSetMicVolume(string[] args)
        {
            if(args == null || args.Length == 1)
            {
                return "invalid argument";
            }

            string param = args[1];

            float volume = 1.0f;

            if (float.TryParse(param, out volume))
            {
                AppController app = DontDestroyMonoSingleton<AppController>.Instance;
                app.Model.AudioSettings.MicVolume = volume;
                return "ok!";
            }
            else
            {
                return "invalid argument";
            }
        }

        private object CMDSetVoicePitch(string[] args)
        {
            if (args == null || args.Length == 1)
            {
                return "invalid argument";
            }

            string param = args[1];

            float pitch = 1.0f;

            if (float.TryParse(param, out pitch))
            {
                AppController app = DontDestroyMonoSingleton<AppController>.Instance;
                app.Model.AudioSettings.VoicePitch = pitch;

                // The pitch is also written to the local player's custom properties, which Photon
                // shares with the room, but only while in a room.
                if (PhotonNetwork.inRoom && PhotonNetwork.player != null)
                {
                    Hashtable PlayerProps = new Hashtable();
                    PlayerProps.Add("VoicePitch", pitch);
                    PhotonNetwork.player.SetCustomProperties(PlayerProps);
                }

                return "ok!";
            }
            else
            {
                return "invalid argument";
            }
        }

        private void OnDestroy()
        {
            if (isTutor)
            {
                return;
            }

            btnVoiceChat_All.OnToggleButtonClick -= OnToggleButtonClick_All;
            btnVoiceChat_You.OnToggleButtonClick -= OnToggleButtonClick_You;
            // Disconnecting and removing the state-change handler are done only when the voice
            // network instance still exists.
            if (PhotonVoiceNetwork.instance != null)
            {
                PhotonVoiceNetwork.Disconnect();
                PhotonVoiceNetwork.Client.OnStateChangeAction -= this.OnStateChange;
            }
            if(PhotonVoiceNetwork.instance != null)
            {
                PhotonVoiceSettings.Instance.AutoTransmit = false;
            }
            bl_EventHandler.OnLocalPlayerSpawn -= OnLocalPlayerSpawn;
        }

        private void Start()
        {
            if (isTutor)
            {
                return;
            }

            // The button first mirrors the real connection state; it is then toggled only where
            // that disagrees with the saved choice.
            btnVoiceChat_All.IsOn = (PhotonVoiceNetwork.ClientState == ClientState.Joined);

            bool isOn = PlayerPrefs.GetInt(voiceChatConnectKey, 1) > 0;
            if(isOn && !btnVoiceChat_All.IsOn)
            {
                btnVoiceChat_All.Toggle();
            }
            else if (!isOn && btnVoiceChat_All.IsOn)
            {
                btnVoiceChat_All.Toggle();
            }

            SetRec();
        }

        /// <summary>
        /// "You" shows on only if the recorder is transmitting and "All" is on; with no recorder it
        /// shows off.
        /// </summary>
        private void SetRec()
        {
            if (rec != null && !rec.Equals(null))
            {
                btnVoiceChat_You.IsOn = rec.Transmit && btnVoiceChat_All.IsOn;
            }
            else
            {
                btnVoiceChat_You.IsOn = false;
            }

            // Calibration is requested once, only after the client has joined and while the
            // recorder is not already calibrating.
            if (!calibrated && rec != null && !rec.VoiceDetectorCalibrating && PhotonVoiceNetwork.ClientState == ClientState.Joined)
            {
                rec.VoiceDetectorCalibrate(2000);
                calibrated = true;
            }
        }

        private void OnLocalPlayerSpawn(string team)
        {
            if (gameManager != null && gameManager.OurPlayer != null)
            {
                // The recorder is taken from our player object; if the game manager or player is
                // missing, the recorder already captured is kept.
                rec = gameManager.OurPlayer.GetComponent<PhotonVoiceRecorder>();
            }
            StartCoroutine(SetRecC());
        }

        /// <summary>
        /// Runs SetRec two frames after the spawn callback instead of inside it.
        /// </summary>
        private System.Collections.IEnumerator SetRecC()
        {
            yield return null;
            yield return null;
            SetRec();
        }

    }
}
