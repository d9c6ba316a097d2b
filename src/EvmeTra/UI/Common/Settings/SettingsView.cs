/*
 * View for the settings screen. It exposes the two ReplayKit buttons and the options controls
 * controller, finds the pause controller on demand, and forwards back-button clicks to
 * OnBackBtnClickEvent, which SettingsController subscribes to while enabled. Four parameterless
 * methods switch auto attack and auto aim directly in the app model's input settings.
 */
using CytaVan.Common.UI;
using CytaVan.Common.Utils.Singleton;
using EvmeTra.App;
using EvmeTra.UI.Game.Pause;
using EvmeTra.UI.Menu.ReplayKit;
using EvmeTra.UI.Options;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Common.Settings
{
    public class SettingsView : UIView
    {
        [SerializeField]
        private ReplayKitInfo btnBroadcast;
        [SerializeField]
        private ReplayKitInfo btnRecord;
        [SerializeField]
        private OptionsControlsController optionsControlsController;

        private PauseController pauseController;

        public Action OnBackBtnClickEvent;

        public ReplayKitInfo BtnReplayKitBroadcast { get { return btnBroadcast; } }
        public ReplayKitInfo BtnReplayKitRecord { get { return btnRecord; } }

        public OptionsControlsController OptionsControlsController { get { return optionsControlsController; } }

        /// <summary>
        /// Searched for lazily and cached. While no PauseController is found, the search repeats on
        /// every access and the property returns null.
        /// </summary>
        public PauseController PauseController { get
            {
                if (pauseController == null)
                {
                    pauseController = FindObjectOfType<PauseController>();
                }

                return pauseController;
            }
        }

        /// <summary>
        /// Does nothing when no listener is attached, for example while SettingsController is
        /// disabled.
        /// </summary>
        public void OnBackBtnClick()
        {
            if (OnBackBtnClickEvent != null)
            {
                OnBackBtnClickEvent();
            }
        }

        /// <summary>
        /// Each of these writes straight to the shared model, so the change applies at once with no
        /// separate save step here.
        /// </summary>
        public void AutoAttack_On()
        {
            DontDestroyMonoSingleton<AppController>.Instance.Model.InputSettings.AutoAttack = true;
        }

        public void AutoAttack_Off()
        {
            DontDestroyMonoSingleton<AppController>.Instance.Model.InputSettings.AutoAttack = false;
        }

        public void AutoAim_On()
        {
            DontDestroyMonoSingleton<AppController>.Instance.Model.InputSettings.AutoAim = true;
        }

        public void AutoAim_Off()
        {
            DontDestroyMonoSingleton<AppController>.Instance.Model.InputSettings.AutoAim = false;
        }
    }
}
