/*
 * Runs tab switching and navigation for the shop screen. On enable it attaches handlers to the
 * view's button events, hides the home screen, shows the common background, and hides the boosts
 * and black market tabs in tournament mode. On disable it detaches the handlers and either shows
 * the home screen again or, when a previous page is set, hides the background. Each tab handler
 * first clears every panel, toggle and bottom bar, then turns on its own panel, toggle and bottom
 * bar.
 */
using CytaVan.Common.UI;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;
using EvmeTra.App;
using UnityEngine;

namespace EvmeTra.UI.Menu.Shop
{
    public class ShopController : UIController<ShopView>
    {
        /// <summary>
        /// Fetched from PlayFabManager on each enable while it is still null, and reused once it
        /// has been found.
        /// </summary>
        private PlayerSettingsData PlayerSettings;

        /// <summary>
        /// The page that the back button returns to. When it is null, back opens the store main
        /// page and disabling shows the home screen.
        /// </summary>
        private GameObject previousPage;
        public GameObject PreviousPage { get => previousPage; set => previousPage = value; }

        protected override void OnCreate()
        {
            base.OnCreate();
        }

        protected override void OnStart()
        {
            base.OnStart();
        }

        protected override void _OnEnable()
        {
            base._OnEnable();

            View.OnShopBtnBackClickEvent += OnShopBackBtn;
            View.OnShopBtnBlackMarketClickEvent += ShowBlackMarket;
            View.OnShopBtnCurrencyClickEvent += ShowCurrency;
            View.OnShopBtnBoostsClickEvent += ShowBoosts;
            View.OnShopBtnCratesClickEvent += ShowCrates;
            View.OnShopBtnPacksClickEvent += ShowPacks;
            View.OnShopBtnNotEnoughMineralsEvent += ShowNotEnoughMineralsPopup;
            View.OnShopBtnUpdateMenuClickEvent += UpdateMenu;

            View.HomeController.gameObject.SetActive(false);
            View.BackgroundCanvas.OnBtnCommonShowClickEvent();
            
            if (PlayerSettings == null)
                PlayerSettings = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;

            // Missing player settings count as non-tournament, so both tabs stay visible.
            bool TournamentMode = PlayerSettings != null && PlayerSettings.Tournament.TournamentMode;
            View.BoostsButton.gameObject.SetActive(!TournamentMode);
            View.BlackMarketButton.gameObject.SetActive(!TournamentMode);
        }

        protected override void _OnDisable()
        {
            base._OnDisable();

            View.OnShopBtnBackClickEvent -= OnShopBackBtn;
            View.OnShopBtnBlackMarketClickEvent -= ShowBlackMarket;
            View.OnShopBtnCurrencyClickEvent -= ShowCurrency;
            View.OnShopBtnBoostsClickEvent -= ShowBoosts;
            View.OnShopBtnCratesClickEvent -= ShowCrates;
            View.OnShopBtnPacksClickEvent -= ShowPacks;
            View.OnShopBtnNotEnoughMineralsEvent -= ShowNotEnoughMineralsPopup;
            View.OnShopBtnUpdateMenuClickEvent -= UpdateMenu;

            // OnShopBackBtn deactivates this object before it clears previousPage, so disable
            // handling caused by that deactivation still sees the previous page.
            if (previousPage == null)
            {
                View.HomeController.gameObject.SetActive(true);
            }
            else
            {
                View.BackgroundCanvas.OnHideAllClick();
            }
        }

        /// <summary>
        /// With no previous page, back reopens the store main page and copies the black market's
        /// countdown text and time to it, so both views show the same remaining time.
        /// </summary>
        private void OnShopBackBtn()
        {
            gameObject.SetActive(false);

            if (previousPage != null)
            {
                previousPage.SetActive(true);
                // Cleared so that a later visit opened without a previous page returns to the
                // store main page.
                previousPage = null;
            }
            else
            {
                View.StoreMainPageController.gameObject.SetActive(true);
                View.StoreMainPageController.View.TimeTextRemain.text = View.BlackMarketController.View.TimeTextRemain.text;
                View.StoreMainPageController.View.TimeRemain = View.BlackMarketController.View.TimeRemain;
            }
        }

        /// <summary>
        /// Resets every panel, toggle and bottom bar, so each Show method ends with exactly one
        /// active tab. The bottom bars are optional, which is why they are null-checked.
        /// </summary>
        private void HideAllControllers()
        {
            View.BlackMarketController.gameObject.SetActive(false);
            View.CurrencyController.gameObject.SetActive(false);
            View.BoostsController.gameObject.SetActive(false);
            View.CratesController.gameObject.SetActive(false);
            View.PacksController.gameObject.SetActive(false);

            if (View.BottomBlackMarket != null)
                View.BottomBlackMarket.SetActive(false);

            if (View.BottomDefault != null)
                View.BottomDefault.SetActive(false);

            View.BlackMarketButton.IsOn = false;
            View.CurrencyButton.IsOn = false;
            View.BoostsButton.IsOn = false;
            View.CratesButton.IsOn = false;
            View.PacksButton.IsOn = false;
        }

        /// <summary>
        /// The black market tab uses its own bottom bar, while the other four tabs share
        /// BottomDefault.
        /// </summary>
        private void ShowBlackMarket()
        {
            HideAllControllers();
            View.BlackMarketController.gameObject.SetActive(true);
            View.BlackMarketButton.IsOn = true;
            if (View.BottomBlackMarket != null)
                View.BottomBlackMarket.SetActive(true);
        }

        private void ShowCurrency()
        {
            HideAllControllers();
            View.CurrencyController.gameObject.SetActive(true);
            View.CurrencyButton.IsOn = true;
            if (View.BottomDefault != null)
                View.BottomDefault.SetActive(true);
        }

        private void ShowBoosts()
        {
            HideAllControllers();
            View.BoostsController.gameObject.SetActive(true);
            View.BoostsButton.IsOn = true;
            if (View.BottomDefault != null)
                View.BottomDefault.SetActive(true);
        }

        private void ShowCrates()
        {
            HideAllControllers();
            View.CratesController.gameObject.SetActive(true);
            View.CratesButton.IsOn = true;
            if (View.BottomDefault != null)
                View.BottomDefault.SetActive(true);
        }

        private void ShowPacks()
        {
            HideAllControllers();
            View.PacksController.gameObject.SetActive(true);
            View.PacksButton.IsOn = true;
            if (View.BottomDefault != null)
                View.BottomDefault.SetActive(true);
        }

        /// <summary>
        /// Opens the not-enough-currency popup, passing a fixed 100 to its Show method.
        /// </summary>
        private void ShowNotEnoughMineralsPopup()
        {
            View.PopupNotEnoughCurrencyController.View.Show(100);
        }

        /// <summary>
        /// Redraws both the currency info and the player info in the menu HUD when the view raises
        /// its update event.
        /// </summary>
        private void UpdateMenu()
        {
            View.MenuHUDController.View.UpdateCurrencyInfo();
            View.MenuHUDController.View.UpdatePlayerInfo();
        }
    }
}
