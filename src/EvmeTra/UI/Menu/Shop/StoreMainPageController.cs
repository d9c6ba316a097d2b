/*
 * Runs the shop's main store page. On enable it reads the player settings from the PlayFab manager
 * and shows either the career or the tournament widgets. It then wires each view button event to a
 * handler, hides the home panel and starts a countdown that ticks once a second. On disable it
 * removes the same subscriptions, shows home again, stops the countdown and destroys the weapon
 * previews. Category buttons hide this page and open the nested shop on one section, and back
 * returns to PreviousPage or to home. The pack-info button finds the main-sale pack that holds the
 * featured item and opens the shared pack popup for it.
 */
using System.Collections;
using System.Collections.Generic;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Common.Utils.PlayFab;
using UnityEngine;
using CytaVan.UI.Menu.Shop;

namespace EvmeTra.UI.Menu.Shop
{
	public class StoreMainPageController : CytaVan.Common.UI.UIController<StoreMainPageView>
	{
		/// <summary>
		/// Parent of the weapon preview objects; its children are destroyed each time the page is
		/// disabled, so previews do not carry over between visits.
		/// </summary>
		[SerializeField]
		Transform WeaponPreviewContainer;

		/// <summary>
		/// Filled on the first enable from the PlayFab manager singleton and kept after that; while
		/// it is still null the page counts as being in career mode.
		/// </summary>
		private PlayerSettingsData PlayerSettings;

		/// <summary>
		/// Page to reactivate when back is pressed; back clears it, so a later visit falls back to
		/// home unless a caller sets it again.
		/// </summary>
		private GameObject previousPage;
		public GameObject PreviousPage
		{
			get { return previousPage; }
			set { previousPage = value; }
		}

        /// <summary>
        /// Taken from the root object on each enable; its settings storage raises the data-loaded
        /// event that this page listens to in tournament mode.
        /// </summary>
        private MainSceneConnection photonConnection;

		/// <summary>
		/// Main-sale view reached through the nested shop, packs and main-sale controllers;
		/// GetInPack reads its pack items, popup and button.
		/// </summary>
		private MainSaleView mainSaleView;

        #region UIController

        protected override void OnCreate()
        {
            base.OnCreate();
        }

        protected override void OnStart()
        {
            base.OnStart();
        }

		//DestroyChildren
		private void DestroyContentChildren(Transform content)
		{
			// Unity's Destroy is deferred to the end of the frame, so destroying children while
			// iterating the transform does not disturb the loop.
			foreach (Transform child in content)
				GameObject.Destroy(child.gameObject);
		}

        protected override void _OnEnable()
        {
			photonConnection = this.transform.root.GetComponent<MainSceneConnection>();

			if(PlayerSettings == null)
			{
				PlayerSettings = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
			}
			// Missing settings are treated as career mode; the four toggles below then show
			// exactly one of the career or tournament pairs.
			bool tournamentActive = PlayerSettings != null && PlayerSettings.Tournament.TournamentMode;
			View.Career.SetActive(!tournamentActive);
			View.CareerHint.SetActive(!tournamentActive);
			View.Tournament.SetActive(tournamentActive);
			View.TournamentHint.SetActive(tournamentActive);

            base._OnEnable();
            View.OnBtnBackClickEvent += OnShopBackBtn;
            View.OnBtnBlackMarketClickEvent += ShowBlackMarket;
            View.OnBtnCurrencyClickEvent += ShowCurrency;
            View.OnBtnBoostsClickEvent += ShowBoosts;
            View.OnBtnCratesClickEvent += ShowCrates;
            View.OnBtnPacksClickEvent += ShowPacks;
            View.OnBtnGetInPacksClickEvent += GetInPack;
			View.OnBtnUpdateMenuClickEvent += UpdateMenu;

			// Subscribes only in tournament mode, so pack data is refreshed when the settings
			// storage reports loaded data; _OnDisable unsubscribes under the same check.
			if(tournamentActive)
			{
				photonConnection._playerSettingsStorage.OnDataLoaded += GetLoadedData;
			}

            View.OnBtnBuyClickEvent += BuyItem;

			mainSaleView = View.ShopController.View.PacksController.View.MainSaleController.View;

            //включаем для каждой страницы подменю
            View.HomeController.gameObject.SetActive(false);
            // Puts the background into its main-page state, then starts the countdown, which first
            // ticks after one second and then schedules itself again.
            View.BackgroundCanvas.OnMainPageShowClick();
            StartCoroutine(CheckRemainTime(1.0f));
		}

        protected override void _OnDisable()
        {
            base._OnDisable();
            View.OnBtnBackClickEvent -= OnShopBackBtn;
            View.OnBtnBlackMarketClickEvent -= ShowBlackMarket;
            View.OnBtnCurrencyClickEvent -= ShowCurrency;
            View.OnBtnBoostsClickEvent -= ShowBoosts;
            View.OnBtnCratesClickEvent -= ShowCrates;
            View.OnBtnPacksClickEvent -= ShowPacks;
            View.OnBtnGetInPacksClickEvent -= GetInPack;
			View.OnBtnUpdateMenuClickEvent -= UpdateMenu;
            View.OnBtnBuyClickEvent -= BuyItem;
			
			if(PlayerSettings!=null && PlayerSettings.Tournament.TournamentMode)
			{
				photonConnection._playerSettingsStorage.OnDataLoaded -= GetLoadedData;
			}

            //возвращаем страницу меню
            View.HomeController.gameObject.SetActive(true);
            // Each tick starts a new coroutine, so stopping all coroutines is what ends the
            // countdown chain.
            StopAllCoroutines();
			
			//DestroyChildren
			if(WeaponPreviewContainer != null ) 
			{
				DestroyContentChildren(WeaponPreviewContainer);
			}
		}
        #endregion UIController

		/// <summary>
		/// Ignores the settings it is passed and asks the main-sale controller to reload its pack
		/// data.
		/// </summary>
		private void GetLoadedData(PlayerSettingsData playerSettings)
		{
			View.ShopController.View.PacksController.View.MainSaleController.GetLoadedDataNoParamTrnament();
		}

        /// <summary>
        /// Hides this page first, then shows either the stored previous page (and clears it) or the
        /// home panel with the background set to home.
        /// </summary>
        private void OnShopBackBtn()
        {
            this.gameObject.SetActive(false);
            //если предыдущей страницы нет, то включаем home
            if (this.previousPage == null)
            {
                View.HomeController.gameObject.SetActive(true);
                View.BackgroundCanvas.OnHomeShowClick();
            }
            //если предыдущая страница есть - в любом случае вкючаем её
            if (this.previousPage != null)
            {
                this.previousPage.SetActive(true);
                previousPage = null;
            }
        }

        /// <summary>
        /// Hides this view and all background states, activates the shop and selects one section;
        /// the currency, boosts, crates and packs handlers repeat these steps with a different
        /// section call.
        /// </summary>
        private void ShowBlackMarket()
        {
            View.OnBtnHideClick();
            View.BackgroundCanvas.OnHideAllClick();
            View.ShopController.gameObject.SetActive(true);

            View.ShopController.View.OnShopBtnBlackMarketClick();
        }

        private void ShowCurrency()
        {
            View.OnBtnHideClick();
            View.BackgroundCanvas.OnHideAllClick();
            View.ShopController.gameObject.SetActive(true);

            View.ShopController.View.OnShopBtnCurrencyClick();
        }

        private void ShowBoosts()
        {
            View.OnBtnHideClick();
            View.BackgroundCanvas.OnHideAllClick();
            View.ShopController.gameObject.SetActive(true);

            View.ShopController.View.OnShopBtnBoostsClick();
        }

        private void ShowCrates()
        {
            View.OnBtnHideClick();
            View.BackgroundCanvas.OnHideAllClick();
            View.ShopController.gameObject.SetActive(true);

            View.ShopController.View.OnShopBtnCratesClick();
        }

        private void ShowPacks()
        {
            View.OnBtnHideClick();
            View.BackgroundCanvas.OnHideAllClick();
            View.ShopController.gameObject.SetActive(true);

            View.ShopController.View.OnShopBtnPacksClick();
        }

        private void GetInPack()
        {
			// Returns when the main-sale view could not be reached on enable.
			if(mainSaleView == null) return;

            // When there are no pack items yet, asks the main-sale controller to load its data
            // before the search.
            if (mainSaleView.MainSaleItemControllers.Count == 0)
            {
                View.ShopController.View.PacksController.View.MainSaleController.GetLoadedDataNoParamTrnament();
            }

			PopupPackInfoView popupPackInfo = mainSaleView.PopupPackInfo;
            
			if(popupPackInfo!=null)
			{
                // Checks each pack controller and stops at the first whose item list contains the
                // focused id; if none matches, no popup is shown.
                foreach (var mainSaleItemController in mainSaleView.MainSaleItemControllers)
                {
					var itemsList = mainSaleItemController.Value.View.ShopItemsData.itemsType;
					var inFocusView = View.InFocusController.View;                    

					// Skins are matched by SkinId instead of ItemId; for example, a focused skin
					// with SkinId "s1" opens the pack whose itemsType has an entry with itemId
					// "s1".
					string focusedItemId = inFocusView.ItemId;
					//если это skin
					if(inFocusView.CatalogSkinItem != null)
					{
						focusedItemId = inFocusView.SkinId;
					}

					if(itemsList!=null && itemsList.Exists(x=>x.itemId==focusedItemId))
					{
						// Points the shared popup at this pack's data and buy controller and gives
						// that buy controller the main-sale button, then shows the popup.
						popupPackInfo.ShopItemsData = mainSaleItemController.Value.View.ShopItemsData;
						popupPackInfo.BuyController = mainSaleItemController.Value.View.BuyController;
						popupPackInfo.BuyController.View.Button = this.mainSaleView.Button;
				
                        popupPackInfo.gameObject.SetActive(true);
						break;
					}
				}
			}
		}
		
		/// <summary>
		/// The page's buy button buys the featured item, as a tap on the item does.
		/// </summary>
		private void BuyItem()
        {
			View.InFocusController.View.OnItemClick();
		}
		
		/// <summary>
		/// Refreshes the currency and player info in the menu HUD, which the view finds for itself
		/// if none is assigned.
		/// </summary>
		private void UpdateMenu()
		{
			View.MenuHUDController.View.UpdateCurrencyInfo();
			View.MenuHUDController.View.UpdatePlayerInfo();
		}

		/// <summary>
		/// Waits t seconds, takes one second off View.TimeRemain and shows it; a negative value is
		/// clamped to zero and ends the chain, otherwise another tick starts. For example, 2 s
		/// shows 1, then 0, and the next tick gives -1, which is clamped to 0 and stops.
		/// </summary>
		IEnumerator CheckRemainTime(float t)
		{
			yield return new WaitForSeconds(t);

			View.TimeRemain -= new System.TimeSpan(0,0,1);
			if(View.TimeRemain.TotalSeconds<0)
			{
				View.TimeRemain = new System.TimeSpan(0,0,0);
				View.TimeTextRemain.text = bl_UtilityHelper.GetTimeFormat(View.TimeRemain);
			}
			else
			{
				View.TimeTextRemain.text = bl_UtilityHelper.GetTimeFormat(View.TimeRemain);
				StartCoroutine(CheckRemainTime(1.0f));
			}
		}
    }
}
