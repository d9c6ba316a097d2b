/*
 * Builds the boost shop's item list, either the full shop or a popup that offers only experience
 * boosts. On each enable it reads boost settings from the PlayFab store, clones a template item
 * for each damage or experience boost into its content row, and fills it with shop data. Clones
 * are cached in the view's dictionary by item id, so later enables refill the same instances
 * rather than cloning again. Temporary boosts are not cloned; they fill the view's single pack
 * item in place.
 */
using System.Collections.Generic;
using CytaVan.Common.UI;
using CytaVan.Common.Utils;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.InAppPurchases;
using PlayFab.ClientModels;
using UnityEngine;

namespace EvmeTra.UI.Menu.Shop
{
    public class BoostsController : UIController<BoostsView>
    {
        /// <summary>
        /// Row parents for the cloned items, taken from the view's content rows in OnCreate; in
        /// popup mode only ExpRow is set.
        /// </summary>
        private GameObject PromoRow;
        private GameObject ExpRow;
        private GameObject DmgRow;

        [SerializeField]
        private List<BoostInitSettings> _boosts;
        /// <summary>
        /// Built lazily from the store's "Boosts" list, which must exist and hold only
        /// BoostInitSettings entries because foreach casts each one. A list that is already filled,
        /// including one set in the Inspector, is returned unchanged.
        /// </summary>
        public List<BoostInitSettings> Boosts
        {
            get
            {
                if (_boosts == null || _boosts.Count == 0)
                {
                    _boosts = new List<BoostInitSettings>();

                    Dictionary<string, List<object>> itemInitSettings = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.ItemInitSettings;
                    // Settings not loaded yet: the empty list is returned, and because it is empty
                    // the next access tries again.
                    if (itemInitSettings == null)
                        return _boosts;

                    foreach (BoostInitSettings item in itemInitSettings["Boosts"])
                    {
                        // The popup keeps only Exp boosts, so CreateBoost never reaches the Dmg or
                        // Temp branches there, and DmgRow is never read while it is unset.
                        if (View.IsPopup)
                        {
                            if (item.BoostType == BoostTypes.Exp)
                                _boosts.Add(item);
                        }
                        else
                            _boosts.Add(item);
                    }
                }
                return _boosts;
            }
        }

        protected override void OnCreate()
        {
            base.OnCreate();

            // The popup layout has one row, the experience row at index 0; the full shop expects
            // promo, experience and damage rows at indexes 0, 1 and 2.
            if (View.IsPopup)
            {
                ExpRow = View.ContentRows.Rows[0];
            }
            else
            {
                PromoRow = View.ContentRows.Rows[0];
                ExpRow = View.ContentRows.Rows[1];
                DmgRow = View.ContentRows.Rows[2];
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
        }

        protected override void _OnEnable()
        {
            base._OnEnable();

            View.OnShopBtnBackClickEvent += OnShopBackBtn;
            // Runs on every enable, so prices and data are refilled each time the shop opens.
            GetLoadedData();
        }

        protected override void _OnDisable()
        {
            base._OnDisable();

            View.OnShopBtnBackClickEvent -= OnShopBackBtn;
        }

        private void OnShopBackBtn()
        {
            gameObject.SetActive(false);
        }

        private void GetLoadedData()
        {
            foreach (BoostInitSettings item in Boosts)
            {
                CreateBoost(item);
            }
        }

        private void CreateBoost(BoostInitSettings item)
        {
            BoostsItemController boostsItemController = null;

            string itemId = item.ItemID;
            if (View.IsPopup)
            {
                // The popup gets its own key suffix, so popup entries never share keys with
                // full-shop entries.
                itemId += "_popup";
            }

            // First sight of this id: pick a template and parent row by boost type; other types
            // leave the controller null and nothing is cloned.
            if (!View.BoostsItemControllers.ContainsKey(itemId))
            {
                Transform i_Transform = null;
                Transform i_parent = null;
                BoostsItemController i_contoller = null;

                if (item.BoostType == BoostTypes.Dmg)
                {
                    i_Transform = View.BoostsItemDmg.transform;
                    i_parent = DmgRow.transform;
                    i_contoller = View.BoostsItemDmg;
                }
                else if (item.BoostType == BoostTypes.Exp)
                {
                    i_Transform = View.BoostsItemExp.transform;
                    i_parent = ExpRow.transform;
                    i_contoller = View.BoostsItemExp;
                }
                else if (item.BoostType == BoostTypes.Temp)
                {
                    ShopItemsData shopItemsData = GetShopItemsData(item);
                    // The pack always shows a five-day period: 3600 * 24 * 5 = 432000 seconds,
                    // which the item shows as 432000 / 3600 = 120 hours.
                    shopItemsData.usagePeriod = (uint)(3600 * 24 * 5);
                    View.BoostsItemPack.gameObject.SetActive(true);
                    View.BoostsItemPack.OnFillItem(shopItemsData);
                }

                // Null for Temp and unknown types; the pack is never added to the dictionary, so
                // it is filled again on every call.
                if (i_contoller != null)
                {
                    boostsItemController = Instantiate(i_contoller);
                    boostsItemController.transform.SetParent(i_parent);
                    // The clone takes the template's scale, and its local z is set to 0 so it lies
                    // flat in the row.
                    boostsItemController.transform.localScale = i_Transform.localScale;
                    Vector3 newPosition = new Vector3(boostsItemController.transform.localPosition.x, boostsItemController.transform.localPosition.y, 0);
                    boostsItemController.transform.localPosition = newPosition;
                    // The clone is activated so that it shows even if its template is inactive.
                    boostsItemController.gameObject.SetActive(true);

                    View.BoostsItemControllers.Add(itemId, boostsItemController);
                }
            }
            else
            {
                View.BoostsItemControllers.TryGetValue(itemId, out boostsItemController);
            }

            if (boostsItemController != null)
            {
                // Runs for both new and cached controllers, so each call refreshes the item's text
                // and price.
                boostsItemController.OnFillItem(GetShopItemsData(item));
            }
        }

        /// <summary>
        /// Copies the boost's settings into a new ShopItemsData and tags it with type "Boost".
        /// </summary>
        private ShopItemsData GetShopItemsData(BoostInitSettings item)
        {
            ShopItemsData shopItemsData = new ShopItemsData()
            {
                itemID = item.ItemID,
                itemName = item.DisplayName,
                itemDesc = item.Description,
                ItemSpriteName = item.PreviewIcon,
                purchaseId = item.PurchaseId,
                boostType = item.BoostType,
                type = "Boost",
                CurrencyPrices = item.VirtualCurrencyPrices,
                usagePeriod = item.UsagePeriod,
                items = item.Items
            };
            return shopItemsData;
        }
    }
}
