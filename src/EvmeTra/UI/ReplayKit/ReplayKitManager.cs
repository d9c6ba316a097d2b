/*
 * A singleton that persists across scenes and owns screen-recording settings. It keeps them in
 * PlayerPrefs as JSON under "ReplayKitSettings". Settings are loaded in OnCreate and, as a
 * fallback, lazily by the Settings getter. SaveReplayKitSettings writes them back. The manager
 * follows active-scene changes to stop and discard an auto-recording when MainScene loads. It also
 * stops capture on quit, and the J key starts a preview coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CytaVan.Common.UI;
using CytaVan.Common.Utils.Singleton;
using EvmeTra.UI.Menu.Popups;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;


namespace EvmeTra.UI.ReplayKit
{
	public class ReplayKitManager : DontDestroyMonoSingleton<ReplayKitManager>
	{
		[Serializable]
		public class ReplayKitSettings
		{
			/// <summary>
			/// Manual, broadcast, auto and off are exclusive modes. Setting any one to true clears
			/// the other three, while setting one to false clears only itself, so all four can end
			/// up false. A new object starts in manual mode with the microphone on.
			/// </summary>
			bool isManualRecord = true;

			public bool IsManualRecord
			{
				get {
					return isManualRecord;
				}
				// Json.NET fills these properties through their setters in JSON order. A saved
				// true flag therefore clears any flag read before it.
				set {
					isManualRecord = value;
					if(value) {
						isBroadcast = false;
						isAutoRecord = false;
						isTurnOffRecord = false;
					}
				}
			}


			bool isBroadcast;

			public bool IsBroadcast {
				get {
					return isBroadcast;
				}
				set {
					isBroadcast = value;
					if (value) {
						isManualRecord = false;
						isAutoRecord = false;
						isTurnOffRecord = false;
					}
				}
			}


			bool isAutoRecord;

			public bool IsAutoRecord {
				get {
					return isAutoRecord;
				}
				set {
					isAutoRecord = value;
					if (value) {
						isManualRecord = false;
						isBroadcast = false;
						isTurnOffRecord = false;
					}
				}
			}


			bool isTurnOffRecord;

			public bool IsTurnOffRecord {
				get {
					return isTurnOffRecord;
				}
				set {
					if (value) {
						isManualRecord = false;
						isBroadcast = false;
						isAutoRecord = false;
					}
					isTurnOffRecord = value;
				}
			}


			bool isRecordMicrophone = true;

			public bool IsRecordMicrophone {
				get {
					return isRecordMicrophone;
				}

				set {
					isRecordMicrophone = value;
				}
			}
		}

		ReplayKitSettings settings;

		/// <summary>
		/// Lazy fallback for reads that happen before OnCreate has loaded the settings.
		/// </summary>
		public ReplayKitSettings Settings {
			get {
				if (settings == null) {
					settings = LoadReplayKitSettings ();
				}
				return settings;
			}
		}

        public Action OnStartRecordingEvent;
        public Action OnStopRecordingEvent;
        public Action OnStartBroadcastingEvent;
        public Action OnStopBroadcastingEvent;
		public Action OnStartRecordingErrorEvent;

        bool isStartsRecording;
		public bool IsStartsRecording {
			get {
				return isStartsRecording;
			}
		}

		float maxWaitTime = 15f;

		public bool APIAvailable {
			get {
				return false;
			}
		}

		public bool BroadcastingAPIAvailable {
			get {
				return false;
			}
		}

		public bool IsRecording {
			get {
				return false;
			}
		}


		public bool IsBroadcasting {
			get {
				return false;
			}
		}

		protected override void OnCreate()
		{
			base.OnCreate ();
			settings = LoadReplayKitSettings();
		}


		/// <summary>
		/// Reads the key in LateUpdate each frame; pressing J starts the preview coroutine.
		/// </summary>
		void LateUpdate()
		{
			if(Input.GetKeyDown(KeyCode.J)) {
				Preview ();
			}
		}

		/// <summary>
		/// Subscribing here and unsubscribing in OnDisable keeps exactly one handler registered
		/// while the object is enabled.
		/// </summary>
		void OnEnable()
		{
			SceneManager.activeSceneChanged += OnSceneChanged;
		}

		void OnDisable()
		{
			SceneManager.activeSceneChanged -= OnSceneChanged;
		}

		void OnSceneChanged (Scene previous, Scene current)
		{
			// Reads the field directly rather than through Settings, so it relies on OnCreate
			// having loaded it.
			if(current.name == "MainScene" && settings.IsAutoRecord && IsRecording) {
				StopRecording ();
				Discard ();
			}
		}

		ReplayKitSettings LoadReplayKitSettings ()
		{
			ReplayKitSettings rks = null;

			// A missing key, or JSON that parses to null, falls back to a new default
			// ReplayKitSettings.
			if(PlayerPrefs.HasKey("ReplayKitSettings")) {
				rks = JsonConvert.DeserializeObject<ReplayKitSettings>(PlayerPrefs.GetString("ReplayKitSettings"));
			}

			if (rks == null) {
				rks = new ReplayKitSettings();
			}

			return rks;
		}

		/// <summary>
		/// Does nothing until settings exist; otherwise it overwrites the stored JSON with the
		/// current settings.
		/// </summary>
		public void SaveReplayKitSettings ()
		{
			if (settings == null) {
				return;
			}

			PlayerPrefs.SetString("ReplayKitSettings", JsonConvert.SerializeObject(settings));
		}

		public void StartRecording ()
		{
			
		}

		public void StopRecording ()
		{
			
		}

		public void Preview ()
		{
			StartCoroutine (preview());
		}

		IEnumerator preview ()
		{
			yield return null;	
		}

		public void Discard ()
		{
			
		}

		public void StartBroadcasting ()
		{
			
		}

		public void StopBroadcasting ()
		{
			
		}

		public void Stop()
		{
			if(IsRecording) {
				StopRecording();
			}
			if(IsBroadcasting) {
				StopBroadcasting();
			}
		}

		IEnumerator OnReplayKitStartRecording ()
		{
            isStartsRecording = true;
            if(OnStartRecordingErrorEvent != null)
            {
                OnStartRecordingErrorEvent();
            }
			isStartsRecording = false;

			yield return null;
		}

		IEnumerator OnReplayKitStartBroadcasting ()
		{
            isStartsRecording = true;
            if (OnStartRecordingErrorEvent != null)
            {
                OnStartRecordingErrorEvent();
            }
            isStartsRecording = false;
            yield break;
		}

		void ShowPending (bool state)
		{
			// A missing PopupPending registration is ignored.
			PopupPending popupPending = PopupManager.Instance.GetRegisteredPopup<PopupPending>();
			if(popupPending != null) {
				popupPending.gameObject.SetActive(state);
			}
		}

		void OnApplicationQuit()
		{
			Stop ();
		}
	}
}
