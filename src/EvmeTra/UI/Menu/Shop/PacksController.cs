/*
 * Builds and maintains the shop's pack list from the store data held by PlayFabManager. On enable
 * it subscribes to the back button, the store's combined-info load and successful purchases, then
 * runs GetLoadedData. That method walks the packs sorted by IndexNumber and creates or refreshes
 * one item controller per pack through CreatePack, keyed by item ID in the view's dictionary.
 * CreatePack copies each pack's settings into a ShopItemsData and collapses repeated contained
 * items into counts. After a purchase, OnPackBuy removes one-time packs from both the view and the
 * shared settings list, then tells the main sale controller to drop the item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using CytaVan.Common.UI;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Core;
using CytaVan.InAppPurchases;
using EvmeTra.App;
using EvmeTra.Game;

namespace EvmeTra.UI.Menu.Shop
{
    using PlayFab.ClientModels;


    using Newtonsoft.Json;

    public class PacksController : UIController<PacksView>
    {
        #region Fields

        /// <summary>
        /// Reference to the store's settings table, keyed by content type name. The Packs entry
        /// holds PackInitSettings stored as object.
        /// </summary>
        [SerializeField]
        private Dictionary<string, List<object>> _itemInitSettings;
        [SerializeField]
        private List<PackInitSettings> _packs;

        [SerializeField]
        private List<ItemInstance> _userInventory;

        #endregion


        #region Methods

        #region Getters and setters

        public Dictionary<string, List<object>> ItemInitSettings
        {
            get
            {
                // Fetched again while null or empty, so a table that was empty before the store
                // loaded is picked up on a later access.
                if (_itemInitSettings == null || _itemInitSettings.Count == 0)
                {
                    _itemInitSettings = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.ItemInitSettings;
                }
                return _itemInitSettings;
            }
        }

        public List<PackInitSettings> Packs
        {
            get
            {
                // Rebuilt on every access, so each read reflects the current settings list,
                // including removals made by OnPackBuy. Every entry must be a PackInitSettings, or
                // the foreach cast throws.
                _packs = new List<PackInitSettings>();
                foreach (PackInitSettings pack in ItemInitSettings[ContentType.Packs.ToString()])
                {
                    _packs.Add(pack);
                }

                // OrderBy is stable, so packs sharing an IndexNumber keep their order from the
                // settings list.
                _packs = _packs.OrderBy(pack => pack.IndexNumber).ToList();

                return _packs;
            }
        }

        public List<ItemInstance> UserInventory
        {
            get
            {
                // Always reads the store's current list; the field only keeps the last result.
                _userInventory = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.UserInventory;
                return _userInventory;
            }
            set
            {
                DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.UserInventory = value;
            }
        }

        #endregion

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
            // Each reload of the store's combined info runs GetLoadedData again, which refills
            // existing controllers rather than creating duplicates.
            DontDestroyMonoSingleton<CytaVan.Common.Utils.PlayFab.PlayFabManager>.Instance.PlayFabStore.OnGetCombinedInfoSuccess += GetLoadedData;
            DontDestroyMonoSingleton<CytaVan.InAppPurchases.CytaVanPurchaseContext>.Instance.OnSuccessPurchase += OnPackBuy;
            // Also runs immediately, so packs appear without waiting for another store load.
            GetLoadedData();
        }

        protected override void _OnDisable()
        {
            base._OnDisable();
            // Mirrors every subscription made in _OnEnable, so a disabled controller receives no
            // store or purchase callbacks.
            View.OnShopBtnBackClickEvent -= OnShopBackBtn;
            DontDestroyMonoSingleton<CytaVan.Common.Utils.PlayFab.PlayFabManager>.Instance.PlayFabStore.OnGetCombinedInfoSuccess -= GetLoadedData;
            DontDestroyMonoSingleton<CytaVan.InAppPurchases.CytaVanPurchaseContext>.Instance.OnSuccessPurchase -= OnPackBuy;
        }

        private void OnShopBackBtn()
        {
            gameObject.SetActive(false);
        }

        private void GetLoadedData()
        {
            foreach (var pack in Packs)
            {
                // These two IDs are never listed here. A pack is shown when the user does not own
                // it yet or when it can be bought repeatedly. For example, an owned pack with
                // BuyOneTime true is skipped.
                if (pack.ItemId != "MainMenuPack" && pack.ItemId != "MainMenuInFocus")
                {
                    var item = DontDestroyMonoSingleton<CytaVan.Common.Utils.PlayFab.PlayFabManager>.Instance.PlayFabStore.GetItemFromInventory(pack.ItemId);
                    if (item == null || !pack.BuyOneTime)
                    {
                        CreatePack(pack);
                    }
                }
            }
        }

        private void CreatePack(PackInitSettings item)
        {
            PacksItemController itemController = null;
            // A pack with any gold or credits uses the currency template. For example, GoldsCount
            // 0 and CreditsCount 50 picks it and fills the two labels with "0" and "50".
            bool withCurrency = item.GoldsCount > 0 || item.CreditsCount > 0;

            // Each item ID gets one controller. On repeated calls the existing controller is
            // looked up and only its data is refilled.
            if (!View.PacksItemControllers.ContainsKey(item.ItemId))
            {
                // The clone takes the chosen template's scale after reparenting. Its z is reset to
                // 0 while x and y stay as they are.
                Transform item_ = View.PacksItemController.transform;
                if (withCurrency)
                {
                    item_ = View.PacksItemCurrencyController.transform;
                    itemController = Instantiate(View.PacksItemCurrencyController);
                    itemController.View.Currency_01.text = item.GoldsCount.ToString();
                    itemController.View.Currency_02.text = item.CreditsCount.ToString();
                }
                else
                {
                    itemController = Instantiate(View.PacksItemController);
                }

                itemController.transform.SetParent(View.ContentRows.transform);
                itemController.transform.localScale = item_.localScale;
                Vector3 position = new Vector3(itemController.transform.localPosition.x,
                    itemController.transform.localPosition.y, 0f);
                itemController.transform.localPosition = position;
                itemController.gameObject.SetActive(true);
                View.PacksItemControllers.Add(item.ItemId, itemController);
            }
            else
            {
                View.PacksItemControllers.TryGetValue(item.ItemId, out itemController);
            }

            if (itemController != null)
            {
                ShopItemsData data = new ShopItemsData();
                data.itemID = item.ItemId;
                data.itemName = item.DisplayName;
                data.itemDesc = item.Description;
                data.ItemSpriteName = item.PreviewIcon;
                data.type = "Pack";
                data.Tag = "Pack";
                data.CurrencyPrices = item.VirtualCurrencyPrices;
                data.purchaseId = item.ItemId;
                data.isFree = item.IsFree;
                data.buyOneTime = item.BuyOneTime;
                data.itemsType = new List<ItemsTypeCount>();

                // Each ID in item.Items becomes one ItemsTypeCount, and repeats raise the count.
                // For example, a, a, b yields a with count 2 and b with count 1.
                foreach (var itemsId in item.Items)
                {
                    var catalogItem = DontDestroyMonoSingleton<CytaVan.Common.Utils.PlayFab.PlayFabManager>.Instance.PlayFabStore.GetItemFromCatalog(itemsId);

                    string itemsType = string.Empty;

                    if (catalogItem != null)
                    {
                        // The Weapon tag takes priority over the catalog ItemClass.
                        if (catalogItem.Tags.Contains(ContentType.Weapon.ToString()))
                        {
                            itemsType = ContentType.Weapon.ToString();
                        }
                        else
                        {
                            itemsType = catalogItem.ItemClass;
                        }
                    }

                    // Items whose type equals the name of ContentType.Null are left out. An ID
                    // missing from the catalog keeps an empty type, which differs from that name,
                    // so it is still listed.
                    if (itemsType != ContentType.Null.ToString())
                    {
                        ItemsTypeCount curItemsType = new ItemsTypeCount();
                        curItemsType.itemId = itemsId;
                        curItemsType.itemType = itemsType;
                        curItemsType.itemCount = 1;

                        bool isHave = false;
                        foreach (var oldItem in data.itemsType)
                        {
                            if (oldItem.itemId == itemsId)
                            {
                                isHave = true;
                                oldItem.itemCount++;
                                break;
                            }
                        }

                        if (!isHave)
                        {
                            data.itemsType.Add(curItemsType);
                        }
                    }
                }

                data.GoldsCount = item.GoldsCount;
                data.CreditsCount = item.CreditsCount;

                itemController.View.Title.GetComponent<LocalizationTextUI>().LocalizationKey = item.DisplayName;
                itemController.View.Image.sprite = data.itemSprite;
                itemController.OnFillItem(data);

                // Wallet pack purchases are also routed to OnPackBuy, alongside the purchase
                // context's success event.
                DontDestroyMonoSingleton<AppController>.Instance.Model.Wallet.OnPackBuyEvent += OnPackBuy;

                // For one-time packs, a matching item ID in the buy controller's inventory marks
                // the entry as bought and shows that state.
                if (item.BuyOneTime)
                    foreach (var product in itemController.View.BuyController.UserInventory)
                    {
                        if (product.ItemId == item.ItemId)
                        {
                            itemController.View.BuyController.IsBought = true;
                            itemController.View.BuyController.ShowBought();
                            break;
                        }
                    }
            }
        }

        private void OnPackBuy(string id)
        {
            if (ItemInitSettings == null)
            {
                return;
            }

            if (View.PacksItemControllers.ContainsKey(id))
            {
                PacksItemController controller = View.PacksItemControllers[id];

                if (controller != null && controller.gameObject != null)
                {
                    // Only one-time packs are removed. The controller is deactivated rather than
                    // destroyed, and dropping it from the dictionary lets CreatePack build a new
                    // one if the ID is shown again.
                    if (controller.View.BuyController.View.ItemData.buyOneTime)
                    {
                        controller.gameObject.SetActive(false);
                        View.PacksItemControllers.Remove(id);

                        // This is the list held in ItemInitSettings, so removing the entry also
                        // removes it from later Packs reads. Only the first match is removed.
                        var dynItems = ItemInitSettings[ContentType.Packs.ToString()];

                        for (int i = 0; i < dynItems.Count; i++)
                        {
                            if (((PackInitSettings)dynItems[i]).ItemId == id)
                            {
                                dynItems.RemoveAt(i);
                                break;
                            }
                        }
                    }
                }
            }

            // The main sale controller drops the item for any bought ID, whether or not it was a
            // one-time pack listed here.
            if (View.MainSaleController != null)
            {
                View.MainSaleController.KillItem(id);
            }
        }

        #endregion
    }
}
