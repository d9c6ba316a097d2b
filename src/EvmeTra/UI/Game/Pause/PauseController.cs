/*
 * Runs the in-game pause screen. On enable it subscribes to the view's settings and record events
 * and to the ReplayKitManager singleton's start and stop events. It also sets the mode title from
 * the Photon room's "GameMode" property and syncs the record and broadcast buttons. On disable it
 * removes those same handlers. The record and broadcast buttons exist twice, once on the pause
 * view and once on the in-game settings view, and every visibility, icon or lock change here is
 * applied to both copies. One handler, OnBtnRecord, serves both kinds of button and picks
 * recording or broadcasting from Settings.IsBroadcast.
 */
using System.Collections;
using CytaVan.Common.UI;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Core;
using EvmeTra.UI.Game.Pause;
using EvmeTra.UI.ReplayKit;
using EvmeTra.UI.Popups;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Game.Pause
{
    public class PauseController : UIController<PauseView>
    {
        /// <summary>
        /// Optional backdrop that is shown while the pause screen is enabled and hidden on disable;
        /// it may be left unassigned, so each use checks for null.
        /// </summary>
        [SerializeField] private GameObject pauseBG;
        protected override void OnStart()
        {
		    base.OnStart();
            // Both settings-view buttons go to the same handler because OnBtnRecord reads
            // Settings.IsBroadcast to decide between recording and broadcasting. These listeners
            // are added once here rather than on each enable.
            View.SettingsController.View.BtnReplayKitRecord.GetComponent<Button>().onClick.AddListener(OnBtnRecord);
            View.SettingsController.View.BtnReplayKitBroadcast.GetComponent<Button>().onClick.AddListener(OnBtnRecord);

            View.UpdateTournamentInfo();
        }

        protected override void _OnEnable()
        {
            base._OnEnable();
            // Each subscription here has a matching removal in _OnDisable, so these handlers are
            // attached only while the screen is enabled.
            View.OnSettingsBtnClickEvent += OnBtnSettingsClick;
            View.OnBtnRecordClickEvent += OnBtnRecord;
            UpdatePreviewMap();
            if (pauseBG != null)
            {
                pauseBG.SetActive(true);
            }            
            DontDestroyMonoSingleton<ReplayKitManager>.Instance.OnStartBroadcastingEvent += OnStartBroadcasting;
            DontDestroyMonoSingleton<ReplayKitManager>.Instance.OnStopBroadcastingEvent += OnStopBroadcasting;
            DontDestroyMonoSingleton<ReplayKitManager>.Instance.OnStartRecordingEvent += OnStartRecording;
            DontDestroyMonoSingleton<ReplayKitManager>.Instance.OnStopRecordingEvent += OnStopRecording;
            // Runs after subscribing so the buttons and icons match the manager's current state
            // before any start or stop event arrives.
            UpdateBtnRecord();
        }
                
        /// <summary>
        /// Maps the room's "GameMode" property to a title key: "FFA" gives the deathmatch key and
        /// "TDM" the team deathmatch key. Any other value, no connection, no room or no
        /// LocalizationTextUI on ModeName leaves the key as it was.
        /// </summary>
        private void UpdatePreviewMap()
        {
            LocalizationTextUI text = View.ModeName.GetComponent<LocalizationTextUI>();
            if (PhotonNetwork.connected == false || PhotonNetwork.room == null || text == null)
            {
                return;
            }

            if ((string)PhotonNetwork.room.CustomProperties["GameMode"] == "FFA")
            {
                text.LocalizationKey = "mode_title_deathmatch";
            }
            else if ((string)PhotonNetwork.room.CustomProperties["GameMode"] == "TDM")
            {
                text.LocalizationKey = "mode_title_team_deathmatch";
            }
        }

        /// <summary>
        /// Hides all four buttons when the ReplayKit API is unavailable, recording is turned off,
        /// or auto-record is on. Otherwise it shows only the record pair or only the broadcast
        /// pair, depending on Settings.IsBroadcast, and sets their ON/OFF icons. Example:
        /// IsBroadcast true and IsBroadcasting false leaves the record buttons hidden and the
        /// broadcast buttons visible with the OFF icon.
        /// </summary>
        private void UpdateBtnRecord()
        {
            // A blockBtn coroutine stops if this GameObject is deactivated within its wait, which
            // would leave a Button disabled; re-enabling all four on each enable restores them.
            View.BtnReplayKitRecord.GetComponent<Button>().enabled = true;
            View.BtnReplayKitBroadcast.GetComponent<Button>().enabled = true;
            View.SettingsController.View.BtnReplayKitRecord.GetComponent<Button>().enabled = true;
            View.SettingsController.View.BtnReplayKitBroadcast.GetComponent<Button>().enabled = true;
            if (DontDestroyMonoSingleton<ReplayKitManager>.Instance.APIAvailable == false ||
                DontDestroyMonoSingleton<ReplayKitManager>.Instance.Settings.IsTurnOffRecord == true ||
                DontDestroyMonoSingleton<ReplayKitManager>.Instance.Settings.IsAutoRecord == true)
            {
                View.BtnReplayKitRecord.gameObject.SetActive(false);
                View.BtnReplayKitBroadcast.gameObject.SetActive(false);
                View.SettingsController.View.BtnReplayKitRecord.gameObject.SetActive(false);
                View.SettingsController.View.BtnReplayKitBroadcast.gameObject.SetActive(false);
            }
            else
            {
                View.BtnReplayKitRecord.gameObject.SetActive(!DontDestroyMonoSingleton<ReplayKitManager>.Instance.Settings.IsBroadcast);
                View.BtnReplayKitBroadcast.gameObject.SetActive(DontDestroyMonoSingleton<ReplayKitManager>.Instance.Settings.IsBroadcast);
                View.BtnReplayKitRecord.IconOFF.SetActive(!DontDestroyMonoSingleton<ReplayKitManager>.Instance.IsRecording);
                View.BtnReplayKitRecord.IconON.SetActive(DontDestroyMonoSingleton<ReplayKitManager>.Instance.IsRecording);
                View.BtnReplayKitBroadcast.IconOFF.SetActive(!DontDestroyMonoSingleton<ReplayKitManager>.Instance.IsBroadcasting);
                View.BtnReplayKitBroadcast.IconON.SetActive(DontDestroyMonoSingleton<ReplayKitManager>.Instance.IsBroadcasting);

                View.SettingsController.View.BtnReplayKitRecord.gameObject.SetActive(!DontDestroyMonoSingleton<ReplayKitManager>.Instance.Settings.IsBroadcast);
                View.SettingsController.View.BtnReplayKitBroadcast.gameObject.SetActive(DontDestroyMonoSingleton<ReplayKitManager>.Instance.Settings.IsBroadcast);
                View.SettingsController.View.BtnReplayKitRecord.IconOFF.SetActive(!DontDestroyMonoSingleton<ReplayKitManager>.Instance.IsRecording);
                View.SettingsController.View.BtnReplayKitRecord.IconON.SetActive(DontDestroyMonoSingleton<ReplayKitManager>.Instance.IsRecording);
                View.SettingsController.View.BtnReplayKitBroadcast.IconOFF.SetActive(!DontDestroyMonoSingleton<ReplayKitManager>.Instance.IsBroadcasting);
                View.SettingsController.View.BtnReplayKitBroadcast.IconON.SetActive(DontDestroyMonoSingleton<ReplayKitManager>.Instance.IsBroadcasting);
            }
        }

        public void ShowPopupConfirm()
        {
            // Does nothing if PopupManager has no PopupConfirmView registered.
            PopupConfirmView popup = DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupConfirmView>();
            if (popup != null)
            {
                popup.gameObject.SetActive(true);
            }
        }
        protected override void _OnDisable()
        {
            base._OnDisable();
            // Removes exactly the handlers added in _OnEnable.
            View.OnSettingsBtnClickEvent -= OnBtnSettingsClick;
            View.OnBtnRecordClickEvent -= OnBtnRecord;
            if (pauseBG != null)
            {
                pauseBG.SetActive(false);
            }
            DontDestroyMonoSingleton<ReplayKitManager>.Instance.OnStartBroadcastingEvent -= OnStartBroadcasting;
            DontDestroyMonoSingleton<ReplayKitManager>.Instance.OnStopBroadcastingEvent -= OnStopBroadcasting;
            DontDestroyMonoSingleton<ReplayKitManager>.Instance.OnStartRecordingEvent -= OnStartRecording;
            DontDestroyMonoSingleton<ReplayKitManager>.Instance.OnStopRecordingEvent -= OnStopRecording;
        }

        private void OnBtnSettingsClick()
        {
            // Passes the pause page as the settings screen's previous page before activating
            // settings.
            View.SettingsController.SetPreviousPage(gameObject);
            View.SettingsController.gameObject.SetActive(true);
        }
        /// <summary>
        /// The four start/stop handlers only flip the ON/OFF icons on both copies; whether a button
        /// is shown at all is decided only in UpdateBtnRecord.
        /// </summary>
        private void OnStartBroadcasting()
        {
            View.BtnReplayKitBroadcast.IconOFF.SetActive(false);
            View.BtnReplayKitBroadcast.IconON.SetActive(true);
            View.SettingsController.View.BtnReplayKitBroadcast.IconOFF.SetActive(false);
            View.SettingsController.View.BtnReplayKitBroadcast.IconON.SetActive(true);
        }
        private void OnStopBroadcasting()
        {
            View.BtnReplayKitBroadcast.IconOFF.SetActive(true);
            View.BtnReplayKitBroadcast.IconON.SetActive(false);
            View.SettingsController.View.BtnReplayKitBroadcast.IconOFF.SetActive(true);
            View.SettingsController.View.BtnReplayKitBroadcast.IconON.SetActive(false);
        }
        private void OnStartRecording()
        {
            View.BtnReplayKitRecord.IconOFF.SetActive(false);
            View.BtnReplayKitRecord.IconON.SetActive(true);
            View.SettingsController.View.BtnReplayKitRecord.IconOFF.SetActive(false);
            View.SettingsController.View.BtnReplayKitRecord.IconON.SetActive(true);
        }
        private void OnStopRecording()
        {
            View.BtnReplayKitRecord.IconOFF.SetActive(true);
            View.BtnReplayKitRecord.IconON.SetActive(false);
            View.SettingsController.View.BtnReplayKitRecord.IconOFF.SetActive(true);
            View.SettingsController.View.BtnReplayKitRecord.IconON.SetActive(false);
        }
        /// <summary>
        /// Toggles the active mode. In record mode, a running recording is stopped and Preview is
        /// called, and otherwise recording starts. In broadcast mode, broadcasting is toggled.
        /// </summary>
        private void OnBtnRecord()
        {
            if (DontDestroyMonoSingleton<ReplayKitManager>.Instance.Settings.IsBroadcast == false)
            {
                // The two-second lock is applied only while the pause view is active in the
                // hierarchy. A click from the settings copy while the pause view is hidden runs
                // the action with no lock.
                if (View.gameObject.activeInHierarchy == true)
                {
                    Button btn = View.BtnReplayKitRecord.GetComponent<Button>();
                    StartCoroutine(blockBtn(btn, 2f));

                    btn = View.SettingsController.View.BtnReplayKitRecord.GetComponent<Button>();
                    StartCoroutine(blockBtn(btn, 2f));
                }
                if (DontDestroyMonoSingleton<ReplayKitManager>.Instance.IsRecording)
                {
                    // Preview is called right after StopRecording, so every stop triggered from
                    // this button is followed by a preview.
                    DontDestroyMonoSingleton<ReplayKitManager>.Instance.StopRecording();

                    DontDestroyMonoSingleton<ReplayKitManager>.Instance.Preview();
                }
                else
                {

                    DontDestroyMonoSingleton<ReplayKitManager>.Instance.StartRecording();
                }
            }
            else if(DontDestroyMonoSingleton<ReplayKitManager>.Instance.Settings.IsBroadcast ==true)
            {
                if (View.gameObject.activeInHierarchy == true)
                {
                    Button btn = View.BtnReplayKitBroadcast.GetComponent<Button>();
                    StartCoroutine(blockBtn(btn, 2f));

                    btn = View.SettingsController.View.BtnReplayKitBroadcast.GetComponent<Button>();
                    StartCoroutine(blockBtn(btn, 2f));
                }
                if (DontDestroyMonoSingleton<ReplayKitManager>.Instance.IsBroadcasting)
                {
                    DontDestroyMonoSingleton<ReplayKitManager>.Instance.StopBroadcasting();
                }
                else
                {
                    DontDestroyMonoSingleton<ReplayKitManager>.Instance.StartBroadcasting();
                }
            }
        }

        /// <summary>
        /// Disables the Button component, not its GameObject, so the button stays visible but
        /// ignores clicks for time seconds and is then re-enabled.
        /// </summary>
        private IEnumerator blockBtn(Button btn, float time)
        {
            btn.enabled = false;
            yield return new WaitForSeconds(time);
            btn.enabled = true;
        }
    }
}
