/*
 * Shows the featured shop item on the main menu. It takes the pack whose ItemId is
 * "MainMenuInFocus" from the PlayFab store settings and walks that pack's catalog IDs until one
 * passes a wallet check. If none passes, it falls back to a fixed weapon. The chosen item is
 * spawned as a 3D preview under the view's container, and its name and description keys are set.
 * One action button is then shown. The item is drawn once on enable and again each time the player
 * settings storage raises OnDataLoaded. A tap on the item is forwarded to the view's
 * BuyController.
 */
using CytaVan.Common.UI;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;
using CytaVan.UI.Menu.Shop;
using EvmeTra.Game;
using EvmeTra.UI.Menu.Equipment.Weapon;
using PlayFab.ClientModels;
using System.Collections.Generic;
using CytaVan.Core;
using EvmeTra.App;
using Newtonsoft.Json;
using EvmeTra.UI.Menu.Equipment;
using UnityEngine;

namespace EvmeTra.UI.Menu.Shop
{
    public class InFocusController : UIController<InFocusView>
    {
        /// <summary>
        /// Store settings grouped by category key and cached here. The ItemInitSettings property
        /// fills this field when it is first needed.
        /// </summary>
        [SerializeField] private Dictionary<string, List<object>> _itemInitSettings;
        [SerializeField] private List<PackInitSettings> _packs;
        [SerializeField] private List<ItemInstance> _userInventory;

        /// <summary>
        /// Returns the cached settings. It reloads them from the PlayFabStore while the cache is
        /// null or empty, so an empty dictionary is fetched again on each read until it has
        /// content.
        /// </summary>
        public Dictionary<string, List<object>> ItemInitSettings
        {
            get
            {
                if (_itemInitSettings == null || _itemInitSettings.Count == 0)
                {
                    _itemInitSettings = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.ItemInitSettings;
                }

                return _itemInitSettings;
            }
        }

        /// <summary>
        /// Builds a new list on every read by casting each object stored under the "Packs" key. The
        /// settings must contain that key and every entry must be a PackInitSettings, because the
        /// indexer and the cast throw otherwise.
        /// </summary>
        public List<PackInitSettings> Packs
        {
            get
            {
                _packs = new List<PackInitSettings>();
                if (ItemInitSettings != null)
                {
                    foreach (var pack in ItemInitSettings["Packs"])
                    {
                        _packs.Add((PackInitSettings)pack);
                    }
                }
                
                return _packs;
            }
        }

        /// <summary>
        /// Reads through to the store on every get. The setter writes only the store's list, and
        /// the local field picks up the new value on the next get.
        /// </summary>
        public List<ItemInstance> UserInventory
        {
            get
            {
                _userInventory = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.UserInventory;
                return _userInventory;
            }
            set
            {
                DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.UserInventory = value;
            }
        }

        /// <summary>
        /// Found on the root object in OnCreate. _OnEnable and _OnDisable both dereference it to
        /// subscribe to and unsubscribe from data loads.
        /// </summary>
        private MainSceneConnection photonConnection;

        protected override void OnCreate()
        {
            base.OnCreate();
            photonConnection = transform.root.GetComponent<MainSceneConnection>();
        }

        protected override void OnStart()
        {
            base.OnStart();
        }

        protected override void _OnEnable()
        {
            base._OnEnable();

            // Subscribing here lets each later load redraw the item. _OnDisable removes the same
            // handler, so a hidden panel does not redraw.
            photonConnection._playerSettingsStorage.OnDataLoaded += GetLoadedData;

            View.OnItemClickEvent += OnItemClick;

            // Draws once with whatever the store already holds. GetLoadedData ignores its
            // argument, so null is fine.
            GetLoadedData(null);
        }

        protected override void _OnDisable()
        {
            base._OnDisable();

            photonConnection._playerSettingsStorage.OnDataLoaded -= GetLoadedData;

            View.OnItemClickEvent -= OnItemClick;
        }

        private void OnShopBackBtn()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Ignores the passed settings and reads Packs again. Only the first pack with ItemId
        /// "MainMenuInFocus" is drawn, and nothing changes on screen if no such pack exists.
        /// </summary>
        private void GetLoadedData(PlayerSettingsData playerSettings)
        {
            foreach (var item in Packs)
            {
                if (item.ItemId == "MainMenuInFocus")
                {
                    CreateItem(item);
                    return;
                }
            }
        }

        /// <summary>
        /// Walks the pack's IDs in order and stops at the first entry that is kept. For example,
        /// with Items = ["skinA", "gunB"], if skinA is skipped then CatalogItem is nulled and the
        /// loop moves on. If gunB is kept, its preview is built and the loop breaks with
        /// CatalogItem still holding gunB. The button choice below reads the CatalogItem and
        /// CatalogSkinItem left behind.
        /// </summary>
        private void CreateItem(PackInitSettings item)
        {
            // Cleared first so that an empty Items list still reaches the fallback below.
            View.CatalogItem = null;
            foreach (string content in item.Items)
            {
                bool nextItem = false;
                View.CatalogItem = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.GetItemFromCatalog(content);
                View.CatalogSkinItem = null;
                View.ItemId = View.CatalogItem.ItemId;
                View.SkinId = string.Empty;

                // For a skin, SkinId takes the skin's own ID and ItemId is switched to the weapon
                // that the wallet maps the skin to.
                if (View.CatalogItem.ItemClass == "Skin")
                {
                    View.SkinId = View.CatalogItem.ItemId;
                    View.ItemId = DontDestroyMonoSingleton<AppController>.Instance.Model.Wallet.GetItemIdBySkinId(View.SkinId);
                }

                // After this step CatalogItem always holds the weapon entry. CatalogSkinItem holds
                // the skin entry for skins and stays null for plain items.
                if (View.SkinId != string.Empty)
                {
                    View.CatalogSkinItem = View.CatalogItem;
                    View.CatalogItem = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.GetItemFromCatalog(View.ItemId);
                }

                // Gun settings come from the weapon entry's custom data. When they deserialize to
                // null, the wallet check and preview are skipped and nextItem stays false, so this
                // entry is kept without a model.
                GunInitSettings settings = JsonConvert.DeserializeObject<GunInitSettings>(View.CatalogItem.CustomData);
                if (settings != null)
                {
                    #region Checking player having the Clone/Gun or Skin
                    // A skin entry is kept (nextItem false) only when its ID is among the IDs that
                    // GetActualSkinIdsByWeaponId returns for its weapon. Otherwise it is skipped.
                    if (View.SkinId != string.Empty)
                    {
                        List<string> actualSkinIds = null;
                        actualSkinIds = DontDestroyMonoSingleton<AppController>.Instance.Model.Wallet.GetActualSkinIdsByWeaponId(View.ItemId);
                        nextItem = true;
                        foreach (string skinId in actualSkinIds)
                        {
                            if (skinId == View.SkinId)
                            {
                                nextItem = false;
                                continue;
                            }
                        }
                    }
                    else
                    {
                        // A plain weapon is skipped when the wallet reports it either by gun ID or
                        // by catalog item ID.
                        if(DontDestroyMonoSingleton<AppController>.Instance.Model.Wallet.HaveWeaponById(settings.GunID))
                        {
                            nextItem = true;
                        }
                        else if(DontDestroyMonoSingleton<AppController>.Instance.Model.Wallet.HaveWeaponByItemId(View.ItemId))
                        {
                            nextItem = true;
                        }
                        else
                        {
                            nextItem = false;
                        }
                    }
                    #endregion
                    
                    if(!nextItem)
                    {
                        GameObject gunModel = WeaponFactory.GetPreviewGun(settings.GunID);

                        // Removes the previous model before placing a new one, so the container
                        // holds at most one. If GetPreviewGun returned null, the old model is
                        // still removed and nothing replaces it.
                        if (View.CurrentItem != null)
                        {
                            Destroy(View.CurrentItem);
                            View.CurrentItem = null;
                        }
                        if (gunModel != null)
                        {
                            View.CurrentItem = Instantiate(gunModel, View.PreviewContainer.transform, false);

                            View.DragWeaponPreview.SetPreview(View.CurrentItem);

                            GunPreview gunPreview = View.DragWeaponPreview.GetPreview();
                            // Starts as an empty SkinDataItem. For a skin, its fields come from
                            // the skin's custom data and Uid is forced to SkinId. For a weapon,
                            // Uid is the first listed skin if there is one.
                            SkinDataItem skinDataItem = new SkinDataItem();

                            if (gunPreview != null)
                            {
                                if (View.SkinId != string.Empty)
                                {
                                    if (View.CatalogSkinItem != null)
                                    {
                                        skinDataItem = JsonConvert.DeserializeObject<SkinDataItem>(View.CatalogSkinItem.CustomData);
                                    }
                                    skinDataItem.Uid = View.SkinId;
                                }
                                else
                                {
                                    if (settings.Skins.Count > 0)
                                    {
                                        skinDataItem.Uid = settings.Skins[0];
                                    }
                                }

                                gunPreview.UpdateView(settings.GunID, skinDataItem);
                            }
                        }
                    }                    
                }

                // Skin entries take their text keys from the skin, and other entries from the item
                // itself. Skipped entries set these keys too, and the next entry overwrites them.
                if (View.SkinId != string.Empty)
                {
                    View.Name.GetComponent<LocalizationTextUI>().LocalizationKey = View.CatalogSkinItem.DisplayName;
                    View.Desc.GetComponent<LocalizationTextUI>().LocalizationKey = View.CatalogSkinItem.Description;
                }
                else
                {
                    View.Name.GetComponent<LocalizationTextUI>().LocalizationKey = View.CatalogItem.DisplayName;
                    View.Desc.GetComponent<LocalizationTextUI>().LocalizationKey = View.CatalogItem.Description;
                }

                // Nulling CatalogItem on a skip is what triggers the fallback when the list runs
                // out. A kept entry breaks out with CatalogItem still set.
                if (nextItem)
                {
                    View.CatalogItem = null;
                }
                else
                {
                    break;
                }
            }

            // Fallback when no entry was kept. A fixed catalog weapon is shown with its default
            // look, and CatalogSkinItem is cleared so the skin pricing below is skipped. Its text
            // keys change only when its settings deserialize.
            if (View.CatalogItem == null)
            {
                View.CatalogSkinItem = null;
                View.CatalogItem = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.GetItemFromCatalog("evmeTra_weapon_38");
                GunInitSettings settings = JsonConvert.DeserializeObject<GunInitSettings>(View.CatalogItem.CustomData);

                if (settings != null)
                {
                    GameObject gunModel = WeaponFactory.GetPreviewGun(settings.GunID);

                    if (View.CurrentItem != null)
                    {
                        Destroy(View.CurrentItem);
                        View.CurrentItem = null;
                    }
                    if (gunModel != null)
                    {
                        View.CurrentItem = Instantiate(gunModel, View.PreviewContainer.transform, false);

                        View.DragWeaponPreview.SetPreview(View.CurrentItem);

                        GunPreview gunPreview = View.DragWeaponPreview.GetPreview();

                        if(gunPreview != null)
                        {
                            gunPreview.UpdateView(settings.GunID);
                        }
                    }

                    View.Name.GetComponent<LocalizationTextUI>().LocalizationKey = View.CatalogItem.DisplayName;
                    View.Desc.GetComponent<LocalizationTextUI>().LocalizationKey = View.CatalogItem.Description;
                }
            }

            // Every action button is hidden first so that exactly one of the branches below
            // decides which button is visible.
            View.HideAllButtons();
            // The buy button sells only what the unlock button below offers, not an earlier item.
            View.BuyController.View.ItemData = null;

            // Free with a count of 0 means "no price found". Only a skin entry can change these
            // values.
            CurrencyType currType = CurrencyType.Free;
            uint currTypeCount = 0;

            // Takes the first currency with a nonzero price.
            if (View.CatalogSkinItem != null)
            {
                // Each entry's key sets currType before its price is checked, so a zero-priced
                // entry's type is replaced by the next entry's. For example, prices {GD:0, CS:50}
                // end with the CS type and a count of 50. If every price is 0, the count stays 0
                // and the unlock branch is not taken.
                foreach (KeyValuePair<string, uint> entry in View.CatalogSkinItem.VirtualCurrencyPrices)
                {
                    //If price count === 0, it means it cannot be bought in the store
                    currType = (CurrencyType)(entry.Key == "GD" ? 0 : (entry.Key == "CS" ? 1 : 3));
                    if (entry.Value > 0)
                    {
                        currTypeCount = entry.Value;
                        break;
                    }
                }
            }
            
            // Medikits and grenades show the crates button. A skin with a nonzero price shows the
            // unlock button. Any other item shows the pack button.
            if (View.CatalogItem.ItemClass == "Medikit" || View.CatalogItem.ItemClass == "Grenade")
            {
                View.BtnGetInCrates.SetActive(true);
            }
            else if (currType != CurrencyType.Free && currTypeCount > 0)
            {
                // The buy data puts the skin's catalog ID in itemID and the weapon's ID in skinID,
                // as taken from the two entries above. Setting CanBought to false and calling
                // CurrencyRedraw then refresh the buy button with this price.
                ShopItemsData settingsData = new ShopItemsData();
                settingsData.type = "Skin";
                settingsData.packItemID = "Skin";
                settingsData.packItemCount = 1;
                settingsData.itemID = View.CatalogSkinItem.ItemId;
                settingsData.skinID = View.CatalogItem.ItemId;
                View.BtnUnlock.SetActive(true);
                View.BuyController.View.CurrencyType = currType;
                View.BuyController.View.CurrencyCount = currTypeCount;
                View.BuyController.View.ItemData = settingsData;
                View.BuyController.CanBought = false;
                View.BuyController.CurrencyRedraw();
            }
            else
            {
                View.BtnGetInPack.SetActive(true);
            }
        }

        /// <summary>
        /// A tap on the featured item buys it through its buy button, which holds its price.
        /// </summary>
        private void OnItemClick()
        {
            View.BuyController.OnBuyBtnBuyClick();
        }
    }
}
