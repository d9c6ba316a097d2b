/*
 * View for the main options panel. It keeps Inspector references to the restore-purchases and
 * ReplayKit buttons, the parent OptionsController, a player profile controller, the notification
 * toggle and the scene connection used for loading screens, and exposes each one read-only. Each
 * button hook raises its matching event when a handler is attached and otherwise does nothing.
 * OptionsMainController attaches every handler while enabled and removes them when disabled, so
 * clicks then have no effect unless other code has subscribed.
 */
using CytaVan.Common.UI;
using UnityEngine;
using UnityEngine.UI;
using EvmeTra.UI.Menu.PlayerProfile;

namespace EvmeTra.UI.Options
{
    public class OptionsMainView : UIView
    {
        [SerializeField]
        private Button btnRestorePurchases;

        [SerializeField]
        private Button btnReplayKit;

        /// <summary>
        /// Parent options controller; OptionsMainController reaches every sub-page and the overall
        /// back action through its view.
        /// </summary>
        [SerializeField]
        private OptionsController optionsController;

        [SerializeField]
        private PlayerProfileController playerProfileController;

        /// <summary>
        /// Notification toggle. OptionsMainController loads its state from PlayerPrefs on each
        /// enable, and its OnToggleButtonClick event carries the new state.
        /// </summary>
        [SerializeField]
        private ToggleButton notification;

        /// <summary>
        /// Used by OptionsMainController to show a loading screen and wait on it before loading the
        /// tutorial scene.
        /// </summary>
        [SerializeField]MainSceneConnection mainSceneConnection;

        public Button BtnRestorePurchases
        {
            get
            {
                return btnRestorePurchases;
            }
        }

        public Button BtnReplayKit
        {
            get
            {
                return btnReplayKit;
            }
        }

        public OptionsController OptionsController
        {
            get
            {
                return optionsController;
            }
        }

        public PlayerProfileController PlayerProfileController
        {
            get
            {
                return playerProfileController;
            }
        }

        public ToggleButton Notification
        {
            get
            {
                return notification;
            }
        }

        public MainSceneConnection MainSceneConnection { get => mainSceneConnection; }

        public System.Action OnBtnOptionsSoundAndDisplayClickEvent;
        /// <summary>
        /// Pattern for every hook below: check for a subscriber, then invoke it. With a null event
        /// the click is dropped silently.
        /// </summary>
        public void OnBtnOptionsSoundAndDisplayClick()
        {
            if (this.OnBtnOptionsSoundAndDisplayClickEvent != null)
            {
                this.OnBtnOptionsSoundAndDisplayClickEvent();
            }
        }

        public System.Action OnBtnOptionsControlClickEvent;
        public void OnBtnOptionsControlClick()
        {
            if (this.OnBtnOptionsControlClickEvent != null)
            {
                this.OnBtnOptionsControlClickEvent();
            }
        }

        public System.Action OnBtnOptionsInfoClickEvent;
        public void OnBtnOptionsInfoClick()
        {
            if (this.OnBtnOptionsInfoClickEvent != null)
            {
                this.OnBtnOptionsInfoClickEvent();
            }
        }

        public System.Action OnBtnOptionsLanguageClickEvent;
        public void OnBtnOptionsLanguageClick()
        {
            if (this.OnBtnOptionsLanguageClickEvent != null)
            {
                this.OnBtnOptionsLanguageClickEvent();
            }
        }

        public System.Action OnBtnRestorePurchasesClickEvent;
        public void OnBtnRestorePurchasesClick()
        {
            if (this.OnBtnRestorePurchasesClickEvent != null)
            {
                this.OnBtnRestorePurchasesClickEvent();
            }
        }

        public System.Action OnBtnCustomerClickEvent;
        public void OnBtnCustomerClick()
        {
            if (this.OnBtnCustomerClickEvent != null)
            {
                this.OnBtnCustomerClickEvent();
            }
        }

        public System.Action OnBtnBackClickEvent;
        /// <summary>
        /// OptionsMainController routes back to the parent OptionsController instead of closing
        /// this panel itself.
        /// </summary>
        public void OnBtnBackClick()
        {
            if (this.OnBtnBackClickEvent != null)
            {
                this.OnBtnBackClickEvent();
            }
        }

        public System.Action OnBtnTutorClickEvent;
        public void OnBtnTutorClick()
        {
            if (this.OnBtnTutorClickEvent != null)
            {
                this.OnBtnTutorClickEvent();
            }
        }

        public System.Action OnBtnReplayKitClickEvent;
        public void OnBtnReplayKitClick()
        {
            if (this.OnBtnReplayKitClickEvent != null)
            {
                this.OnBtnReplayKitClickEvent();
            }
        }
        public System.Action OnBtnTermOfUsetClickEvent;
        public void OnBtnTermOfUsetClick()
        {
            if (this.OnBtnTermOfUsetClickEvent != null)
            {
                this.OnBtnTermOfUsetClickEvent();
            }
        }


    }
}
