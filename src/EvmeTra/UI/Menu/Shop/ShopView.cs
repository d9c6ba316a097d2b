/*
 * Buttons in the shop UI call the public click methods here, and each one invokes an Action field
 * that the shop controller fills with += on enable and empties with -= on disable. Show and hide
 * act on the view's own object instead. The remaining members are inspector-assigned references
 * with read-only getters, which the controller uses to switch sub-pages, toggles, the home page
 * and the background. The HUD reference alone can be found at run time.
 */
using System;
using CytaVan.Common.UI;
using CytaVan.UI.Menu.Shop;
using EvmeTra.UI.Menu.Home;
using EvmeTra.UI.Menu.MenuHud;
using UnityEngine;

namespace EvmeTra.UI.Menu.Shop
{
    /// <summary>
    /// Holds references to the shop's sub-pages and toggles, and forwards UI button clicks to the
    /// controller through the events below.
    /// </summary>
    public class ShopView : UIView
    {
        /// <summary>
        /// Each event is a plain delegate that the controller attaches on enable; the click methods
        /// invoke it only when something is attached.
        /// </summary>
        public Action OnShopBtnBackClickEvent;
        /// <summary>
        /// These are public delegate fields rather than events, so a plain = assignment anywhere
        /// would replace every attached handler; the controller only ever adds and removes with +=
        /// and -=.
        /// </summary>
        public Action OnShopBtnBlackMarketClickEvent;
        public Action OnShopBtnCurrencyClickEvent;
        public Action OnShopBtnBoostsClickEvent;
        public Action OnShopBtnCratesClickEvent;
        public Action OnShopBtnPacksClickEvent;
        public Action OnShopBtnNotEnoughMineralsEvent;
        public Action OnShopBtnUpdateMenuClickEvent;

        /// <summary>
        /// Both bottom bars may be left unassigned, and the controller null-checks each one before
        /// toggling it.
        /// </summary>
        public GameObject BottomBlackMarket;
        public GameObject BottomDefault;

        [SerializeField]
        private BackgroundView _backgroundCanvas;
        /// <summary>
        /// The controller calls its common show on enable, and its hide-all on disable when a
        /// previous page is recorded.
        /// </summary>
        public BackgroundView BackgroundCanvas {
            get {
                return _backgroundCanvas;
            }
        }

        [SerializeField]
        private EvmeTra.UI.Menu.Home.HomeController _homeController;
        /// <summary>
        /// The controller deactivates home while the shop is open and reactivates it on disable
        /// when no previous page was recorded.
        /// </summary>
        public EvmeTra.UI.Menu.Home.HomeController HomeController {
            get {
                return _homeController;
            }
        }

        [SerializeField]
        private StoreMainPageController _storeMainPageController;
        /// <summary>
        /// Back without a previous page activates this page and copies the black market countdown
        /// into it.
        /// </summary>
        public StoreMainPageController StoreMainPageController {
            get {
                return _storeMainPageController;
            }
        }

        /// <summary>
        /// Falls back to a scene-wide search once if the reference was not assigned, then caches
        /// the result.
        /// </summary>
        [SerializeField]
        private MenuHUDController _menuHUDController;
        public MenuHUDController MenuHUDController {
            get {
                // Unity's overloaded equality counts a destroyed component as null, so it is
                // searched for again; if the search finds nothing, the field stays null and the
                // next read searches again.
                if (_menuHUDController == null) {
                    _menuHUDController = FindObjectOfType<MenuHUDController>();
                }
                return _menuHUDController;
            }
        }

        [SerializeField]
        private BlackMarketController _blackMarketController;
        /// <summary>
        /// Each Show handler turns on exactly one of these five sub-page controllers, after hiding
        /// them all.
        /// </summary>
        public BlackMarketController BlackMarketController {
            get {
                return _blackMarketController;
            }
        }

        [SerializeField]
        private CurrencyController _currencyController;
        public CurrencyController CurrencyController {
            get {
                return _currencyController;
            }
        }

        [SerializeField]
        private BoostsController _boostsController;
        public BoostsController BoostsController {
            get {
                return _boostsController;
            }
        }

        [SerializeField]
        private CratesController _cratesController;
        public CratesController CratesController {
            get {
                return _cratesController;
            }
        }

        [SerializeField]
        private PacksController _packsController;
        public PacksController PacksController {
            get {
                return _packsController;
            }
        }

        [SerializeField]
        private ToggleButton _blackMarketButton;
        /// <summary>
        /// In tournament mode the controller hides this toggle and the boosts toggle.
        /// </summary>
        public ToggleButton BlackMarketButton {
            get {
                return _blackMarketButton;
            }
        }

        [SerializeField]
        private ToggleButton _currencyButton;
        public ToggleButton CurrencyButton {
            get {
                return _currencyButton;
            }
        }

        [SerializeField]
        private ToggleButton _boostsButton;
        public ToggleButton BoostsButton {
            get {
                return _boostsButton;
            }
        }

        [SerializeField]
        private ToggleButton _cratesButton;
        public ToggleButton CratesButton {
            get {
                return _cratesButton;
            }
        }

        [SerializeField]
        private ToggleButton _packsButton;
        public ToggleButton PacksButton {
            get {
                return _packsButton;
            }
        }

        [SerializeField]
        private PopupNotEnoughCurrencyController _popupNotEnoughCurrencyController;
        /// <summary>
        /// Opened by the not-enough-minerals handler.
        /// </summary>
        public PopupNotEnoughCurrencyController PopupNotEnoughCurrencyController {
            get {
                return _popupNotEnoughCurrencyController;
            }
        }

        public void OnShopBtnBackClick()
        {
            // Without the check, a click while the controller is disabled and its handler detached
            // would throw a NullReferenceException; with it, the click does nothing.
            if (OnShopBtnBackClickEvent != null)
            {
                OnShopBtnBackClickEvent();
            }
        }

        /// <summary>
        /// Show and hide toggle the view's object directly, which runs the controller's enable and
        /// disable logic.
        /// </summary>
        public void OnShopBtnShowClick()
        {
            gameObject.SetActive(true);
        }

        public void OnShopBtnHideClick()
        {
            // This does not go through the back handler, so the recorded previous page is neither
            // reactivated nor cleared here.
            gameObject.SetActive(false);
        }

        public void OnShopBtnBlackMarketClick()
        {
            // Selecting the black market also turns on the black market bottom bar, while the
            // other four tabs use the default bar.
            if (OnShopBtnBlackMarketClickEvent != null)
            {
                OnShopBtnBlackMarketClickEvent();
            }
        }

        public void OnShopBtnCurrencyClick()
        {
            if (OnShopBtnCurrencyClickEvent != null)
            {
                OnShopBtnCurrencyClickEvent();
            }
        }

        public void OnShopBtnBoostsClick()
        {
            if (OnShopBtnBoostsClickEvent != null)
            {
                OnShopBtnBoostsClickEvent();
            }
        }

        public void OnShopBtnCratesClick()
        {
            if (OnShopBtnCratesClickEvent != null)
            {
                OnShopBtnCratesClickEvent();
            }
        }

        public void OnShopBtnPacksClick()
        {
            if (OnShopBtnPacksClickEvent != null)
            {
                OnShopBtnPacksClickEvent();
            }
        }

        public void OnShopBtnNotEnoughMinerals()
        {
            if (OnShopBtnNotEnoughMineralsEvent != null)
            {
                // The popup opens with a fixed amount, not one passed from the click.
                OnShopBtnNotEnoughMineralsEvent();
            }
        }

        public void OnShopBtnUpdateMenuClick()
        {
            // The handler refreshes the HUD's currency and player info and resolves the HUD
            // through the lazy lookup above.
            if (OnShopBtnUpdateMenuClickEvent != null)
            {
                OnShopBtnUpdateMenuClickEvent();
            }
        }
    }
}
