/*
 * Runs the in-game HUD: it exposes three gameplay timers, opens the room menu's pause screen on
 * Escape, and shows a recording indicator while ReplayKitManager is recording or broadcasting. The
 * indicator is set from the current state on enable and then kept up to date through the manager's
 * events. Those events are unsubscribed on disable, when the two energy timers are also stopped
 * and reset.
 */
using CytaVan.Common.UI;
using CytaVan.Common.Utils.Singleton;
using EvmeTra;
using EvmeTra.UI.ReplayKit;
using UnityEngine;

namespace EvmeTra.UI.Game.GamePlayHUD
{
    public class GamePlayHUDController : UIController<GamePlayHUDView>
    {
        [SerializeField]
        GameplayTimer grenadeTimer;
        [SerializeField]
        GameplayTimer energyTimer;
        [SerializeField]
        GameplayTimer energyCooldownTimer;
        public GameplayTimer GrenadeTimer { get => grenadeTimer; }
        public GameplayTimer EnergyCooldownTimer { get => energyCooldownTimer; }
        public GameplayTimer EnergyTimer { get => energyTimer; }

        bl_RoomMenu m_roomMenu;

        protected override void OnStart()
        {
            base.OnStart();
                // Without a game manager, m_roomMenu stays null and Escape does nothing.
                if( bl_UtilityHelper.GetGameManager!= null)
                m_roomMenu = bl_UtilityHelper.GetGameManager.GetComponent<bl_RoomMenu>();
        }

        protected virtual void LateUpdate()
        {
            if (m_roomMenu != null && Input.GetKeyDown(KeyCode.Escape))
            {
                m_roomMenu.ShowPause();
            }
        }

        protected override void _OnEnable()
        {
            base._OnEnable();

            // Reading the state here covers a recording that began while the HUD was disabled and
            // not listening.
            bool recordingOrBroadcasting = DontDestroyMonoSingleton<ReplayKitManager>.Instance.IsRecording || DontDestroyMonoSingleton<ReplayKitManager>.Instance.IsBroadcasting;
            View.ReplayKitIndicator.SetActive(recordingOrBroadcasting);

            // Broadcast and recording events share handlers, so a stop of either one hides the
            // indicator whatever the state of the other.
            DontDestroyMonoSingleton<ReplayKitManager>.Instance.OnStartBroadcastingEvent += OnStartRecording;
            DontDestroyMonoSingleton<ReplayKitManager>.Instance.OnStopBroadcastingEvent += OnStopRecording;

            DontDestroyMonoSingleton<ReplayKitManager>.Instance.OnStartRecordingEvent += OnStartRecording;
            DontDestroyMonoSingleton<ReplayKitManager>.Instance.OnStopRecordingEvent += OnStopRecording;
        }

        protected override void _OnDisable()
        {
            base._OnDisable();

            DontDestroyMonoSingleton<ReplayKitManager>.Instance.OnStartBroadcastingEvent -= OnStartRecording;
            DontDestroyMonoSingleton<ReplayKitManager>.Instance.OnStopBroadcastingEvent -= OnStopRecording;

            DontDestroyMonoSingleton<ReplayKitManager>.Instance.OnStartRecordingEvent -= OnStartRecording;
            DontDestroyMonoSingleton<ReplayKitManager>.Instance.OnStopRecordingEvent -= OnStopRecording;

            // Stop(true) hides each timer and zeroes its time; the grenade timer is left as it is.
            EnergyTimer.Stop(true);
            EnergyCooldownTimer.Stop(true);
        }

        private void OnStartRecording()
        {
            View.ReplayKitIndicator.SetActive(true);
        }

        private void OnStopRecording()
        {
            View.ReplayKitIndicator.SetActive(false);
        }
    }
}
