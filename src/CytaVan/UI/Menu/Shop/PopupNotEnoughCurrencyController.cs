/*
 * Shows a popup offering up to two in-app currency packs whose amount covers the price the player
 * could not pay. Each time it is enabled it subscribes to the view's back, buy and more-currency
 * buttons, builds or reuses one row per offered pack, and records the event with analytics. Rows
 * are cached in View.ItemControllers by product ID, so reopening the popup shows existing rows
 * again instead of cloning new ones. Buying goes through the purchase context with success and
 * failure callbacks. Both callbacks close the popup. Success also refreshes the HUD's player info.
 */
using System.Collections.Generic;
using CytaVan.Common.UI;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Core;
using CytaVan.Plugins.Analytics;
using EvmeTra.UI.Menu.Shop;
using EvmeTra.UI.Menu;
using EvmeTra.UI.Popups;
using PlayFab.ClientModels;
using UnityEngine;
using CytaVan.InAppPurchases;

namespace CytaVan.UI.Menu.Shop
{
    public class PopupNotEnoughCurrencyController : CytaVan.Common.UI.UIController<PopupNotEnoughCurrencyView>
    {
        
       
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
            // These three subscriptions are removed in _OnDisable, so enabling the popup again
            // does not stack button handlers.
            View.OnBtnBackClickEvent += OnBackBtn;
            View.OnBtnBuyClickEvent += OnBuyBtn;
            View.OnBtnMoreCurrencyEvent += OnMoreCurrencyBtn;

            // Rows are rebuilt on every enable, so they follow the View.Price and
            // View.CurCurrencyType in effect when the popup opens.
            CreateItems();
            DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackNotEnoughCurrency();
        }

        protected override void _OnDisable()
        {
            base._OnDisable();
            View.OnBtnBackClickEvent -= OnBackBtn;
            View.OnBtnBuyClickEvent -= OnBuyBtn;
            View.OnBtnMoreCurrencyEvent -= OnMoreCurrencyBtn;
        }

        /// <summary>
        /// Back only deactivates the popup's GameObject rather than calling View.Close, then
        /// refreshes the HUD player info when a HUD controller is linked.
        /// </summary>
        private void OnBackBtn()
        {
            gameObject.SetActive(false);
            if (View.MenuHUDController != null)
            {
                View.MenuHUDController.View.UpdatePlayerInfo();
            }
        }

        /// <summary>
        /// Failure shows a platform alert with an empty title and the localized purchase-failure
        /// message, then closes the popup.
        /// </summary>
        private void OnFail()
        {   
            var message = Localization.GetValue("purchase_fail", "Unable to finish Your purchase");
            CytaVan.Common.Utils.PlatformUtil.ShowAlert(string.Empty, message);
            View.Close();
        }

        private void OnSuccess()
        {
            View.Close();
            if (View.MenuHUDController != null)
            {
                View.MenuHUDController.View.UpdatePlayerInfo();
            }
        }

        /// <summary>
        /// Buys the single product named by View.ProductID, not one of the listed pack rows, which
        /// have their own buy controllers.
        /// </summary>
        private void OnBuyBtn()
        {
            DontDestroyMonoSingleton<CytaVanPurchaseContext>.Instance.PurchaseProduct(View.ProductID, OnSuccess, OnFail, null);
        }

        /// <summary>
        /// Closes popups for as long as PopupManager reports one showing, then opens the currency
        /// store tab through the HUD and closes this popup.
        /// </summary>
        private void OnMoreCurrencyBtn()
        {
            while (DontDestroyMonoSingleton<PopupManager>.Instance.IsShowing)
            {
                DontDestroyMonoSingleton<PopupManager>.Instance.CloseCurrentPopup();
            }

            View.MenuHUDController.View.OnBtnStoreCurrencyClick();
            View.Close();
        }

        /// <summary>
        /// Walks the packs in list order and keeps each one whose amount is at least View.Price,
        /// stopping once count packs are kept. A pack's amount is GoldValue unless that is -1, in
        /// which case CreditValue is used. A pack with both values at -1 is skipped. Example: with
        /// Price 150 and packs of 100, 200, 500 and 1000, it returns the 200 and 500 packs. An
        /// empty list returns an empty list.
        /// </summary>
        private List<InAppPurchase> FindNearestPurchases(List<InAppPurchase> purchases, int count = 2)
        {

            List<InAppPurchase> findedList = new List<InAppPurchase>();
            int addedCount = 0;
            foreach (var item in purchases)
            {
                if (item.GoldValue != -1)
                {
                    if (item.GoldValue - View.Price >= 0)
                    {
                        findedList.Add(item);
                        addedCount++;
                    }
                }
                else if (item.CreditValue != -1)
                {
                    if (item.CreditValue - View.Price >= 0)
                    {
                        findedList.Add(item);
                        addedCount++;
                    }
                }

                if (addedCount >= count)
                {
                    return findedList;
                }
            }

            return findedList;
        }

        /// <summary>
        /// Credit packs are searched when the missing currency is Credits, and gold packs are
        /// searched for any other type.
        /// </summary>
        private void CreateItems()
        {
            List<InAppPurchase> listItems = null;
            if (View.CurCurrencyType == CurrencyType.Credits)
            {
                listItems = FindNearestPurchases(InApps.CREDITS_INAPPS, 2);
            }
            else
            {
                listItems = FindNearestPurchases(InApps.GOLD_INAPPS, 2);
            }

           

            // All pack rows are parented under the first row of ContentRows, so that list needs at
            // least one entry.
            var goFirsRow = View.ContentRows.Rows[0];
            // Rows cached for another currency or shortfall are hidden; the ones offered now are
            // shown again below.
            foreach (var cached in View.ItemControllers.Values)
            {
                cached.gameObject.SetActive(false);
            }
            foreach (var item in listItems)
            {
                var templateTransform = View.ItemController.transform;

                NotEnoughCurrencyItemController controllerItem = null;
                // A product not yet cached is cloned from the template, filled and stored by
                // product ID. A cached product is only reactivated.
                if (View.ItemControllers.ContainsKey(item.ProductID) == false)
                {
                    controllerItem = Instantiate(View.ItemController);
                    controllerItem.transform.SetParent(goFirsRow.transform);
                    // Each clone copies the template's local scale and world position.
                    controllerItem.transform.localScale = templateTransform.localScale;
                    controllerItem.transform.position = templateTransform.position;
                    controllerItem.gameObject.SetActive(true);
                    var newItemsData = new ShopItemsData();

                    newItemsData.itemName = item.TitleLocalizationKey;
                    newItemsData.ItemSpriteName = item.StoreSpriteName;
                    newItemsData.purchaseId = item.ProductID;
                    // Uses the same amount rule as FindNearestPurchases: the gold value unless it
                    // is -1, otherwise the credit value.
                    int count = item.GoldValue != -1 ? item.GoldValue : item.CreditValue;
                    newItemsData.AllCount = count;
                    newItemsData.type = "Consumable";
                    newItemsData.Tag = "PopupNotEnoughCurrency";
                    newItemsData.BonusText = "None";


                    // The PlayFab catalog entry is looked up by the same product ID, and its
                    // CustomData is read right after, so the entry must exist.
                    CatalogItem catalogItem = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.GetItemFromCatalog(newItemsData.purchaseId);
                    // When the catalog item has custom data, it is parsed as JSON and its bonus
                    // text replaces "None" if it asks for a bonus.
                    if(catalogItem.CustomData != null)
                    {
                        CurrenciesInitSettings currency = new CurrenciesInitSettings();
                        currency = Newtonsoft.Json.JsonConvert.DeserializeObject<CurrenciesInitSettings>(catalogItem.CustomData);
                        newItemsData.BonusText = currency.NeedBonus ? currency.BonusText : "None";
                    }

                    // The row shows the missing currency as the pack type and real money as the
                    // payment currency.
                    controllerItem.OnFillItem(newItemsData, View.CurCurrencyType, CurrencyType.Real);
                    // When this row's buy controller ends its pending purchase, the whole popup
                    // closes.
                    controllerItem.View.BuyController.View.OnBuyPendingEndEvent += OnClose;
                    View.ItemControllers.Add(item.ProductID, controllerItem);
                }
                else
                {
                    // A reused row keeps the data it was first filled with; only its visibility
                    // and close handler are set here.
                    View.ItemControllers.TryGetValue(item.ProductID, out controllerItem);

                    controllerItem.gameObject.SetActive(true);
                    controllerItem.View.BuyController.View.OnBuyPendingEndEvent += OnClose;
                }
            }
        }

        private void OnClose()
        {
            View.Close();
        }

        /// <summary>
        /// Unity sends this message on pause and on resume. The popup closes when the application
        /// resumes (pauseStatus false).
        /// </summary>
        void OnApplicationPause(bool pauseStatus)
        {
            if (!pauseStatus)
            {
                View.Close();
            }
        }
    }
}
