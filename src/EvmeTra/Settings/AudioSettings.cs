/*
 * Holds audio preferences as 0..1 values that notify observers when set, and moves them between
 * PlayerPrefs and a MasterMixer loaded from Resources on Save and Load. Music, sounds and voice
 * are also pushed to mixer parameters named after their keys; pitch and mic volume are only
 * stored.
 */
using UnityEngine;
using CytaVan.Common.Domain;
using UnityEngine.Audio;

namespace EvmeTra.Settings{
	public class AudioSettings : DomainObject {

		private AudioMixer masterMixer;

		/// <summary>
		/// Loaded lazily on first use, and that first load also resets the global listener volume
		/// to 1.
		/// </summary>
		private AudioMixer MasterMixer {
			get {
				if (masterMixer == null) {
					masterMixer = Resources.Load<AudioMixer>("Sounds/Mixers/MasterMixer");
					AudioListener.volume = 1.0f;
				}

				return masterMixer;
			}
		}

		private void SetVolume(string key, float value, bool toMixer = true) {
			PlayerPrefs.SetFloat (key, value);
			if (toMixer) {
				if (MasterMixer != null) {
					// Maps the linear 0..1 setting to -80..0 dB: 0 gives -80, 0.5 gives -40 and 1
					// gives 0.
					MasterMixer.SetFloat (key, Mathf.Lerp (-80, 0, value));
				}
			}
		}

		/// <summary>
		/// Returns false and yields defaultValue when the key is absent, leaving the mixer
		/// untouched.
		/// </summary>
		private bool GetVolume(string key, out float value, bool toMixer = true, float defaultValue = 1.0f) {
			if (PlayerPrefs.HasKey (key)) {
				value = PlayerPrefs.GetFloat(key);
				if (toMixer) {
					if (MasterMixer != null) {
						MasterMixer.SetFloat (key, Mathf.Lerp (-80, 0, value));
					}
				}
				return true;
			}

			value = defaultValue;
			return false;
		}

		float _musicVolume = 1.0f;
		public float MusicVolume {
			get { return _musicVolume; }
			set {
				_musicVolume = value;
				CommitAndNotify();
			}
		}

		float _soundsVolume = 1.0f;
		public float SoundsVolume {
			get { return _soundsVolume; }
			set {
				_soundsVolume = value;
				CommitAndNotify ();
			}
		}

		float _voiceVolume = 1.0f;
		public float VoiceVolume {
			get { return _voiceVolume; }
			set {
				_voiceVolume = value;
				CommitAndNotify ();
			}
		}

		public float MaxVoicePitch {
			get{ return 2f; }
		}

		public float MinVoicePitch {
			get{ return 0.5f; }
		}

		float _voicePitch = 1.0f;
		public float VoicePitch {
			get { return _voicePitch; }
			set {
				_voicePitch = value;
				CommitAndNotify ();
			}
		}		

		public float DefMicVolume {
			// 1/4 = 0.25; MicrophonePlayback multiplies MicVolume by MaxMicVolume, so this default
			// gives a gain of exactly 1.
			get{ return 1f / MaxMicVolume; }
		}

		public float MaxMicVolume {
			get{ return 4; }
		}

		float _micVolume = 1.0f;
		public float MicVolume {
			get { return _micVolume; }
			set {
				_micVolume = value;
				CommitAndNotify ();
			}
		}

		public void Save () {
			SetVolume ("musicVolume", MusicVolume, true);
			SetVolume ("soundsVolume", SoundsVolume, true);
			SetVolume ("voiceVolume", VoiceVolume, true);
			SetVolume ("voicePitch", VoicePitch, false);
			SetVolume ("micVolume", MicVolume, false);
		}

		public void Load () {
			// Reads straight into the backing fields, so loading does not call CommitAndNotify.
			GetVolume ("musicVolume", out _musicVolume, true);
			GetVolume ("soundsVolume", out _soundsVolume, true);
			GetVolume ("voiceVolume", out _voiceVolume, true);
			GetVolume ("voicePitch", out _voicePitch, false);
			GetVolume ("micVolume", out _micVolume, false, DefMicVolume);
		}
	}
}
