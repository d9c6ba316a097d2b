/*
 * Plays the player's microphone back through the attached AudioSource while a toggle is on, with
 * the chosen gain and pitch applied. OnEnable picks the device and frequency and creates the pitch
 * shifters. Update copies MicVolume and VoicePitch from the app's audio settings and sets running
 * on the main thread, and OnAudioFilterRead reshapes the playing samples. While playback is on, a
 * Photon voice connection to the game server is dropped, and it is restored when the toggle goes
 * off or the component is disabled.
 */
namespace EvmeTra.Settings
{
    using UnityEngine;
    using UnityEngine.Audio;
    using CytaVan.Common.Utils.Singleton;
    using EvmeTra.App;
    [RequireComponent(typeof(AudioSource))]
    public class MicrophonePlayback : MonoBehaviour
    {
        [SerializeField] private ToggleButton toggleButton;

        private string device = string.Empty; // The default Microphone
        private int frequency;
		private int _FFTSize = 1024;
		private long _osamp = 4;
        private const int recordTime = 1;
        private AudioSource source;

        private float amplificationFactor = 1f;
        private float pitchShift = 1f;
        SMBPitchShifter ShifterLeft;
		SMBPitchShifter ShifterRight;
		bool chatConnected;
		bool running = false;
		bl_GameManager gameManager;

		#region Unity Methods
        void Awake()
        {
            source = GetComponent<AudioSource>();
			gameManager = bl_UtilityHelper.GetGameManager;
        }

		void OnToggleButtonClick(bool isOn, GameObject activeState)
		{
            if (isOn)
            {               
                if (Microphone.IsRecording(device))
                {
                    Microphone.End(device);
                }
                // Starts a looping one-second clip at the device's minimum frequency, or the output
                // sample rate when the device supports any frequency. If Start
                // returns null, playback is skipped.
                source.clip = Microphone.Start(device, true, recordTime, frequency);

                if (source.clip != null)
                {
                    source.Play();
                }
            }
            else 
			{
		        source.Stop();
                Microphone.End(device);
			}

			// Turning on passes false, which disconnects voice chat; turning off passes true only
			// if chat was connected when this component was enabled.
			CheckConnection (!isOn && chatConnected);
		}

        void OnEnable()
		{
			toggleButton.OnToggleButtonClick += OnToggleButtonClick;

			// Captured once per enable, so CheckConnection restores the connection state seen at
			// that moment.
			chatConnected = PhotonVoiceNetwork.ClientState == ExitGames.Client.Photon.LoadBalancing.ClientState.ConnectedToGameserver;
			// With no microphone the shifters are not created, and running stays false because
			// Update's device check fails.
			if (Microphone.devices.Length < 1)
				return;
			device = PhotonVoiceNetwork.MicrophoneDevice;
			int minFreq, maxFreq;
			Microphone.GetDeviceCaps(device, out minFreq, out maxFreq);
            frequency = minFreq;
            if (minFreq == 0 && maxFreq == 0)
                frequency = UnityEngine.AudioSettings.outputSampleRate;

            ShifterLeft = new SMBPitchShifter();
            ShifterRight = new SMBPitchShifter();

        }

		void OnDisable()
		{
			running = false;

			if (PhotonVoiceNetwork.instance != null) {
				CheckConnection (chatConnected);
			}

			toggleButton.OnToggleButtonClick -= OnToggleButtonClick;

			if (source.isPlaying) source.Stop();
            source.clip = null;
            ShifterLeft = ShifterRight = null;

            if (Microphone.devices.Length < 1)
				return;
            
			Microphone.End(device);

			if (gameManager != null && gameManager.OurPlayer != null) {
				PhotonVoiceRecorder pvr = gameManager.OurPlayer.GetComponent<PhotonVoiceRecorder> ();
				pvr.UpdateAudioSource ();
			}
        }         

		void Update()
		{
			running = Microphone.devices.Length > 0 && source.clip != null && source.isPlaying;

			AudioSettings audioSettings = DontDestroyMonoSingleton<AppController>.Instance.Model.AudioSettings;
			// With the default MicVolume of 0.25 and MaxMicVolume of 4 this is 1, which skips the
			// gain loop in OnAudioFilterRead.
			amplificationFactor = audioSettings.MicVolume * audioSettings.MaxMicVolume;
			pitchShift = audioSettings.VoicePitch;
		}

		void CheckConnection(bool isOn) {
			if (isOn) {
				// Connects only from a fresh or uninitialized client and disconnects only from the
				// game server state; other states are left alone.
				if (PhotonVoiceNetwork.ClientState == ExitGames.Client.Photon.LoadBalancing.ClientState.PeerCreated
				    || PhotonVoiceNetwork.ClientState == ExitGames.Client.Photon.LoadBalancing.ClientState.Uninitialized) {
					PhotonVoiceNetwork.Connect ();
				}
			} else {
				if (PhotonVoiceNetwork.ClientState == ExitGames.Client.Photon.LoadBalancing.ClientState.ConnectedToGameserver) {
					PhotonVoiceNetwork.Disconnect ();
				}
			}
		}
		#endregion
        #region Audio Filter
        void OnAudioFilterRead(float[] buffer, int channels)
        {
            if (!running)
                return;

			// Samples per channel: an interleaved stereo buffer of 2048 values gives 1024 frames.
			int bufferSize = buffer.Length / channels;

            if (amplificationFactor != 1f)
            {
                for (int i = 0; i < buffer.Length; ++i)
                    buffer[i] = Mathf.Clamp(buffer[i] * amplificationFactor, -1f, 1f);
			}

            if (pitchShift != 1)
            {
                // Buffers with more than two channels are not pitch shifted.
                if (channels == 1)
                {
					ShifterLeft.PitchShift(pitchShift, bufferSize, _FFTSize, _osamp, frequency, buffer);
                }
                else if(channels == 2)
                {
					float[] bufferLeft = new float[bufferSize];
					int count = 0;
					// Copies the even indices (the left channel), shifts them, then writes the
					// result to both left and right, so the stereo output carries the shifted left
					// channel on both sides.
					for(int i = 0; i < buffer.Length;i+=2){
						bufferLeft[count] = buffer [i];
						count++;
					}
					ShifterLeft.PitchShift(pitchShift, bufferSize, _FFTSize, _osamp, frequency, bufferLeft);

					count = 0;
					for(int i = 0; i < buffer.Length;i+=2){
						buffer [i] = bufferLeft[count];
						buffer [i + 1] = bufferLeft[count];
						count++;
					}
                }
            }
        }
        #endregion
    }
}
