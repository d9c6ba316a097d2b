/*
 * Builds and drives the skin picker for one equipped item. It lists the skins allowed for that
 * item, tracks which skin is being previewed and which is applied, and switches the bottom buttons
 * between applied, apply, unlock and get-in-pack. UpdateView receives the item state, the ordered
 * allowed skin ids and an optional preview object, loads the skin catalogue from PlayFabManager,
 * and rebuilds the list. Clicking a tile previews it on the gun or through
 * Customization.OnSkinPreviewChanged, and applying writes the skin id into the item state and
 * saves the whole weapons or items collection. Disabling the controller reverts a preview of an
 * unapplied skin to the applied one.
 */
using CytaVan.Common.UI;
using CytaVan.Common.Utils;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Plugins.Analytics;
using CytaVan.UI.Menu.Shop;

using EvmeTra.App;
using EvmeTra.Game.Player;
using EvmeTra.UI.Menu.Equipment.Weapon;
using EvmeTra.UI.Menu.Shop;

using Newtonsoft.Json;

using System.Collections.Generic;
using System;

using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 0649

namespace EvmeTra.UI.Menu.Equipment
{
    public class EquipmentSkinsController : UIController<EquipmentSkinsView>
    {
        /// <summary>
        /// Prefab cloned once per listed skin; its OnItemClick event is subscribed in _OnEnable and
        /// removed in _OnDisable.
        /// </summary>
        [SerializeField]
        private SkinItem SkinItem;

        [HeaderAttribute("Scroll Content")]
        [SerializeField]
        private Transform SkinContent;

        /// <summary>
        /// Tile currently selected for preview; null until a click, and reset when the skin list is
        /// empty.
        /// </summary>
        private SkinItem activeItem;
        /// <summary>
        /// Data of the applied skin, taken from the item marked active during a rebuild and on
        /// apply; _OnDisable uses it to revert the preview.
        /// </summary>
        private SkinDataItem readyDataItem;
        /// <summary>
        /// Callback passed by ref to each created tile; OnApplyBtn invokes it with the selected
        /// tile before saving.
        /// </summary>
        private System.Action<SkinItem> OnReadyChanged;
        private BaseItemState itemState;
        /// <summary>
        /// Ordered ids of the skins allowed for the current item; this order, not the catalogue
        /// order, decides tile order.
        /// </summary>
        private List<string> skinUids = new List<string>();
        private List<SkinDataItem> dataItems = new List<SkinDataItem>();
        private GameObject currentPreview = null;

        private bool hasNewSkins = false;
        public bool HasNewSkins { get { return hasNewSkins; } }

        protected override void OnStart()
        {
            base.OnStart();
        }

        /// <summary>
        /// Unity defers Destroy to the end of the frame, so old children still exist while new
        /// tiles are being added.
        /// </summary>
        void DestroyContentChildren(Transform content)
        {
            foreach (Transform child in content)
            {
                Destroy(child.gameObject);
            }
        }

        /// <summary>
        /// Rebuilds dataItems from skinUids, keeping only ids found in the catalogue. When this
        /// object is active, it also recreates the tiles, marks the active skin and records the
        /// applied one. When it is inactive, it only computes the new-skin flag, so hasNewSkins can
        /// become true only on a call made while the object is inactive.
        /// </summary>
        void FillContentWithItems(Transform content, List<SkinDataItem> items)
        {
            if (gameObject == null)
            {
                return;
            }

            bool showItems = gameObject.activeSelf;

            // cleanup children
            if (showItems)
            {
                DestroyContentChildren(content);
            }
            
            hasNewSkins = false;
            dataItems.Clear();
            readyDataItem = null;

            // fill data with items from items collection
            for (int i = 0; i < skinUids.Count; ++i)
            {
                string uid = skinUids[i];
                // One catalogue lookup per id, and ids without a catalogue entry are dropped; e.g.
                // skinUids [a, b, c] with only a and c in the catalogue gives dataItems [a, c].
                SkinDataItem item = items.Find(x => { return x.Uid == uid; });
                if (item != null)
                {
                    dataItems.Add(item);
                }
            }

            if (showItems)
            {
                // Marks the applied skin, or else the first one, as active before tiles are built,
                // so that tile starts selected.
                FindAndSetActiveItem(dataItems);
            }

            PlayerSettingsData user = PlayFabManager.Instance.PlayerSettings;
            bool isTournament = user.Tournament.TournamentMode;

            for (int i = 0; i < dataItems.Count; ++i)
            {
                var dataItem = dataItems[i];
                bool hasInInventory = PlayFabManager.Instance.PlayFabStore.HasItemInInventoty(dataItem.Uid);
                // A tournament-only skin the player does not own is hidden in tournament mode, and
                // also outside it when flagged VisibleForInventoryOnly; owned skins are never
                // skipped here.
                if (!hasInInventory && dataItem.TournamentOnly && (isTournament || dataItem.VisibleForInventoryOnly))
                {
                    continue;
                }

                // check for new items
                if (!String.IsNullOrEmpty(dataItem.Version))
                {
                    if (String.IsNullOrEmpty(itemState.NewSkinsVersion))
                    {
                        if (!showItems)
                        {
                            hasNewSkins = true;
                        }
                    }
                    else
                    {
                        Version playerLastReview = new Version(itemState.NewSkinsVersion);
                        Version skinVersion = new Version(dataItem.Version);
                        if (skinVersion.CompareTo(playerLastReview) > 0)
                        {
                            if (!showItems)
                            {
                                hasNewSkins = true;
                            }
                        }
                    }
                }

                // On the hidden pass the loop stops here: only the new-skin flag is computed and
                // no tiles are made.
                if (!showItems)
                {
                    continue;
                }

                SkinItem item = Instantiate(SkinItem, content);
                // The index i is the position in dataItems, and skipped entries still count, so
                // the tile indices can have gaps.
                item.UpdateView(dataItem, i, ref OnReadyChanged, dataItem.IsActive);

                if (dataItem.IsActive)
                {
                    readyDataItem = item.DataItem;
                }
            }
        }

        
        
        /// <summary>
        /// Selecting a tile only previews it. The IsActive flags and the bottom buttons change, but
        /// nothing is saved until apply. For a weapon, the GunPreview on the preview object is
        /// updated; for other item types, the static preview event is raised with the skin id.
        /// </summary>
        void OnItemClick(SkinItem sender)
        {
            activeItem = sender;

            ToggleActive(dataItems);
            SwitchBottomButtons();            

            // preview update 
            if (itemState is WeaponState)
            {
                if (currentPreview != null)
                {
                    WeaponState weapon = (WeaponState)itemState;
                    GunPreview preview = currentPreview.GetComponent<GunPreview>();
                    preview.UpdateView(weapon.GunID, activeItem.DataItem);
                }
            }
            else
            {
                if (Customization.OnSkinPreviewChanged != null)
                {
                    Customization.OnSkinPreviewChanged(activeItem.DataItem.Uid);
                }
            }
        }

        void ToggleActive(List<SkinDataItem> items)
        {
            foreach (SkinDataItem item in items)
            {
                // Every other item has IsActive cleared, because each item is compared against the
                // selected tile's data.
                item.IsActive = item.Equals(activeItem.DataItem);
            }
        }

        /// <summary>
        /// Marks the item whose Uid equals the state's SkinUid. If none matches, for example when
        /// the saved skin is no longer in skinUids, the first item becomes active as a fallback.
        /// Null entries are skipped.
        /// </summary>
        void FindAndSetActiveItem(List<SkinDataItem> items)
        {
            string currentUid = itemState != null ? itemState.SkinUid : string.Empty;
            
            bool exist = false;
            foreach (SkinDataItem item in items)
            {
                if (item != null)
                {
                    item.IsActive = currentUid == item.Uid;
                    if (item.IsActive)
                    {
                        exist = true;
                    }
                }                
            }

            if (!exist && items.Count > 0 && items[0] != null)
            {
                items[0].IsActive = true;
            }
        }

        /// <summary>
        /// Callers use this to show the skins for an item. The arguments are stored so that
        /// _OnEnable can rebuild with the same data. An empty id list clears both selections and
        /// hides all bottom buttons before the rebuild. If the catalogue cannot be read, the method
        /// logs and returns, leaving the previous tiles in place.
        /// </summary>
        public void UpdateView(BaseItemState _itemState, List<string> _skinUids, GameObject preview)
        {
            currentPreview = preview;
            itemState = _itemState;            
            skinUids = _skinUids;

            if (skinUids.Count == 0)
            {
                readyDataItem = null;
                activeItem = null;

                SwitchBottomButtons();
            }

            // Reset so the callback starts empty for the tiles created in this rebuild.
            OnReadyChanged = null;

            List<SkinDataItem> items = new List<SkinDataItem>();
            if (!PlayFabManager.Instance.TryGetItemInitSettings<SkinDataItem>("Skin", out items))
            {
                Debug.LogWarning("EquipmentSkinsController._OnEnable() can't load items");
                return;
            }

            FillContentWithItems(SkinContent, items);
        }

        protected override void _OnEnable()
        {
            base._OnEnable();

            // Each subscription here is removed one-for-one in _OnDisable; adding one without the
            // other would run handlers twice after re-enabling.
            View.OnBtnApplyClickEvent += OnApplyBtn;
            View.OnBtnGetInPackClickEvent += OnGetInPackBtn;
            View.OnBtnUnlockClickEvent += OnUnlockBtn;

            SkinItem.OnItemClick += OnItemClick;

            AppController controller = AppController.Instance;
            controller.Model.Wallet.OnBuyEvent += OnBuyPack;

            // Rebuilds with the last stored arguments. Before any UpdateView call, itemState is
            // null and skinUids is empty, which yields an empty list with all buttons hidden.
            UpdateView(itemState, skinUids, currentPreview);            
        }

        protected override void _OnDisable()
        {
            base._OnDisable();

            View.OnBtnApplyClickEvent -= OnApplyBtn;
            View.OnBtnGetInPackClickEvent -= OnGetInPackBtn;
            View.OnBtnUnlockClickEvent -= OnUnlockBtn;
            
            SkinItem.OnItemClick -= OnItemClick;
            OnReadyChanged = null;

            // AppController is checked before it is used, so unsubscribing is skipped when it is
            // no longer alive.
            if (AppController.IsAlive)
            {       
                AppController controller = AppController.Instance;
                controller.Model.Wallet.OnBuyEvent -= OnBuyPack;

                // The preview is reverted only when a different, unapplied skin was being
                // previewed. For a weapon this goes through GunPreview, and otherwise through the
                // preview event.
                if (activeItem != null)
                {
                    // no need to change anything
                    if (readyDataItem != null && readyDataItem != activeItem.DataItem)
                    {
                        if (itemState is WeaponState)
                        {
                            // update view back to ready skin
                            WeaponState weapon = (WeaponState)itemState;

                            if (currentPreview != null)
                            {
                                GunPreview preview = currentPreview.GetComponent<GunPreview>();
                                preview.UpdateView(weapon.GunID, readyDataItem);
                            }
                        }
                        else
                        {
                            if (Customization.OnSkinPreviewChanged != null)
                            {
                                Customization.OnSkinPreviewChanged(readyDataItem.Uid);
                            }
                        }
                    }
                }
            }            
        }

        /// <summary>
        /// Sets the buttons for the selection. With no selection, everything is hidden. An
        /// unlocked, applied skin shows Applied. An unlocked skin that is not applied shows Apply,
        /// or Get In Pack when it comes in a pack the player does not own. A locked tournament-only
        /// skin shows only the hint when a hint object exists. Any other locked skin shows Unlock
        /// with its gold price, or 0 when it has no gold price.
        /// </summary>
        void SwitchBottomButtons()
        {
            if(activeItem == null)
            {
                if (View.tournamentSkinHint != null)
                {
                    View.tournamentSkinHint.SetActive(false);
                }
                View.btnUnlock.SetActive(false);
                View.btnApplied.SetActive(false);
                View.btnApply.SetActive(false);
                View.btnGetInPack.SetActive(false);
            }
            else
            {
                if (!activeItem.Locked)
                {
                    if (View.tournamentSkinHint != null)
                    {
                        View.tournamentSkinHint.SetActive(false);
                    }
                    View.btnUnlock.SetActive(false);

                    if (activeItem.Ready)
                    {
                        View.btnApplied.SetActive(true);
                        View.btnApply.SetActive(false);
                        View.btnGetInPack.SetActive(false);
                    }
                    else
                    {
                        View.btnApplied.SetActive(false);

                        if (!activeItem.DataItem.InPack || PlayFabManager.Instance.PlayFabStore.HasItemInInventoty(activeItem.DataItem.Uid))
                        {
                            View.btnApply.SetActive(true);
                            View.btnGetInPack.SetActive(false);
                        }
                        else
                        {
                            View.btnApply.SetActive(false);
                            View.btnGetInPack.SetActive(true);
                        }
                    }
                }
                else
                {
                    if (View.tournamentSkinHint != null && activeItem.DataItem.TournamentOnly)
                    {
                        View.tournamentSkinHint.SetActive(true);
                        View.btnUnlock.SetActive(false);
                    }
                    else
                    {
                        if (View.tournamentSkinHint != null)
                        {
                            View.tournamentSkinHint.SetActive(false);
                        }
                        View.btnUnlock.SetActive(true);

                        if (activeItem.DataItem.VirtualCurrencyPrices.ContainsKey(PlayerCurrencyType.Golds))
                        {
                            View.UnlockPrice.text = activeItem.DataItem.VirtualCurrencyPrices[PlayerCurrencyType.Golds].ToString();
                        }
                        else
                        {
                            View.UnlockPrice.text = "0";
                        }
                    }
                    
                    View.btnApplied.SetActive(false);
                    View.btnApply.SetActive(false);
                    View.btnGetInPack.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Commits the selected skin by setting readyDataItem and itemState.SkinUid, then
        /// serializes the whole Weapons or Items collection from PlayerSettings to JSON and saves
        /// it under that key. The save includes the new SkinUid only if itemState is one of the
        /// objects held in that collection. It needs a selected tile.
        /// </summary>
        public void ApplyChanges()
        {
            readyDataItem = activeItem.DataItem;
            itemState.SkinUid = activeItem.DataItem.Uid;

            PlayerSettingsData user = PlayFabManager.Instance.PlayerSettings;
            
            if (itemState is WeaponState)
            {
                PlayFabManager.Instance.SetUserData("Weapons", JsonConvert.SerializeObject(user.Weapons));
            }
            else
            {                
                PlayFabManager.Instance.SetUserData("Items", JsonConvert.SerializeObject(user.Items), false);
            }

            if (Customization.OnSkinChanged != null)
            {
                Customization.OnSkinChanged();
            }
        }

        /// <summary>
        /// Tiles are notified first, then the change is saved, then the buttons are recomputed from
        /// the tile's updated state.
        /// </summary>
        void OnApplyBtn()
        {
            if (OnReadyChanged != null)
            {
                OnReadyChanged(activeItem);                
            }

            ApplyChanges();
            SwitchBottomButtons();
            
            AnalyticsManager.Instance.TrackActionSkin(activeItem.DataItem.Uid, SkinActionType.Apply);
        }
        
        /// <summary>
        /// If the skin has no gold price, a not-for-sale alert is shown. If the player has too
        /// little gold, a not-enough-currency popup shows the shortfall; e.g. a price of 500 with a
        /// balance of 320 shows 180. Otherwise the purchase is sent, and on success the skin is
        /// applied as if Apply had been pressed.
        /// </summary>
        void OnUnlockBtn()
        {
            if (!activeItem.DataItem.VirtualCurrencyPrices.ContainsKey(PlayerCurrencyType.Golds))
            {
                string warning = "This skin is not for sale.";
                Debug.LogWarning(warning);
                PlatformUtil.ShowAlert(string.Empty, warning);
                return;
            }

            AnalyticsManager.Instance.TrackInitiateSkinUnlock();

            PlayerSettingsData user = PlayFabManager.Instance.PlayerSettings;
            int gold = (int)activeItem.DataItem.VirtualCurrencyPrices[PlayerCurrencyType.Golds];

            if (user.Currency[PlayerCurrencyType.Golds] < gold)
            {
                AnalyticsManager.Instance.TrackActionSkin(activeItem.DataItem.Uid, SkinActionType.Attempt);

                PopupNotEnoughCurrencyView popupAlert = PopupManager.Instance.GetRegisteredPopup<PopupNotEnoughCurrencyView>();
                if (popupAlert != null)
                {
                    popupAlert.CurCurrencyType = CurrencyType.Gold;
                    popupAlert.Show(gold - user.Currency[PlayerCurrencyType.Golds]);
                }
                else
                {
                    Debug.LogWarning("OnUnlockBtn() can't get PopupNotEnoughCurrencyView");
                }                
            }
            else
            {
                // The callback reads activeItem when the purchase completes, so the skin applied
                // is whichever tile is selected at that moment.
                PlayFabManager.Instance.BuyItem(activeItem.DataItem.Uid, PlayerCurrencyType.Golds, gold,
                    () => {
                        AnalyticsManager.Instance.TrackActionSkin(activeItem.DataItem.Uid, SkinActionType.Unlock);

                        // the same as apply
                        OnApplyBtn();
                    });
            }
        }

        /// <summary>
        /// After any wallet purchase the buttons are recomputed, so a newly owned pack can turn Get
        /// In Pack into Apply.
        /// </summary>
        void OnBuyPack()
        {
            SwitchBottomButtons();
        }

        /// <summary>
        /// Reaches the shop's main sale controller through the menu HUD and requests sale data if
        /// no sale items are listed. It then opens the pack info popup for the first pack whose
        /// item list contains the selected skin id. Nothing opens when no listed pack contains it.
        /// </summary>
        void OnGetInPackBtn()
        {
            var photonConnection = transform.root.GetComponent<MainSceneConnection>();
            if (photonConnection != null && activeItem != null)
            {
                MainSaleController shopController = photonConnection._menuHUDController.View.ShopController.View.PacksController.View.MainSaleController;

                var saleView = shopController.View;
                if (saleView.MainSaleItemControllers.Count == 0)
                {
                    shopController.GetLoadedDataNoParamTrnament();
                }

                var packView = saleView.PopupPackInfo;
                if (packView != null)
                {
                    foreach (var item in saleView.MainSaleItemControllers)
                    {
                        if(item.Value.View.ShopItemsData.itemsType != null && item.Value.View.ShopItemsData.itemsType.Exists(x => x.itemId == activeItem.DataItem.Uid))
                        {
                            packView.ShopItemsData = item.Value.View.ShopItemsData;
                            packView.BuyController = item.Value.View.BuyController;
                            packView.BuyController.View.Button = saleView.Button;
                            packView.gameObject.SetActive(true);
                            break;
                        }
                    }                    
                }
            }
        }
    }
}
