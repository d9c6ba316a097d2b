/*
 * Binds the replay recording settings screen to the ReplayKitManager singleton. On enable it
 * subscribes to the view's toggle, back and refresh events, and it shows the broadcast toggle only
 * when the broadcasting API is available. It also hides the options screen behind it, which
 * disable shows again before unsubscribing. Each toggle handler writes a setting, stops the
 * manager and refreshes the toggles, and Back saves the settings and hides the view.
 */
using UnityEngine;
using UnityEngine.UI;
using CytaVan.Common;
using CytaVan.Common.UI;
using CytaVan.Common.Utils.PlayFab;
using EvmeTra.UI.ReplayKit;

namespace EvmeTra.UI.Menu.ReplayKit
{
    public class ReplayKitController : UIController<ReplayKitView>
    {
        #region PROTECTED_AND_PRIVATE_METHODS

        protected override void _OnEnable()
        {
            base._OnEnable();
            View.OnToggleManualRecordClickEvent += OnToggleManualRecord;
            View.OnToggleBroadcastClickEvent += OnToggleBroadcast;
            View.OnToggleAutoRecordClickEvent += OnToggleAutoRecord;
            View.OnToggleTurnOffRecordClickEvent += OnToggleTurnOffRecord;
            View.OnToggleRecordMicrophoneClickEvent += OnToggleRecordMicrophone;
            View.OnBtnBackClickEvent += OnBtnBack;
            View.OnUpdateViewEvent += OnUpdateView;
            View.BroadcastToggle.gameObject.SetActive(ReplayKitManager.Instance.BroadcastingAPIAvailable);
            if (View.OptionsMainController != null)
            {
                View.OptionsMainController.View.gameObject.SetActive(false);
            }

            // Invoke by method name runs the first refresh after a short delay rather than during
            // enable.
            Invoke("OnUpdateView", 0.001f);
        }

        protected override void _OnDisable()
        {
            base._OnDisable();
            if (View.OptionsMainController != null)
            {
                View.OptionsMainController.View.gameObject.SetActive(true);
            }
            View.OnToggleManualRecordClickEvent -= OnToggleManualRecord;
            View.OnToggleBroadcastClickEvent -= OnToggleBroadcast;
            View.OnToggleAutoRecordClickEvent -= OnToggleAutoRecord;
            View.OnToggleTurnOffRecordClickEvent -= OnToggleTurnOffRecord;
            View.OnToggleRecordMicrophoneClickEvent -= OnToggleRecordMicrophone;
            View.OnBtnBackClickEvent -= OnBtnBack;
            View.OnUpdateViewEvent -= OnUpdateView;
        }

        /// <summary>
        /// Each mode handler sets only its own flag to true; the view is then refreshed from
        /// whatever the settings report.
        /// </summary>
        private void OnToggleManualRecord()
        {
            ReplayKitManager.Instance.Settings.IsManualRecord = true;
            ReplayKitManager.Instance.Stop();
            OnUpdateView();
        }

        private void OnToggleBroadcast()
        {
            ReplayKitManager.Instance.Settings.IsBroadcast = true;
            ReplayKitManager.Instance.Stop();
            OnUpdateView();
        }

        private void OnToggleAutoRecord()
        {
            ReplayKitManager.Instance.Settings.IsAutoRecord = true;
            ReplayKitManager.Instance.Stop();
            OnUpdateView();
        }

        private void OnToggleTurnOffRecord()
        {
            ReplayKitManager.Instance.Settings.IsTurnOffRecord = true;
            ReplayKitManager.Instance.Stop();
            OnUpdateView();
        }

        /// <summary>
        /// Unlike the mode handlers, the microphone option flips its current value.
        /// </summary>
        private void OnToggleRecordMicrophone()
        {
             ReplayKitManager.Instance.Settings.IsRecordMicrophone = !ReplayKitManager.Instance.Settings.IsRecordMicrophone;
            ReplayKitManager.Instance.Stop();
            OnUpdateView();
        }

        /// <summary>
        /// Copies each setting onto its toggle, then refreshes the record button on the menu HUD.
        /// The microphone toggle is on only when microphone recording is wanted and recording is
        /// not turned off. For example, microphone on with recording off shows as off, while the
        /// stored flag stays on.
        /// </summary>
        private void OnUpdateView()
        {
            View.ManualRecordToggle.IsOn = ReplayKitManager.Instance.Settings.IsManualRecord;
            View.BroadcastToggle.IsOn = ReplayKitManager.Instance.Settings.IsBroadcast;
            View.AutoRecordToggle.IsOn = ReplayKitManager.Instance.Settings.IsAutoRecord;
            View.RecordToggle.IsOn = ReplayKitManager.Instance.Settings.IsTurnOffRecord;
            var recordMicrophoneEnabled = ReplayKitManager.Instance.Settings.IsRecordMicrophone && !ReplayKitManager.Instance.Settings.IsTurnOffRecord;
            View.RecordMicrophoneToggle.IsOn = recordMicrophoneEnabled;
            View.MenuHUDController.View.UpdateBtnRecord();
        }

        /// <summary>
        /// Persists the settings before hiding the view.
        /// </summary>
        private void OnBtnBack()
        {
            ReplayKitManager.Instance.SaveReplayKitSettings();
            View.gameObject.SetActive(false);
        }

        #endregion PROTECTED_AND_PRIVATE_METHODS
    }
}
