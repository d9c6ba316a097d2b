/*
 * Exposes the match lobby's mode labels, bottom buttons and links to neighbouring controllers, and
 * turns button clicks into the OnBtnBackClickEvent and OnBtnStartClickEvent callbacks that a
 * controller assigns. Back is guarded by a quit-lobby confirmation popup.
 */
using System;
using CytaVan.Common.UI;
using EvmeTra.UI.Menu.Equipment.Armor;
using EvmeTra.UI.Menu.MenuHud;
using EvmeTra.UI.Menu.Home;
using UnityEngine.UI;
using UnityEngine;
using EvmeTra.UI.Popups;

namespace EvmeTra.UI.Menu.MatchLobby {
    public class MatchLobbyView : UIView {
        public Action OnBtnBackClickEvent;
        public Action OnBtnStartClickEvent;

        public Text globalModeText;
        public Text gameModeText;

        [Header("Bottom buttons")]
        public GameObject btnWaiting;
        public GameObject btnStart;

        [Space(10)]

        [SerializeField]
        private HomeController _homeController;

        public HomeController HomeController {
            get {
                return _homeController;
            }
        }

        [SerializeField]
        private MenuHUDController _menuHUDController;

        public MenuHUDController MenuHUDController {
            get {
                return _menuHUDController;
            }
        }

        [SerializeField]
        private BackgroundView _backgroundCanvas;

        public BackgroundView BackgroundCanvas {
            get {
                return _backgroundCanvas;
            }
        }

        /// <summary>
        /// The first press opens the quit popup and passes this same method as its callback. The
        /// event fires only when the method runs while the popup is already active, or when no
        /// popup is registered. If the popup deactivated itself before calling back, it would
        /// simply be shown again.
        /// </summary>
        public void OnBtnBackClick() {
            PopupQuitLobbyView popupQuitLobbyView = PopupManager.Instance.GetRegisteredPopup<PopupQuitLobbyView>();
            if (popupQuitLobbyView != null && popupQuitLobbyView.gameObject.activeSelf == false) {
                popupQuitLobbyView.Show(OnBtnBackClick);
            }
            else {
                if (OnBtnBackClickEvent != null) {
                    OnBtnBackClickEvent();
                }
            }
        }

        /// <summary>
        /// Start has no confirmation step and forwards straight to the assigned handler, if any.
        /// </summary>
        public void OnBtnStartClick() {
            if (OnBtnStartClickEvent != null) {
                OnBtnStartClickEvent();
            }
        }
    }
}
