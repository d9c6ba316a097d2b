/*
 * Holds inspector references to the options sub-controllers, the background, the home screen and
 * the ReplayKit controller, and exposes them read-only. The back button is forwarded to
 * OnBtnBackClickEvent when a handler is set.
 */
using System;
using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;
using CytaVan.Common.UI;
using EvmeTra.UI.Menu;
using EvmeTra.UI.Menu.Home;
using EvmeTra.UI.Menu.Shop;
using EvmeTra.UI.Menu.ReplayKit;

namespace EvmeTra.UI.Options
{
    public class OptionsView : CytaVan.Common.UI.UIView
    {
        [SerializeField]
        private BackgroundView _backgroundCanvas;
        [SerializeField]
        private HomeController _homeController;
        [SerializeField]
        private OptionsMainController optionsMainController;
        [SerializeField]
        private OptionsControlsController optionsControlsController;
        [SerializeField]
        private OptionsSoundAndDisplayController optionsSoundAndDisplayController;
        [SerializeField]
        private OptionsInfoController optionsInfoController;
        [SerializeField]
        private OptionsLanguageController optionsLanguageController;
        [SerializeField]
        private ReplayKitController replayKitController;

        /// <summary>
        /// Raised by OnBtnBackClick. With no handler, the click does nothing.
        /// </summary>
        public Action OnBtnBackClickEvent;

        /// <summary>
        /// Read-only access to the serialized references, for code that switches between option
        /// screens.
        /// </summary>
        public BackgroundView BackgroundCanvas { get { return _backgroundCanvas; } }

        public HomeController HomeController { get { return _homeController; } }
        public OptionsMainController OptionsMainController { get { return optionsMainController; } }
        public OptionsControlsController OptionsControlsController { get { return optionsControlsController; } }

        public OptionsSoundAndDisplayController OptionsSoundAndDisplayController { get { return optionsSoundAndDisplayController; } }

        public OptionsInfoController OptionsInfoController { get { return optionsInfoController; } }

        public OptionsLanguageController OptionsLanguageController { get { return optionsLanguageController; } }
        public ReplayKitController ReplayKitController { get { return replayKitController; } }

        /// <summary>
        /// Invokes the back handler only when one is assigned.
        /// </summary>
        public void OnBtnBackClick()
        {
            if (OnBtnBackClickEvent != null)
            {
                OnBtnBackClickEvent();
            }
        }
    }
}
