/*
 * Drives one shop item's buy button, switching its visible sub-buttons between credits, gold,
 * real-money, free, bought, timer, disabled, enabled and pending states as the item's price and
 * the player's inventory change. A tap in OnBuyBtnBuyClick checks the balance or starts a store,
 * in-app or rewarded-video flow through the wallet, PlayFab store, purchase context or ads
 * singletons. Each flow ends in a success callback that refreshes player data and opens the reward
 * popup, or in OnFail, which restores the last price state. Boost items also run CheckBoostTime,
 * which reads the inventory to choose between a countdown, a disabled button and a buy button. The
 * controller subscribes to view and singleton events in _OnEnable and removes them in _OnDisable,
 * so callbacks only reach enabled controllers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CytaVan.Common.Utils;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;
using CytaVan.InAppPurchases;
using CytaVan.Plugins.Analytics;
using CytaVan.UI.Menu.Shop;
using EvmeTra.App;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Shop
{
    /// <summary>
    /// Holds per-item purchase flags shared by the state methods: _isBought and _isPending feed the
    /// button's interactable flag, _lastState remembers which price button to restore after a
    /// pending or failed purchase, and _videoAsked marks a rewarded video as requested by this
    /// controller.
    /// </summary>
    public class BuyController : CytaVan.Common.UI.UIController<BuyView>
    {
        /// <summary>
        /// Static, so the value is shared by every BuyController; TrackPurchase reads it to pick
        /// the "Find More" analytics labels, and any controller being disabled resets it to false.
        /// </summary>
        public static bool IsFindMore
        {
            get { return isFindMore; }
            set { isFindMore = value; }
        }

        private bool _isBought = false;
        private bool _isPending = false;
        /// <summary>
        /// Set only when a free, non-pack tap asks for a video; OnRewardedVideoFinished grants the
        /// item only while it is set, because the ads events go to every enabled controller that
        /// subscribed.
        /// </summary>
        private bool _videoAsked = false;

        /// <summary>
        /// Data available through this property after OnStart method completion 
        /// </summary>
        private PlayerSettingsData PlayerSettings
        {
            get
            { return DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings; }
        }

        /// <summary>
        /// Setting true on a non-Boost item switches to the bought button; Boost items keep their
        /// timer or disabled button instead. The button is looked up lazily under the root and made
        /// non-interactable while bought.
        /// </summary>
        public bool IsBought
        {
            get { return _isBought; }
            set
            {
                _isBought = value;
                // Boost items skip ShowBought so that ShowTime and ShowDisable, which set IsBought
                // themselves, are not overwritten by the bought button.
                if (View.ItemData != null && View.ItemData.type != "Boost")
                {
                    if (_isBought)
                    {
                        ShowBought();
                    }
                }
                if (View.Button == null)
                {
                    View.Button = transform.root.GetComponentInChildren<Button>();
                }
                if (View.Button != null)
                {
                    View.Button.interactable = !_isBought;
                }
            }
        }

        /// <summary>
        /// Shows or hides the scene-wide pending overlay; the button's interactable flag follows
        /// the pending state only while the item is not bought, so finishing a pending step never
        /// re-enables a bought item.
        /// </summary>
        public bool IsPending
        {
            get { return _isPending; }
            set
            {
                _isPending = value;
                if (MainSceneConnection != null)
                {
                    MainSceneConnection.ShowPending(value);
                }
                if (!IsBought)
                {
                    if (View.Button == null)
                    {
                        View.Button = transform.root.GetComponentInChildren<Button>();
                    }
                    if (View.Button != null)
                    {
                        View.Button.interactable = !_isPending;
                    }
                }
            }
        }

        /// <summary>
        /// A numeric value kept on the controller alongside the other state fields.
        /// </summary>
        private float _delaySec = 5f;
        /// <summary>
        /// Price states only; bought, timer, disabled, enabled and pending screens are not recorded
        /// here, so ShowLastState can always return to a price button after those screens.
        /// </summary>
        private enum ButtonStates
        {
            Credits,
            Gold,
            Real,
            Free,
            None,
        }

        private ButtonStates _lastState = ButtonStates.None;

        private bool _canBought = true;
        /// <summary>
        /// When false, the purchase paths leave IsBought untouched and ShowBought does nothing, so
        /// the item keeps its price button and can be bought again.
        /// </summary>
        public bool CanBought
        {
            get { return _canBought; }
            set
            {
                _canBought = value;
            }
        }

        private bool _needDelay = false;
        /// <summary>
        /// When true, a tap ends by showing the pending button, and disabling the controller
        /// restores the last price state so it does not stay pending.
        /// </summary>
        public bool NeedDelay
        {
            get { return _needDelay; }
            set
            {
                _needDelay = value;
            }
        }
        private bool _restoreNow = false;
        /// <summary>
        /// Set on disable and cleared on enable; CheckBoostTime only asks the server for the time
        /// while this is false.
        /// </summary>
        private bool disableNow = false;
        [SerializeField] private List<ItemInstance> _userInventory;
        /// <summary>
        /// The getter re-reads the PlayFab store's inventory on every access and caches it in the
        /// serialized field; the setter writes straight to the store and does not update the field.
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

        [SerializeField] private Dictionary<string, List<object>> _itemInitSettings;
        /// <summary>
        /// Fetched from the PlayFab store on first read and cached; if the store returns null it is
        /// fetched again on the next read. CheckBoostTime indexes its "Boosts" entry.
        /// </summary>
        public Dictionary<string, List<object>> ItemInitSettings
        {
            get
            {
                if (_itemInitSettings == null)
                {
                    _itemInitSettings = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.ItemInitSettings;
                }
                return _itemInitSettings;
            }
        }
        [SerializeField]
        private MainSceneConnection _mainSceneConnection;
        /// <summary>
        /// Resolved lazily from the root object. The Equals(null) test catches a destroyed Unity
        /// transform, whose == null comparison can disagree with Equals(null); until a connection
        /// is found every access looks again.
        /// </summary>
        public MainSceneConnection MainSceneConnection
        {
            get
            {
                if (_mainSceneConnection == null && transform != null && !transform.Equals(null) && transform.root != null)
                {
                    _mainSceneConnection = transform.root.GetComponent<MainSceneConnection>();
                }
                return _mainSceneConnection;
            }
        }

        /// <summary>
        /// Called before first activation of controller
        /// </summary>
        protected override void OnCreate()
        {
            base.OnCreate();
        }

        /// <summary>
        /// Called after first activation of controller
        /// Called before OnEnable method
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
        }

        /// <summary>
        /// Called each time controller is switched to enabled mode
        /// </summary>
        protected override void _OnEnable()
        {
            // Wires the view's currency and click events, the wallet buy event and the restore
            // event; ads callbacks are only added when the view allows ads, matching the same
            // check in _OnDisable.
            base._OnEnable();

            View.OnCurrencyTypeChange += CurrencyTypeChange;
            View.OnCurrencyCountChange += CurrencyCountChange;
            View.OnBuyBtnBuyClickEvent += OnBuyBtnBuyClick;
            if (DontDestroyMonoSingleton<AppController>.Instance.Model != null)
            {
                // Each wallet buy event, such as the one sent after a boost purchase, makes every
                // enabled controller re-run CheckBoostTime.
                DontDestroyMonoSingleton<AppController>.Instance.Model.Wallet.OnBuyEvent += CheckBoostTime;
            }
            DontDestroyMonoSingleton<CytaVanPurchaseContext>.Instance.OnRestorePurchase += OnRestorePurchase;
            if (View.CanUseAds)
            {
                DontDestroyMonoSingleton<AdsManager>.Instance.OnRewardedVideoFinishedEvent += OnRewardedVideoFinished;
                DontDestroyMonoSingleton<AdsManager>.Instance.OnRewardedVideoIsNotReady += OnRewardedVideoIsNotReady;
            }
            // Allows CheckBoostTime to request the server time again after the controller comes
            // back.
            disableNow = false;
        }

        /// <summary>
        /// Called before controller is deactivated.
        /// </summary>
        protected override void _OnDisable()
        {
            // Removes the same handlers _OnEnable added, guarding the wallet and ads singletons
            // with IsAlive before touching them.
            base._OnDisable();

            View.OnCurrencyTypeChange -= CurrencyTypeChange;
            View.OnCurrencyCountChange -= CurrencyCountChange;
            View.OnBuyBtnBuyClickEvent -= OnBuyBtnBuyClick;
            if (DontDestroyMonoSingleton<AppController>.IsAlive && DontDestroyMonoSingleton<AppController>.Instance.Model != null)
            {
                DontDestroyMonoSingleton<AppController>.Instance.Model.Wallet.OnBuyEvent -= CheckBoostTime;
            }
            // Clears the shared static flag, so a "Find More" context lasts only until any buy
            // controller is disabled.
            isFindMore = false;
            if (DontDestroyMonoSingleton<AdsManager>.IsAlive && View.CanUseAds)
            {
                DontDestroyMonoSingleton<AdsManager>.Instance.OnRewardedVideoFinishedEvent -= OnRewardedVideoFinished;
                DontDestroyMonoSingleton<AdsManager>.Instance.OnRewardedVideoIsNotReady -= OnRewardedVideoIsNotReady;
            }
            disableNow = true;
            // A controller disabled mid-purchase with NeedDelay would otherwise keep the pending
            // button on its next enable.
            if (NeedDelay)
            {
                ShowLastState();
            }
        }

        /// <summary>
        /// Reapplies both the button type and its price text, used after a failed video to undo the
        /// pending look.
        /// </summary>
        public void CurrencyRedraw()
        {
            CurrencyTypeChange();
            CurrencyCountChange();
        }

        /// <summary>
        /// The enum's zero value is the gold price, matched here with the literal 0. Each branch
        /// records _lastState through its Show method, and CheckBoostTime then overrides the result
        /// for Boost items.
        /// </summary>
        private void CurrencyTypeChange()
        {
            if (View.CurrencyType == 0)
            {
                ShowGold();
            }
            else if (View.CurrencyType == CurrencyType.Free)
            {
                ShowFree();
            }
            else if (View.CurrencyType == CurrencyType.Credits)
            {
                ShowCredits();
            }
            else if (View.CurrencyType == CurrencyType.Real)
            {
                ShowReal();
            }
            CheckBoostTime();
        }
        /// <summary>
        /// Gold and credits prices are formatted with "0", so a count of 149.6 shows "150"; real
        /// prices use the view's ready-made text, and free items have no count.
        /// </summary>
        private void CurrencyCountChange()
        {
            if (View.CurrencyType == 0)
            {
                View.BtnPremium.Count.text = View.CurrencyCount.ToString("0");
            }
            else if (View.CurrencyType == CurrencyType.Credits)
            {
                View.BtnCurrency.Count.text = View.CurrencyCount.ToString("0");
            }
            else if (View.CurrencyType == CurrencyType.Real)
            {
                View.BtnReal.Count.text = View.CurrencyTextCount;
            }
            CheckBoostTime();
        }
        /// <summary>
        /// Every sub-button is null-checked, so a view may lack any of them; each Show method
        /// starts here so only one state button stays visible.
        /// </summary>
        private void HideAll()
        {
            if (View.BtnCurrency != null)
            {
                View.BtnCurrency.gameObject.SetActive(false);
            }
            if (View.BtnPremium != null)
            {
                View.BtnPremium.gameObject.SetActive(false);
            }
            if (View.BtnReal != null)
            {
                View.BtnReal.gameObject.SetActive(false);
            }
            if (View.BtnFree != null)
            {
                View.BtnFree.gameObject.SetActive(false);
            }
            if (View.BtnBought != null)
            {
                View.BtnBought.gameObject.SetActive(false);
            }
            if (View.BtnTime != null)
            {
                View.BtnTime.gameObject.SetActive(false);
            }
            if (View.BtnDisable != null)
            {
                View.BtnDisable.gameObject.SetActive(false);
            }
            if (View.BtnEnable != null)
            {
                View.BtnEnable.gameObject.SetActive(false);
            }
            if (View.BtnPending != null)
            {
                View.BtnPending.gameObject.SetActive(false);
            }
        }
        /// <summary>
        /// The four price methods below are the only ones that update _lastState, which
        /// ShowLastState replays.
        /// </summary>
        public void ShowCredits()
        {
            HideAll();
            if (View.BtnCurrency != null)
            {
                View.BtnCurrency.gameObject.SetActive(true);
            }
            _lastState = ButtonStates.Credits;
        }
        public void ShowGold()
        {
            HideAll();
            if (View.BtnPremium != null)
            {
                View.BtnPremium.gameObject.SetActive(true);
            }
            _lastState = ButtonStates.Gold;
        }
        public void ShowReal()
        {
            HideAll();
            if (View.BtnReal != null)
            {
                View.BtnReal.gameObject.SetActive(true);
            }
            _lastState = ButtonStates.Real;
        }
        public void ShowFree()
        {
            HideAll();
            if (View.BtnFree != null)
            {
                View.BtnFree.gameObject.SetActive(true);
            }
            _lastState = ButtonStates.Free;
        }
        /// <summary>
        /// Does nothing when CanBought is false, leaving whatever button was last shown.
        /// </summary>
        public void ShowBought()
        {
            if (CanBought)
            {
                HideAll();
                if (View.BtnBought != null)
                {
                    View.BtnBought.gameObject.SetActive(true);
                }
            }
        }
        /// <summary>
        /// Used for an active boost with a countdown; marking it bought disables the button without
        /// switching to the bought button, because the item is a Boost.
        /// </summary>
        public void ShowTime()
        {

            Debug.Log("--------------ShowTime");
            HideAll();
            if (View.BtnTime != null)
            {
                View.BtnTime.gameObject.SetActive(true);
            }
            if (CanBought)
            {
                IsBought = true;
            }
        }

        /// <summary>
        /// Shown when the boost is already held or another boost of the same kind is active; same
        /// bought marking as ShowTime.
        /// </summary>
        public void ShowDisable()
        {
            Debug.Log("--------------ShowDisable");
            HideAll();
            if (View.BtnDisable != null)
            {
                View.BtnDisable.gameObject.SetActive(true);
            }
            if (CanBought)
            {
                IsBought = true;
            }
        }

        /// <summary>
        /// Shows the enable marker together with the real-money price button, the state a temporary
        /// boost takes when none is running.
        /// </summary>
        public void ShowEnable()
        {
            HideAll();
            if (View.BtnEnable != null)
            {
                View.BtnEnable.gameObject.SetActive(true);
            }
            if (View.BtnReal != null)
            {
                View.BtnReal.gameObject.SetActive(true);
            }
        }
        /// <summary>
        /// Hides the price buttons and sets IsPending, which also turns on the scene pending
        /// overlay; _lastState is left as is so ShowLastState can restore it.
        /// </summary>
        public void ShowPending()
        {
            HideAll();
            if (View.BtnPending != null)
            {
                View.BtnPending.gameObject.SetActive(true);
            }
            IsPending = true;
        }

        /// <summary>
        /// Entry point for the view's buy click. The tap is ignored for an already bought item
        /// (when CanBought is set) or when no item data is bound. Gold and credits are checked
        /// against the player's balance before a store purchase; real prices start an in-app
        /// purchase; free prices either claim a pack or play a rewarded video.
        /// </summary>
        public void OnBuyBtnBuyClick()
        {
            if ((CanBought && IsBought) || View.ItemData == null)
            {
                return;
            }
            if (View.CurrencyType == 0)
            {
                // Example: a price of 120 with 80 gold fails this check and the popup below is
                // told the 40 gold shortfall.
                if (PlayerSettings.Currency[PlayerCurrencyType.Golds] >= View.CurrencyCount)
                {
                    if (View.ItemData.type == "Pack")
                    {
                        AddPack();
                    }
                    else
                    {
                        AddItem();
                    }
                }
                else
                {
                    // The price is cast to int before subtracting, so any fractional part of the
                    // count is dropped from the shortfall.
                    int value = (int)View.CurrencyCount - PlayerSettings.Currency[PlayerCurrencyType.Golds];
                    View.PopupNotEnoughCurrency.CurCurrencyType = View.CurrencyType;
                    View.PopupNotEnoughCurrency.Show(value);
                    if (CanBought)
                    {
                        // Clears a bought flag that may have been set earlier, re-enabling the
                        // button after the popup.
                        IsBought = false;
                    }
                }
            }
            else if (View.CurrencyType == CurrencyType.Credits)
            {
                if (PlayerSettings.Currency[PlayerCurrencyType.Credits] >= View.CurrencyCount)
                {
                    if (View.ItemData.type == "Pack")
                    {
                        AddPack();
                    }
                    else
                    {
                        AddItem();
                    }
                }
                else
                {
                    int value = (int)View.CurrencyCount - PlayerSettings.Currency[PlayerCurrencyType.Credits];
                    View.PopupNotEnoughCurrency.CurCurrencyType = View.CurrencyType;
                    View.PopupNotEnoughCurrency.Show(value);
                    if (CanBought)
                    {
                        IsBought = false;
                    }
                }
            }
            else if (View.CurrencyType == CurrencyType.Real)
            {
                // Packs and boosts go through their own in-app flows; any other real-money item is
                // a currency pack handled by AddCurrensy.
                if (View.ItemData.type == "Pack")
                {
                    AddPackInApp();
                }
                else if (View.ItemData.type == "Boost")
                {
                    AddBoostInApp();
                }
                else
                {
                    AddCurrensy();
                }
            }
            else if (View.CurrencyType == CurrencyType.Free)
            {
                // Only the video this tap asks for pays the item (a free crate's card shows it).
                _videoAsked = View.ItemData.type != "Pack";
                // Free packs are claimed from the store directly; crates start no video here, and
                // every other free item waits for OnRewardedVideoFinished to grant it.
                if (View.ItemData.type == "Pack")
                {
                    AddPack();
                }else if (View.ItemData.type != "Crate")
                {
                    DontDestroyMonoSingleton<AdsManager>.Instance.ShowRewardedVideo();
                }
            }
            // Runs after every path so a Boost item immediately reflects the new inventory or
            // pending state.
            CheckBoostTime();
            if (NeedDelay)
            {
                ShowPending();
                // For real-money boosts the enable marker is kept on top of the pending button,
                // matching what AddBoostInApp showed.
                if (View.CurrencyType == CurrencyType.Real && View.ItemData.type == "Boost")
                {
                    if (View.BtnEnable != null && View.BtnDisable != null)
                    {
                        View.BtnEnable.gameObject.SetActive(true);
                        View.BtnDisable.gameObject.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// Grants the free item once per requested video; the flag is cleared first so a second
        /// finished event cannot grant it twice.
        /// </summary>
        private void OnRewardedVideoFinished()
        {
            if (View.CanUseAds && _videoAsked)
            {
                _videoAsked = false;
                AddItem();
                if (View.ItemData.Tag == "BlackMarket")
                {
                    DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackAdWatch("bm free item");
                }
            }
        }
        /// <summary>
        /// Undoes the free-item tap: hides the overlay, forgets the video request, alerts the
        /// player, clears the bought flag and redraws the price button.
        /// </summary>
        private void OnRewardedVideoIsNotReady()
        {
            if (MainSceneConnection != null)
            {
                MainSceneConnection.ShowPending(false);
            }
            _videoAsked = false;
            Debug.Log("VIDEO IS NO AVAILABLE");
            string msg = CytaVan.Core.Localization.GetValue("ad_is_not_available", "Advertising is not available now. Try again later");
            AndroidMessage.Create(string.Empty, msg);
            IsBought = false;
            CurrencyRedraw();
        }
        /// <summary>
        /// Sends one analytics label: Black Market tags win over item type, crates and Black Market
        /// items get a "Find More" label while the shared flag is set, and boosts have a single
        /// label. Other items send nothing.
        /// </summary>
        private void TrackPurchase()
        {
            if (View.ItemData.Tag == "BlackMarket")
            {
                if (isFindMore)
                {
                    DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackPurchase("Find More BM");
                }
                else
                {
                    DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackPurchase("BM item");
                }
            }
            else if (View.ItemData.type == "Crate")
            {
                if (isFindMore)
                {
                    DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackPurchase("Find More Crates");
                }
                else
                {
                    DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackPurchase("Crate");
                }
            }
            else if (View.ItemData.type == "Boost")
            {
                DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackPurchase("Boost");
            }
        }
        /// <summary>
        /// Turns on the pending overlay, then adds the item to the wallet. Pack entries add
        /// packItemCount of the pack's item, crates roll their contents in AddCrateItems, and
        /// anything else adds one unit of its own type. Every branch reports to the success or fail
        /// callback.
        /// </summary>
        private void AddItem()
        {
            if (MainSceneConnection != null)
            {
                MainSceneConnection.ShowPending(true);
            }
            if (View.ItemData.isPack)
            {
                DontDestroyMonoSingleton<AppController>.Instance.Model.Wallet.AddItem(View.ItemData.packItemID, View.ItemData.itemID, View.ItemData.packItemCount, View.ItemData.Tag, OnAddItemSuccess, OnAddItemFail);
            }
            else if (View.ItemData.type == "Crate")
            {
                AddCrateItems();
            }
            else
            {
                DontDestroyMonoSingleton<AppController>.Instance.Model.Wallet.AddItem(View.ItemData.type, View.ItemData.itemID, 1, View.ItemData.Tag, OnAddItemSuccess, OnAddItemFail);
            }
        }
        /// <summary>
        /// Returns early when the view, HUD controller or item data is gone, so a callback after
        /// teardown touches nothing.
        /// </summary>
        private void OnAddItemSuccess()
        {
            if (View == null  || View.MenuHUDController == null || View.ItemData == null)
            {
                Debug.Log("OnAddItem Fail null found");
                return;
            }
            Debug.Log("OnAddItemSuccess");

            // The refresh callback updates the HUD, hides the overlay and, for Black Market items,
            // removes the bought entry from the current container (blueprints are stored under one
            // shared key) before pushing the wallet.
            DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.GetCombinedInfo((success) =>
            {
                View.MenuHUDController.View.UpdatePlayerInfo();
                if (MainSceneConnection != null)
                {
                    MainSceneConnection.ShowPending(false);
                }
                if (View.ItemData.Tag == "BlackMarket")
                {
                    if (View.ItemData.type == "Blueprint")
                    {
                        DontDestroyMonoSingleton<AppController>.Instance.Model.Wallet.Progress.CurBMContainer.RemoveItem("blueprints");
                    }
                    else
                    {
                        DontDestroyMonoSingleton<AppController>.Instance.Model.Wallet.Progress.CurBMContainer.RemoveItem(View.ItemData.itemID);
                    }
                    DontDestroyMonoSingleton<AppController>.Instance.Model.Wallet.PushAll();
                }
            });
            // The bought state and reward popup below are set right after the refresh request is
            // issued; they do not depend on its callback.
            if (CanBought)
            {
                IsBought = true;
            }
            ShowBought();
            // Builds a single reward entry from packItemID: known ids map to their slot type, and
            // a skin swaps in the skin id and the owning item id.
            List<CrateOptionItem> crate = new List<CrateOptionItem>();
            CrateOptionItem add = new CrateOptionItem();
            add.ItemID = View.ItemData.packItemID;
            add.ItemCount = View.ItemData.packItemCount;

            if (add.ItemID == "Part")
            {
                add.ItemType = CratesSlotTypes.Part;
            }
            else if (add.ItemID == "WeaponKit")
            {
                add.ItemType = CratesSlotTypes.WeaponKit;
            }
            else if (add.ItemID == "ArmorKit")
            {
                add.ItemType = CratesSlotTypes.ArmorKit;
            }
            else if (add.ItemID == "Skin")
            {
                add.ItemType = CratesSlotTypes.Skin;
                add.ItemID = View.ItemData.skinID;
                add.SkinID = View.ItemData.itemID;
            }
            else if (add.ItemID == "CS")
            {
                add.ItemType = CratesSlotTypes.Credits;
            }
            else
            {
                // Any other reward is the item bought itself, in the count AddItem asked for.
                add.ItemID = View.ItemData.itemID;
                add.ItemCount = View.ItemData.isPack ? View.ItemData.packItemCount : 1;
                if (View.ItemData.type == "Blueprint")
                {
                    add.ItemType = CratesSlotTypes.Blueprint;
                }
            }
            crate.Add(add);
            // The popup reads DropedItems when it becomes active, so the list is assigned before
            // SetActive.
            var reward = DontDestroyMonoSingleton<CytaVan.Common.UI.PopupManager>.Instance.GetRegisteredPopup<PopupYourRewardView>();
            reward.DropedItems = crate;
            reward.gameObject.SetActive(true);
            TrackPurchase();
        }

        /// <summary>
        /// Only hides the overlay and alerts; the button state is left as it was before the tap.
        /// </summary>
        private void OnAddItemFail()
        {
            if (MainSceneConnection != null)
            {
                MainSceneConnection.ShowPending(false);
            }
            Debug.Log("OnAddItemFail");
            string msg = CytaVan.Core.Localization.GetValue("alert_add_new_item_fail_title", "Add new item fail");
            AndroidMessage.Create(string.Empty, msg);
        }
        /// <summary>
        /// After the player data refresh, shows the crate's rolled items from the view and sends
        /// one skin unlock event for the first skin dropped; later skins in the same crate send
        /// none.
        /// </summary>
        private void OnAddItemCrateSuccess()
        {
            Debug.Log("OnAddItemCrateSuccess");
            DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.GetCombinedInfo((success) =>
            {
                if (View.DropedItems != null)
                {
                    var reward = DontDestroyMonoSingleton<CytaVan.Common.UI.PopupManager>.Instance.GetRegisteredPopup<PopupYourRewardView>();
                    reward.DropedItems = View.DropedItems;
                    reward.gameObject.SetActive(true);
                }
                if (MainSceneConnection != null)
                {
                    MainSceneConnection.ShowPending(false);
                }
                foreach (var droppedItem in View.DropedItems)
                {
                    if (droppedItem.ItemType == CratesSlotTypes.Skin)
                    {
                        DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackActionSkin(droppedItem.SkinID, SkinActionType.Unlock, true);
                        break;
                    }
                }
            });

        }
        /// <summary>
        /// Requests the pack for free from the PlayFab store; its callbacks receive a pack id and
        /// act only when it matches this item.
        /// </summary>
        private void AddPack()
        {
            if (MainSceneConnection != null)
            {
                MainSceneConnection.ShowPending(true);
            }
            DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.GetFreePack(View.ItemData.itemID, OnPackSuccess, OnPackFail);
        }
        /// <summary>
        /// Shared failure path for store and in-app purchases: alerts the player, clears pending
        /// and bought, ends the view's pending display and returns to the recorded price button.
        /// </summary>
        private void OnFail()
        {
            string msg = CytaVan.Core.Localization.GetValue("purchase_fail", "Unable to finish Your purchase");
            CytaVan.Common.Utils.PlatformUtil.ShowAlert(string.Empty, msg);
            IsPending = false;
            IsBought = false;
            View.OnBuyPendingEnd();
            ShowLastState();
            Debug.Log("---------OnFail Buy");
        }

        /// <summary>
        /// Filters failures by product id, acting only when it matches this item's purchase id.
        /// </summary>
        private void OnFailPurchase(string prodID)
        {
            if (View.ItemData != null && prodID == View.ItemData.purchaseId)
            {
                OnFail();
            }
        }

        private void OnBoostSuccessBuy()
        {
            OnBoostSuccessBuy(true);
        }

        /// <summary>
        /// Clears pending, lets CheckBoostTime show the new timer, then clears IsBought and forces
        /// the button off afterwards, since clearing IsBought alone would make it interactable
        /// again. The wallet push and buy event make every enabled controller re-check its boost.
        /// </summary>
        private void OnBoostSuccessBuy(bool success)
        {
            Debug.Log("---------OnSuccess Boost Buy");
            IsPending = false;
            CheckBoostTime();
            IsBought = false;
            View.Button.interactable = (false);
            View.OnBuyPendingEnd();
            DontDestroyMonoSingleton<AppController>.Instance.Model.Wallet.PushAll();
            DontDestroyMonoSingleton<AppController>.Instance.Model.Wallet.SendBuyEvent();
        }

        /// <summary>
        /// Currency packs bought with real money: restores the price button, then shows gold and
        /// credits rewards only when the item grants a positive amount of either.
        /// </summary>
        private void OnSuccessCurrensy()
        {
            Debug.Log("---------OnSuccess Buy");
            IsPending = false;
            ShowLastState();
            View.OnBuyPendingEnd();
            var reward = new List<CrateOptionItem>();
            CrateOptionItem add;
            bool needShow = false;
            if (View.ItemData.GoldsCount > 0)
            {
                add = new CrateOptionItem();
                add.ItemID = "GD";
                add.ItemCount = View.ItemData.GoldsCount;
                add.ItemType = CratesSlotTypes.Golds;
                reward.Add(add);
                needShow = true;
            }
            if (View.ItemData.CreditsCount > 0)
            {
                add = new CrateOptionItem();
                add.ItemID = "CS";
                add.ItemCount = View.ItemData.CreditsCount;
                add.ItemType = CratesSlotTypes.Credits;
                reward.Add(add);
                needShow = true;
            }
            if (needShow)
            {
                var rewardPopup = DontDestroyMonoSingleton<CytaVan.Common.UI.PopupManager>.Instance.GetRegisteredPopup<PopupYourRewardView>();
                rewardPopup.DropedItems = reward;
                rewardPopup.gameObject.SetActive(true);
            }


            // The item tag marks purchases started from the not-enough-currency popup so they get
            // their own analytics label.
            if (View.ItemData.Tag == "PopupNotEnoughCurrency")
            {
                DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackPurchase("Not Enough Currency");
            }
        }

        /// <summary>
        /// Ignores results for other packs; for this pack, refreshes player data before listing the
        /// rewards.
        /// </summary>
        private void OnPackSuccess(string packID)
        {
            if (View.ItemData.itemID == packID)
            {
                DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.GetCombinedInfo((success) =>
                {
                    ShowPackRewardPopup();
                });
            }
        }
        /// <summary>
        /// Waits six seconds before refreshing player data and running the boost success path, for
        /// results matching this item's id.
        /// </summary>
        private void OnBoostSuccess(string packID)
        {
            if (View.ItemData.itemID == packID)
            {
                StartCoroutine(DoBosstPackDelay(6f));
            }
        }
        private void OnPackFail(string packID)
        {
            if (View.ItemData.itemID == packID)
            {
                OnFail();
            }
        }
        private void OnBoostFail(string packID)
        {
            if (View.ItemData.itemID == packID)
            {
                OnFail();
            }
        }
        /// <summary>
        /// Shows pending first so the button cannot be tapped again while the store purchase runs;
        /// both failure callbacks share OnFail.
        /// </summary>
        private void AddCurrensy()
        {
            ShowPending();
            DontDestroyMonoSingleton<CytaVanPurchaseContext>.Instance.PurchaseProduct(View.ItemData.purchaseId, OnSuccessCurrensy, OnFail, OnFail);
        }
        /// <summary>
        /// The enable marker stays visible over the pending button until the purchase finishes.
        /// </summary>
        private void AddBoostInApp()
        {
            ShowPending();

            if (View.BtnEnable != null && View.BtnDisable != null)
            {
                View.BtnEnable.gameObject.SetActive(true);
                View.BtnDisable.gameObject.SetActive(false);
            }
            DontDestroyMonoSingleton<CytaVanPurchaseContext>.Instance.PurchaseProduct(View.ItemData.purchaseId, OnBoostSuccessBuy, OnFail, OnFail);
        }

        /// <summary>
        /// Marks the pack bought before the purchase completes; OnFail clears that flag and
        /// restores the price button if it fails.
        /// </summary>
        private void AddPackInApp()
        {
            MainSceneConnection.ShowPending(true);
            if (CanBought)
            {
                IsBought = true;
            }
            DontDestroyMonoSingleton<CytaVanPurchaseContext>.Instance.PurchaseProduct(View.ItemData.purchaseId, ShowPackRewardPopup, OnFail, OnFail);
        }
        /// <summary>
        /// Walks every option of every crate slot without rolling, checking whether the wallet
        /// still has blueprints or skins to give for slot items of those kinds. Finding an empty
        /// list ends that slot's option loop and clears the matching flag. The crate is marked
        /// bought only when both flags end false; if no slot holds a blueprint or skin, it is never
        /// marked.
        /// </summary>
        public void CheckCrateItems()
        {
            bool itemIsBlueprints = true;
            bool itemIsSkins = true;
            foreach (var slotType in View.ItemData.crateSettings.SlotTypes)
            {
                foreach (var option in View.ItemData.crateSettings.Options)
                {
                    var item = option.GetItemByType(slotType);
                    if (item != null)
                    {
                        if (item.ItemType == CratesSlotTypes.Blueprint || item.ItemType == CratesSlotTypes.WeaponBlueprint || item.ItemType == CratesSlotTypes.ArmorBlueprint)
                        {
                            List<string> blueprintList = null;
                            if (item.ItemType == CratesSlotTypes.Blueprint)
                            {
                                blueprintList = DontDestroyMonoSingleton<AppController>.Instance.Model.Wallet.GetActualBlueprintIds();
                            }
                            else if (item.ItemType == CratesSlotTypes.WeaponBlueprint)
                            {
                                blueprintList = DontDestroyMonoSingleton<AppController>.Instance.Model.Wallet.GetActualWeaponBlueprintIds();
                            }
                            else if (item.ItemType == CratesSlotTypes.ArmorBlueprint)
                            {
                                blueprintList = DontDestroyMonoSingleton<AppController>.Instance.Model.Wallet.GetActualBodyPartBlueprintIds();
                            }
                            if (blueprintList.Count == 0)
                            {
                                itemIsBlueprints = false;
                                break;
                            }
                        }
                        else if (item.ItemType == CratesSlotTypes.Skin || item.ItemType == CratesSlotTypes.WeaponSkin || item.ItemType == CratesSlotTypes.ArmorSkin)
                        {
                            Dictionary<string, List<string>> skinList = null;
                            if (item.ItemType == CratesSlotTypes.Skin)
                            {
                                skinList = DontDestroyMonoSingleton<AppController>.Instance.Model.Wallet.GetActualSkinIds();
                            }
                            else if (item.ItemType == CratesSlotTypes.WeaponSkin)
                            {
                                skinList = DontDestroyMonoSingleton<AppController>.Instance.Model.Wallet.GetActualWeaponSkinIds();
                            }
                            else if (item.ItemType == CratesSlotTypes.ArmorSkin)
                            {
                                skinList = DontDestroyMonoSingleton<AppController>.Instance.Model.Wallet.GetActualBodyPartSkinIds();
                            }
                            if (skinList.Count == 0)
                            {
                                itemIsSkins = false;
                                break;
                            }
                        }
                    }
                }
            }
            if (!itemIsBlueprints && !itemIsSkins)
            {
                IsBought = true;
            }
        }

        /// <summary>
        /// Rolls each crate slot once: rnd is an int from 0 to 99 and options are walked with a
        /// running probability sum until it reaches rnd. Example: options of 30, 50 and 20 with rnd
        /// 45 give sums 30 then 80, so the second option is chosen; rnd 0 always picks the first.
        /// The rolled items are stored on the view and sent to the wallet.
        /// </summary>
        private void AddCrateItems()
        {
            bool itemIsBlueprints = true;
            bool itemIsSkins = true;
            int rnd = 0;
            int totalProp = 0;
            List<CrateOptionItem> itemsToDrop = new List<CrateOptionItem>();
            foreach (var slotType in View.ItemData.crateSettings.SlotTypes)
            {
                rnd = UnityEngine.Random.Range(0, 100);
                totalProp = 0;

                foreach (var option in View.ItemData.crateSettings.Options)
                {
                    totalProp += option.Probability;
                    // The break below ends the option loop after the first option that reaches
                    // rnd, even when that option has no item for this slot, so such a slot drops
                    // nothing.
                    if (totalProp >= rnd)
                    {
                        var item = option.GetItemByType(slotType);
                        if (item != null)
                        {
                            if (item.ItemType == CratesSlotTypes.Blueprint || item.ItemType == CratesSlotTypes.WeaponBlueprint || item.ItemType == CratesSlotTypes.ArmorBlueprint)
                            {
                                List<string> blueprintList = null;
                                if (item.ItemType == CratesSlotTypes.Blueprint)
                                {
                                    blueprintList = DontDestroyMonoSingleton<AppController>.Instance.Model.Wallet.GetActualBlueprintIds();
                                }
                                else if (item.ItemType == CratesSlotTypes.WeaponBlueprint)
                                {
                                    blueprintList = DontDestroyMonoSingleton<AppController>.Instance.Model.Wallet.GetActualWeaponBlueprintIds();
                                }
                                else if (item.ItemType == CratesSlotTypes.ArmorBlueprint)
                                {
                                    blueprintList = DontDestroyMonoSingleton<AppController>.Instance.Model.Wallet.GetActualBodyPartBlueprintIds();
                                }
                                // An empty list ends this slot's option loop, so the slot drops
                                // nothing and blueprints count as exhausted for the bought check.
                                if (blueprintList.Count == 0)
                                {
                                    itemIsBlueprints = false;
                                    break;
                                }
                                // Spreads the slot's blueprint count over the available ids.
                                // Example: a count of 5 draws 1 to 4 for the first id with the int
                                // Range, the wallet caps it per id, and the loop stops once the
                                // added counts reach 5.
                                int totalBlueprints = item.ItemCount;
                                int maxSelectBlueprints = 0;
                                foreach (var bp in blueprintList)
                                {
                                    if (maxSelectBlueprints >= totalBlueprints)
                                    {
                                        break;
                                    }
                                    item = new CrateOptionItem();
                                    item.ItemType = CratesSlotTypes.Blueprint;
                                    int count = UnityEngine.Random.Range(1, totalBlueprints - maxSelectBlueprints);
                                    item.ItemID = bp;
                                    item.ItemCount = DontDestroyMonoSingleton<AppController>.Instance.Model.Wallet.CapBlueprintsCount(count, bp);
                                    itemsToDrop.Add(item);
                                    // The capped count is added, so a cap below the draw leaves
                                    // room for later ids.
                                    maxSelectBlueprints += item.ItemCount;
                                }
                            }
                            else if (item.ItemType == CratesSlotTypes.Skin || item.ItemType == CratesSlotTypes.WeaponSkin || item.ItemType == CratesSlotTypes.ArmorSkin)
                            {
                                Dictionary<string, List<string>> skinList = null;
                                if (item.ItemType == CratesSlotTypes.Skin)
                                {
                                    skinList = DontDestroyMonoSingleton<AppController>.Instance.Model.Wallet.GetActualSkinIds();
                                }
                                else if (item.ItemType == CratesSlotTypes.WeaponSkin)
                                {
                                    skinList = DontDestroyMonoSingleton<AppController>.Instance.Model.Wallet.GetActualWeaponSkinIds();
                                }
                                else if (item.ItemType == CratesSlotTypes.ArmorSkin)
                                {
                                    skinList = DontDestroyMonoSingleton<AppController>.Instance.Model.Wallet.GetActualBodyPartSkinIds();
                                }
                                if (skinList.Count == 0)
                                {
                                    itemIsSkins = false;
                                    break;
                                }
                                int totalSkins = item.ItemCount;
                                int maxSelectSkins = 0;
                                foreach (var skin in skinList)
                                {
                                    if (maxSelectSkins >= totalSkins)
                                    {
                                        break;
                                    }
                                    // Only skin groups with more than the default entry give a
                                    // skin; each taken skin is removed from the list just read, so
                                    // a second slot in the same roll reads the list after that
                                    // removal.
                                    if (skin.Value.Count > 1)
                                    {
                                        item = new CrateOptionItem();
                                        item.ItemType = CratesSlotTypes.Skin;
                                        item.ItemID = skin.Key;
                                        item.SkinID = skin.Value.ToArray()[1];//0 - default
                                        skin.Value.Remove(item.SkinID);
                                        item.ItemCount = 1;
                                        itemsToDrop.Add(item);
                                        maxSelectSkins += 1;
                                    }
                                }
                            }
                            else
                            {
                                itemsToDrop.Add(item);
                            }
                        }
                        break;
                    }
                }
            }
            // The crate becomes unbuyable only once both blueprints and skins have run out in this
            // roll.
            if (!itemIsBlueprints && !itemIsSkins)
            {
                IsBought = true;
            }
            View.DropedItems = itemsToDrop;
            DontDestroyMonoSingleton<AppController>.Instance.Model.Wallet.AddCrateItems(View.ItemData.itemID, itemsToDrop, View.CanUseAds, OnAddItemCrateSuccess, OnAddItemFail);
        }

        /// <summary>
        /// Builds the pack reward list from its entries, skipping Golds and Credits entries because
        /// the item's own gold and credit counts are appended after the loop.
        /// </summary>
        private void ShowPackRewardPopup()
        {
            if (View.ItemData == null)
            {
                return;
            }
            // Restoring the price state first also ends pending; ShowBought below then replaces it
            // when the pack counts as bought.
            ShowLastState();
            var items = new List<CrateOptionItem>();
            CrateOptionItem add;
            foreach (var packItem in View.ItemData.itemsType)
            {
                if (packItem.itemType == "Golds" || packItem.itemType == "Credits")
                {
                    continue;
                }
                add = new CrateOptionItem();
                add.ItemID = packItem.itemId;
                add.ItemCount = packItem.itemCount;
                // Entries start untyped; only weapons and skins get a slot type here.
                add.ItemType = CratesSlotTypes.None;
                if (packItem.itemType == "Weapon")
                {
                    add.ItemType = CratesSlotTypes.Weapon;
                }
                items.Add(add);
                // A consumable entry's type is overwritten with its item id on the shared item
                // data, so later reads see the id in place of "Consumable".
                if (packItem.itemType == "Consumable")
                {
                    packItem.itemType = packItem.itemId;
                }
                if (packItem.itemType == "Skin") {
                    add.ItemType = CratesSlotTypes.Skin;
                    add.SkinID = packItem.itemId;
                    // The popup shows a skin under its owning item, so the item id is looked up
                    // from the skin id.
                    string itemIdBySkinId = DontDestroyMonoSingleton<AppController>.Instance.Model.Wallet.GetItemIdBySkinId(add.SkinID);
                    add.ItemID = itemIdBySkinId;
                }
            }
            if (View.ItemData.GoldsCount > 0)
            {
                add = new CrateOptionItem();
                add.ItemID = "GD";
                add.ItemCount = View.ItemData.GoldsCount;
                add.ItemType = CratesSlotTypes.Golds;
                items.Add(add);
            }
            if (View.ItemData.CreditsCount > 0)
            {
                add = new CrateOptionItem();
                add.ItemID = "CS";
                add.ItemCount = View.ItemData.CreditsCount;
                add.ItemType = CratesSlotTypes.Credits;
                items.Add(add);
            }
            var reward = DontDestroyMonoSingleton<CytaVan.Common.UI.PopupManager>.Instance.GetRegisteredPopup<PopupYourRewardView>();
            reward.DropedItems = items;
            reward.gameObject.SetActive(true);
            // The wallet records the pack as bought only when the item is one-time buyable.
            if (CanBought)
            {
                IsBought = true;
                DontDestroyMonoSingleton<AppController>.Instance.Model.Wallet.PackBuy(View.ItemData.itemID);
            }
            ShowBought();
            if (View.MenuHUDController != null)
            {
                View.MenuHUDController.View.UpdatePlayerInfo();
            }
        }

        private void OnRestorePurchase(string itemID)
        {
        }
        /// <summary>
        /// For Boost items only, derives the button from the inventory. A held copy of this boost
        /// is remembered; other held boosts are classified through the "Boosts" settings as
        /// experience or currency. Holding a different boost of the same kind disables the button.
        /// Temporary boosts look for any boost still running. Otherwise a held copy shows its
        /// timer, and no copy shows the real-money price.
        /// </summary>
        public void CheckBoostTime()
        {
            if (View.ItemData != null && UserInventory != null)
            {
                if (View.ItemData.type == "Boost")
                {
                    ItemInstance sameBoost = null;
                    ItemInstance soEx = null;
                    ItemInstance soCr = null;
                    bool inventoryContain = false;
                    foreach (var item in UserInventory)
                    {
                        if (item.ItemId == View.ItemData.purchaseId)
                        {
                            sameBoost = item;
                            // A held copy of this exact boost wins: the same-kind markers are
                            // cleared and the scan stops.
                            soEx = null;
                            soCr = null;
                            break;
                        }
                        else if (item.ItemClass == "Boost")
                        {
                            // Settings are searched only while one of the two kinds is still
                            // unknown; each search stops at the first matching id.
                            if (soCr == null || soEx == null)
                            {
                                foreach (var v in ItemInitSettings["Boosts"])
                                {
                                    BoostInitSettings boost = (BoostInitSettings)v;
                                    if (boost.ItemID == item.ItemId)
                                    {
                                        if (boost.BoostType == BoostTypes.Exp)
                                        {
                                            soEx = item;
                                            break;
                                        }
                                        else if (boost.BoostType == BoostTypes.Curr)
                                        {
                                            soCr = item;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (View.ItemData.boostType == BoostTypes.Exp && soEx != null)
                    {
                        ShowDisable();
                        View.BtnDisable.Count.text = View.CurrencyTextCount;
                        if (CanBought)
                        {
                            IsBought = true;
                        }
                        return;
                    }
                    else if (View.ItemData.boostType == BoostTypes.Curr && soCr != null)
                    {
                        ShowDisable();
                        View.BtnDisable.Count.text = View.CurrencyTextCount;
                        if (CanBought)
                        {
                            IsBought = true;
                        }
                        return;
                    }
                    if (sameBoost != null)
                    {
                        inventoryContain = true;
                    }
                    // A temporary boost looks at every held boost, keeping the one with the most
                    // time left after server time. The comparison starts at zero, so a boost that
                    // has already expired never counts as running.
                    if (View.ItemData.boostType == BoostTypes.Temp)
                    {
                        System.DateTime endTime = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.ServerDateTime;
                        TimeSpan lastTimeBoost = new TimeSpan();
                        ItemInstance boostItem = null;
                        foreach (var item in UserInventory)
                        {
                            if (item.ItemClass == "Boost")
                            {
                                TimeSpan dateDiff = (DateTime)item.Expiration - endTime;
                                if (dateDiff.TotalSeconds > lastTimeBoost.TotalSeconds)
                                {
                                    lastTimeBoost = dateDiff;
                                    boostItem = item;
                                }
                            }
                        }
                        inventoryContain = false;
                        if (boostItem != null)
                        {
                            //temp boost is active
                            ShowDisable();
                            return;
                        }
                        else
                        {
                            //temp boost is not active
                            ShowEnable();
                            return;
                        }
                    }
                    // A held copy of this non-temporary boost stores its expiry on the timer
                    // button and asks the server for the current time; OnGetTimeFinished then
                    // shows the countdown.
                    if (sameBoost != null && View.ItemData.boostType != BoostTypes.Temp)
                    {
                        //boost is active
                        if (inventoryContain)
                        {
                            DateTime endTime = (DateTime)(sameBoost.Expiration);
                            View.BtnTime.Expiration = endTime;
                            if (View.BtnEnable != null && View.BtnDisable != null)
                            {
                                View.BtnEnable.gameObject.SetActive(true);
                                View.BtnDisable.gameObject.SetActive(false);
                            }
                            // Skipped while disabled, so no time request is started for a hidden
                            // controller.
                            if (!disableNow)
                            {
                                DontDestroyMonoSingleton<CytaVan.Common.Utils.PlayFab.PlayFabManager>.Instance.GetTime(OnGetTimeFinished);
                            }
                        }
                        else
                        {
                            //buy disable
                            ShowDisable();
                            View.BtnDisable.Count.text = View.CurrencyTextCount;
                            if (CanBought)
                            {
                                IsBought = true;
                            }
                        }
                    }
                    else if (View.ItemData.boostType != BoostTypes.Temp)
                    {
                        ShowReal();
                        if (View.BtnEnable != null && View.BtnDisable != null)
                        {
                            View.BtnEnable.gameObject.SetActive(true);
                            View.BtnDisable.gameObject.SetActive(false);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Ends early when the Unity object has been destroyed before the server time arrived.
        /// </summary>
        private void OnGetTimeFinished()
        {
            if(gameObject == null || gameObject.Equals(null))
            {
                return;
            }
            System.DateTime curTime = DontDestroyMonoSingleton<CytaVan.Common.Utils.PlayFab.PlayFabManager>.Instance.PlayFabStore.ServerDateTime;
            // Remaining time is expiry minus server time: an expiry of 12:30 with server time
            // 12:00 gives 30 minutes, shown in the timer text and stored on the timer button.
            TimeSpan currentTime = View.BtnTime.Expiration - curTime;
            View.BtnTime.Count.text = bl_UtilityHelper.GetTimeFormat(currentTime);
            View.BtnTime.RemainTime = currentTime;
            ShowTime();
            if (View.BtnEnable != null && View.BtnDisable != null)
            {
                View.BtnEnable.gameObject.SetActive(true);
                View.BtnDisable.gameObject.SetActive(false);
            }
            if (CanBought)
            {
                IsBought = true;
            }
        }
        /// <summary>
        /// Returns to the price button recorded in _lastState; a Boost item with a real price
        /// re-runs CheckBoostTime so it comes back to its timer or disabled state. Pending always
        /// ends here, even when no price state was ever recorded.
        /// </summary>
        private void ShowLastState()
        {
            if (_lastState == ButtonStates.Credits)
            {
                ShowCredits();
            }
            else if (_lastState == ButtonStates.Gold)
            {
                ShowGold();
            }
            else if (_lastState == ButtonStates.Real)
            {
                if (View.ItemData.type == "Boost")
                {
                    CheckBoostTime();
                }
                else
                {
                    ShowReal();
                }
            }
            else if (_lastState == ButtonStates.Free)
            {
                ShowFree();
            }
            IsPending = false;
            View.OnBuyPendingEnd();
        }
        /// <summary>
        /// Waits the given seconds, then restores the last price state.
        /// </summary>
        private IEnumerator DoDelay(float t)
        {
            yield return new WaitForSeconds(t);
            ShowLastState();
        }
        /// <summary>
        /// Waits the given seconds, then refreshes player data and finishes through the boost
        /// success path.
        /// </summary>
        private IEnumerator DoBosstPackDelay(float t)
        {
            yield return new WaitForSeconds(t);
            DontDestroyMonoSingleton<CytaVan.Common.Utils.PlayFab.PlayFabManager>.Instance.PlayFabStore.GetCombinedInfo((success) =>
            {
                OnBoostSuccessBuy(success);
            });
        }


        private void OnApplicationPause(bool isPause)
        {
        }
        private static bool isFindMore = false;
    }
}
