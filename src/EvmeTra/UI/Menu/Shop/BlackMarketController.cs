/*
 * Runs the black-market page of the shop: it keeps a timed container item in the player's PlayFab
 * inventory and shows that container's items as tiles. On enable it scans the inventory and either
 * shows a still-running container or consumes an expired one and adds a random replacement, then
 * starts a once-a-second countdown. A refresh, paid in golds or granted after a rewarded video,
 * picks a different container, consumes the old one and rebuilds the tiles. The refreshing and
 * isAdding flags stop a second request from starting while one is pending. Progress is saved
 * through the PlayFab user data after the tiles are built.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CytaVan.Common.UI;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Core;
using CytaVan.Plugins.Analytics;
using CytaVan.UI.Menu.Shop;
using EvmeTra.App;
using EvmeTra.UI.Menu.Equipment;
using Newtonsoft.Json;
using PlayFab.ClientModels;
using UnityEngine;
using Random = UnityEngine.Random;

namespace EvmeTra.UI.Menu.Shop
{
    public class BlackMarketController : CytaVan.Common.UI.UIController<BlackMarketView>
    {
        /// <summary>
        /// Number of tiles placed in a row before CreateContainerItems moves on to the next row of
        /// ContentRows.
        /// </summary>
        public int HorizontalItems = 3;
        /// <summary>
        /// True while a refresh request is pending; OnBlackMarketRefreshBtn ignores clicks until
        /// OnRefreshSuccess or OnRefreshFail clears it.
        /// </summary>
        public bool refreshing;
        /// <summary>
        /// Gold price of a paid refresh, also used to work out the shortfall shown when the player
        /// has too little.
        /// </summary>
        public int refreshGolds = 100;
        
        /// <summary>
        /// True while AddNewContainer's request is pending, so a second container isn't requested
        /// at the same time.
        /// </summary>
        private bool isAdding;
        /// <summary>
        /// Marks the current refresh as the free one earned by a rewarded video; cleared on refresh
        /// success or failure and when no video is ready.
        /// </summary>
        private bool freeRefreshing = false;

        [SerializeField] private List<ContainerInitSettings> _containers;
        
        /// <summary>
        /// Built on first read while the field is null, from the "Containers" init settings,
        /// keeping only entries flagged isBlackMarket; an empty result is kept too, so later reads
        /// don't retry.
        /// </summary>
        public List<ContainerInitSettings> Containers
        {
            get
            {
                if (_containers == null)
                {
                    _containers = new List<ContainerInitSettings>();
                    var itemInitSettings = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.ItemInitSettings;
                    if (itemInitSettings != null)
                    {
                        foreach (var c in itemInitSettings["Containers"])
                        {
                            var data = (ContainerInitSettings)c;
                            if (data != null && data.isBlackMarket)
                            {
                                _containers.Add(data);
                            }
                        }
                    }
                }

                return _containers;
            }
        }
        
        [SerializeField] private List<ItemInstance> _userInventory;

        /// <summary>
        /// Reads the store's inventory list on every get and mirrors it into the field; the setter
        /// writes only to the store.
        /// </summary>
        public List<ItemInstance> UserInventory
        {
            get
            {
                _userInventory = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.UserInventory;
                return _userInventory;
            }
            set { DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.UserInventory = value; }
        }

        public PlayerSettingsData PlayerSettings
        {
            get { return DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings; }
        }

        /// <summary>
        /// Falls back to a new progress object that is not stored anywhere, so reads never get
        /// null; the setter likewise does nothing when no progress is stored.
        /// </summary>
        public PlayerSettingsData.PlayerProgress Progress
        {
            get
            {
                if (PlayerSettings != null && PlayerSettings.Progress != null)
                    return PlayerSettings.Progress;
                return new PlayerSettingsData.PlayerProgress();
            }
            set
            {
                if (PlayerSettings != null && PlayerSettings.Progress != null)
                    PlayerSettings.Progress = value;
            }
        }

        /// <summary>
        /// Wait between free refreshes earned by a rewarded video.
        /// </summary>
        private readonly TimeSpan dateTimeDelay = new TimeSpan(24,0,0);
        /// <summary>
        /// How many times TryTakeContainerAgain reloads the inventory before it gives up;
        /// curAttemptCount counts the tries made so far.
        /// </summary>
        private int attemptCount = 2;
        private int curAttemptCount;
        protected override void OnCreate()
        {
            base.OnCreate();
        }

        protected override void OnStart()
        {
            base.OnStart();
        }

        /// <summary>
        /// Subscribes to the view's buttons and the ads events, loads the current container, then
        /// starts the countdown that ticks View.TimeRemain down each second.
        /// </summary>
        protected override void _OnEnable()
        {
            base._OnEnable();
            View.OnShopBtnBackClickEvent += OnShopBackBtn;
            View.OnBlackMarketBtnRefreshClickEvent += OnBlackMarketRefreshBtn;
            View.OnBlackMarketBtnAdsClickEvent += OnBlackMarketAdsBtn;
            DontDestroyMonoSingleton<AdsManager>.Instance.OnRewardedVideoFinishedEvent += OnRewardedVideoFinished;
            DontDestroyMonoSingleton<AdsManager>.Instance.OnRewardedVideoIsNotReady += OnRewardedVideoIsNotReady;
            GetLoadedData();
            StartCoroutine(CheckRemainTime(1.0f));
        }

        /// <summary>
        /// Undoes every subscription made in _OnEnable; the ads events are only touched while the
        /// ads singleton is alive. Stopping coroutines ends the countdown, so enabling again
        /// doesn't run two of them.
        /// </summary>
        protected override void _OnDisable()
        {
            base._OnDisable();
            View.OnShopBtnBackClickEvent -= OnShopBackBtn;
            View.OnBlackMarketBtnRefreshClickEvent -= OnBlackMarketRefreshBtn;
            View.OnBlackMarketBtnAdsClickEvent -= OnBlackMarketAdsBtn;
            if (DontDestroyMonoSingleton<AdsManager>.IsAlive)
            {
                DontDestroyMonoSingleton<AdsManager>.Instance.OnRewardedVideoFinishedEvent -= OnRewardedVideoFinished;
                DontDestroyMonoSingleton<AdsManager>.Instance.OnRewardedVideoIsNotReady -= OnRewardedVideoIsNotReady;
            }
            StopAllCoroutines();
        }
        
        /// <summary>
        /// The countdown coroutine does not tick while the app is paused, so on resume the
        /// remaining time is worked out again from the container's expiration.
        /// </summary>
        private void OnApplicationPause(bool pauseStatus)
        {
            if (!pauseStatus)
                UpdateTimer();
        }

        private void OnShopBackBtn()
        {
            gameObject.SetActive(false);
        } 
        
        private void OnBlackMarketAdsBtn()
        {
            if (DontDestroyMonoSingleton<AdsManager>.IsAlive) 
            {
                // Set before the video, so that only this page's own video refreshes it, free.
                freeRefreshing = true;
                DontDestroyMonoSingleton<AdsManager>.Instance.ShowRewardedVideo();
            }
        }
        
        /// <summary>
        /// The refresh is started while freeRefreshing is still true so it takes its free path; the
        /// next free refresh time, one day ahead in store-adjusted time, is then saved with
        /// Progress and the free button hidden.
        /// </summary>
        private void OnRewardedVideoFinished()
        {
            if (!freeRefreshing)
                return;
            OnBlackMarketRefreshBtn();
           var diffTime = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.LocalDateTimeDiff;
            View.TimeAdsRemain = dateTimeDelay;
            // Example: local clock 10:00 and a store offset of +5 min put the next free refresh at
            // 10:05 the following day.
            Progress.FreeBMRefreshTime = DateTime.Now + diffTime + dateTimeDelay;
            DontDestroyMonoSingleton<PlayFabManager>.Instance.SetUserData("Progress", JsonConvert.SerializeObject(Progress), true);
            View.BtnFreeUnlock.SetActive(false);
        }

        /// <summary>
        /// Clears the free flag so a later paid refresh isn't taken as free, and tells the player
        /// no video is available.
        /// </summary>
        private void OnRewardedVideoIsNotReady()
        {
            freeRefreshing = false;
            var str = Localization.GetValue("ad_is_not_available", "Advertising is not available now. Try again later");
            AndroidMessage.Create(string.Empty, str);
        }

        /// <summary>
        /// Free refreshes skip the gold check; paid ones need at least refreshGolds golds.
        /// </summary>
        private void OnBlackMarketRefreshBtn()
        {
            if(refreshing)
                return;
            if (freeRefreshing || PlayerSettings.Currency[PlayerCurrencyType.Golds] >= refreshGolds)
            {
                Debug.Log("start BlackMarketRefresh");
                refreshing = true;
                // Redraws until the pick differs from the shown container, unless only one exists.
                // Example: with three containers and the second one shown, a draw of index 1 is
                // drawn again.
                var rnd = Random.Range(0, Containers.Count);
                while (Containers.Count > 1 && View.CurContainerID == Containers[rnd].ItemId)
                {
                    rnd = Random.Range(0, Containers.Count);
                }
                View.buyingContainerID = Containers[rnd].ItemId;
                // The video's refresh is granted free; the inventory is reloaded so the new
                // container is found, as a purchase adds it.
                if (freeRefreshing)
                {
                    DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.BlackMarketAddNew(View.buyingContainerID,
                        () => DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.GetCombinedInfo(success => OnRefreshSuccess()),
                        OnRefreshFail);
                    return;
                }
                // Buys the new container for refreshGolds golds; OnRefreshSuccess later consumes
                // the old one.
                DontDestroyMonoSingleton<PlayFabManager>.Instance.BuyItem(Containers[rnd].ItemId,
                    PlayerCurrencyType.Golds,
                    refreshGolds,
                    OnRefreshSuccess,
                    OnRefreshFail);
                // Tracked as soon as the purchase is sent, before its result is known.
                DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackPurchase("BM refresh");
            }
            else
            {
                // Shows how many golds are missing, for example 100 needed with 40 held gives 60.
                var c = refreshGolds - PlayerSettings.Currency[PlayerCurrencyType.Golds];
                View.PopupNotEnoughCurrency.CurCurrencyType = CurrencyType.Gold;
                View.PopupNotEnoughCurrency.Show(c);
            }
        }

        /// <summary>
        /// Consumes the old container before CurContainerID is overwritten, since OnConsumeItem
        /// looks the old one up by that id. The tiles are then rebuilt from the new container's
        /// item list and both flags cleared.
        /// </summary>
        private void OnRefreshSuccess()
        {
            Debug.Log("OnRefreshSuccess");
            OnConsumeItem(View.CurContainerID);

            View.CurContainerID = View.buyingContainerID;

            ClearContainerItems();

            foreach (var container in Containers)
            {
                if (container.ItemId == View.CurContainerID)
                {
                    Progress.CurBMContainer.AddContainer(container.ItemId, container.Items);
                    CreateContainerItems(container.Items, Progress.CurBMContainer.Items);
                    break;
                }
            }
            refreshing = false;
            freeRefreshing = false;
        }
        

        private void OnRefreshFail()
        {
            Debug.Log("OnRefreshFail");
            refreshing = false;
            freeRefreshing = false;
            var str = Localization.GetValue("alert_refresh_fail_title", "Refresh Fail");
            AndroidMessage.Create(string.Empty, str);
        }

        /// <summary>
        /// Drops the item from the local inventory list at once and asks the server to consume one
        /// use of it; an item not found is only logged.
        /// </summary>
        private void OnConsumeItem(string id)
        {
            var indexContainer = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.GetItemFromInventory(id);
            if (indexContainer != null)
            {
                UserInventory.Remove(indexContainer);
                DontDestroyMonoSingleton<PlayFabManager>.Instance.ConsumeItem(indexContainer.ItemInstanceId, 1);
            }
            else
            {
                Debug.Log("Cand find instanceId = " + id + " from inventory");
            }
        }

        /// <summary>
        /// Picks any black-market container at random, with no check against the current one. With
        /// no containers the draw is 0, the count check fails and no request is made.
        /// </summary>
        private void AddNewContainer()
        {
            if(isAdding)
                return;
            var rnd = Random.Range(0, Containers.Count);
            if (Containers.Count > rnd)
            {
                View.buyingContainerID = Containers[rnd].ItemId;
                DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.BlackMarketAddNew(View.buyingContainerID, OnAddNewSuccess, OnAddNewFail);
                isAdding = true;
            }
        }

        /// <summary>
        /// The inventory is reloaded first so the new container and its expiration can be found;
        /// tiles are rebuilt only when it is there.
        /// </summary>
        private void OnAddNewSuccess()
        {
            Debug.Log("OnAddNewSuccess");
            DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.GetCombinedInfo((success) =>
            {
                View.CurContainerID = View.buyingContainerID;
                foreach (var container in Containers)
                {
                    if (container.ItemId == View.CurContainerID)
                    {
                        var checkContainer =
                            DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.GetItemFromInventory(View.CurContainerID);
                        if (checkContainer == null)
                        {
                            return;
                        }
                        ClearContainerItems();
                        Progress.CurBMContainer.AddContainer(container.ItemId, container.Items);
                        CreateContainerItems(container.Items, Progress.CurBMContainer.Items);
                        break;
                    }
                }
                isAdding = false;
            });
        }

        /// <summary>
        /// Reloads the inventory and looks for the current container again, calling itself while it
        /// is still missing. Example with attemptCount 2: the first two calls raise curAttemptCount
        /// to 1 and 2, the third sees 2 &gt;= 2, resets the count and clears isAdding.
        /// </summary>
        private void TryTakeContainerAgain()
        {
            if (curAttemptCount >= attemptCount)
            {
                curAttemptCount = 0;
                isAdding = false;
                return;
            }
            curAttemptCount++;
            Debug.Log("TryTakeContainerAgain");
            DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.GetCombinedInfo((success) =>
            {
                foreach (var container in Containers)
                {
                    if (container.ItemId == View.CurContainerID)
                    {
                        var checkContainer =
                            DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.GetItemFromInventory(View.CurContainerID);
                        if (checkContainer == null)
                        {
                            TryTakeContainerAgain();
                            return;
                        }
                        ClearContainerItems();
                        Progress.CurBMContainer.AddContainer(container.ItemId, container.Items);
                        CreateContainerItems(container.Items, Progress.CurBMContainer.Items);
                        break;
                    }
                }
                isAdding = false;
            });
        }
        
        /// <summary>
        /// Clears both pending flags so the player can try again, and shows an alert.
        /// </summary>
        private void OnAddNewFail()
        {
            Debug.Log("OnAddNewFail");
            refreshing = false;
            isAdding = false;
            var str = Localization.GetValue("alert_add_new_fail_title", "Add new container fail");
            AndroidMessage.Create(string.Empty, str);
        }

        /// <summary>
        /// Does nothing when no black-market containers are configured; otherwise runs the same
        /// load as enabling the page.
        /// </summary>
        public void Preload()
        {
            if (Containers == null || Containers.Count == 0)
            {
                return;
            }
            GetLoadedData();
        }
        
        /// <summary>
        /// Looks for a black-market container in the inventory: its class must contain
        /// "BMContainer" and its catalog entry must carry the "BlackMarket" tag. If one is still
        /// running and matches an entry of Containers, its tiles are built and the method returns;
        /// otherwise the scan goes on, and a new container is requested once it ends.
        /// </summary>
        private void GetLoadedData()
        {
            if (UserInventory != null)
            {
                foreach (var item in UserInventory)
                {
                    if (item == null || item.ItemClass == null)
                    {
                        // Skips only this entry; the rest of the inventory is still checked.
                        continue;
                    }
                    var catalogItem = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.GetItemFromCatalog(item.ItemId);
                    if (catalogItem == null)
                    {
                        continue;
                    }
                    if (item.ItemClass.Contains("BMContainer") && catalogItem != null && catalogItem.Tags.Contains("BlackMarket"))
                    {
                        View.CurContainerID = item.ItemId;
                        // Sets View.TimeRemain from the container's expiration, which the check
                        // below needs.
                        UpdateTimer();
                        if (View.TimeRemain.TotalSeconds > 0)
                        {
                            foreach (var container in Containers)
                            {
                                if (container.ItemId == View.CurContainerID)
                                {
                                    Progress.CurBMContainer.AddContainer(container.ItemId, container.Items);
                                    CreateContainerItems(container.Items, Progress.CurBMContainer.Items);
                                    return;
                                }
                            }
                        }
                        else
                        {
                            // The expired container is consumed and the scan ends, so a
                            // replacement is added below in this pass.
                            OnConsumeItem(View.CurContainerID);
                            break;
                        }
                    }
                }
            }
            AddNewContainer();
        }

        /// <summary>
        /// Destroys every tile and empties the dictionary, so CreateContainerItems treats each item
        /// id as new.
        /// </summary>
        private void ClearContainerItems()
        {
            foreach (var item in View.BlackMarketItemControllers)
            {
                if (item.Value != null)
                    GameObject.Destroy(item.Value.gameObject);
            }

            View.BlackMarketItemControllers.Clear();
        }

        /// <summary>
        /// Remaining time is the expiration minus the local clock corrected by the store's offset.
        /// Example: expiration 18:00, local 15:00 and offset +1 h give 2 h. Nothing changes when
        /// the store or the container is missing.
        /// </summary>
        private void UpdateTimer()
        {
            if (DontDestroyMonoSingleton<PlayFabManager>.IsAlive && DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore != null) {
                var diffTime = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.LocalDateTimeDiff;
                var item = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.GetItemFromInventory(View.CurContainerID);
                if (item != null)
                {
                    View.TimeRemain = item.Expiration.Value - (DateTime.Now + diffTime);
                    View.TimeTextRemain.text = bl_UtilityHelper.GetTimeFormat(View.TimeRemain);
                }
            }
        }
        /// <summary>
        /// Builds one tile per item id of the container: items is the full list and itemsEnabled
        /// the ids still open. Each id is looked up as a blueprint and among weapons, then among
        /// consumables and body parts while still unmatched; an id with no match still gets a tile,
        /// left unfilled. Returns early on null lists, a container missing from the inventory,
        /// missing weapon or consumable settings or no rows. Progress is saved at the end.
        /// </summary>
        private void CreateContainerItems(List<string> items,List<string> itemsEnabled)
        {
            if (items == null || itemsEnabled == null)
                return;

            var diffTime = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.LocalDateTimeDiff;
            var item = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.GetItemFromInventory(View.CurContainerID);
            if (item == null)
                return;
            // The timer is set here too, so each rebuild shows the current container's time.
            View.TimeRemain = item.Expiration.Value - (DateTime.Now + diffTime);
            if (View.TimeTextRemain != null && View.TimeTextRemain.text != null)
                View.TimeTextRemain.text = bl_UtilityHelper.GetTimeFormat(View.TimeRemain);
            if (items == null || items.Count == 0)
            {
                return;
            }

            var gunData = new List<GunInitSettings>();
            if (!DontDestroyMonoSingleton<PlayFabManager>.Instance.TryGetItemInitSettings("Weapon", out gunData))
            {
                Debug.LogWarning("Can't load gunData");
                return;
            }

            var consumableData = new List<ConsumableInitSettings>();
            if (!DontDestroyMonoSingleton<PlayFabManager>.Instance.TryGetItemInitSettings("Consumables", out consumableData))
            {
                Debug.LogWarning("Can't load consumableData");
                return;
            }

            var itemParts = DontDestroyMonoSingleton<AppController>.Instance.Model.Wallet.BodyPartItems;
            
            var itemController = View.BlackMarketItemController.transform;

            int horizont = 0;
            int vertical = 0;
            if (View.ContentRows.Rows.Length == 0 || View.ContentRows.Rows[0] == null)
            {
                Debug.LogWarning("Add ContentRows for Black Market");
                return;
            }
            var parent = View.ContentRows.Rows[0];
            
            var hasNewItemBHMarket = false;
            foreach (var itemId in items)
            {
                ShopItemsData data = null;
                if (itemId != null && !View.BlackMarketItemControllers.ContainsKey(itemId))
                {
                    var key = itemId;

                    // With no current blueprint the id falls back to "parts_pack_tiny", looked up
                    // below like any other item. Otherwise the tile takes description, price,
                    // rarity and blueprint icon from the generic blueprints catalog entry, and
                    // name and main icon from the current blueprint's entry.
                    if (key == ItemName.blueprints.ToString())
                    {
                        var blueprintId = DontDestroyMonoSingleton<AppController>.Instance.Model.Wallet.GetActualBlueprintId();

                        if (blueprintId == string.Empty)
                        {
                            key = "parts_pack_tiny";
                        }
                        else
                        {
                            var cItem = new CatalogItem();
                            cItem = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.GetItemFromCatalog(key);
                            var setData = new BlueprintInitSettings();
                            setData = JsonConvert.DeserializeObject<BlueprintInitSettings>(cItem.CustomData);
                            data = new ShopItemsData();
                            data.itemDesc = cItem.Description;
                            data.CurrencyPrices = cItem.VirtualCurrencyPrices;

                            cItem = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.GetItemFromCatalog(blueprintId);
                            data.itemName = cItem.DisplayName;
                            var mData = new BlueprintInitSettings();
                            mData = JsonConvert.DeserializeObject<BlueprintInitSettings>(cItem.CustomData);
                            data.itemID = blueprintId;
                            data.type = "Blueprint";
                            data.ItemSpriteName = mData.PreviewIcon;
                            data.ItemBlueprintSpriteName = setData.PreviewIcon;
                            data.Rarity = setData.Rarity;
                        }
                    }

                    foreach (var gun in gunData)
                    {
                        if (gun.ItemID == key)
                        {
                            data = new ShopItemsData();
                            data.isWeapon = true;
                            data.itemName = gun.GunName;
                            data.ItemSpriteName = gun.PreviewIcon;
                            data.itemID = gun.ItemID;
                            data.type = ItemType.Weapon.ToString();
                            data.CurrencyPrices = gun.VirtualCurrencyPrices;
                            break;
                        }
                    }

                    if (data == null)
                    {
                        foreach (var consumable in consumableData)
                        {
                            if (consumable.ItemID == key)
                            {
                                data = new ShopItemsData();
                                data.itemName = consumable.DisplayName;
                                data.ItemSpriteName = consumable.PreviewIcon;
                                data.itemID = consumable.ItemID;
                                data.isPack = consumable.isPack;
                                data.packItemID = consumable.packItemID;
                                data.packItemCount = consumable.packItemCount;
                                if (data.isPack && (data.packItemID == ItemName.MedKit.ToString() ||
                                    data.packItemID == ItemName.Grenade.ToString()))
                                {
                                    data.type = ItemType.GrenadesAndMedikits.ToString();
                                }
                                else
                                {
                                    data.type = ItemType.Consumable.ToString();
                                }
                                data.CurrencyPrices = consumable.VirtualCurrencyPrices;
                                break;
                            }
                        }
                    }

                    if (data == null)
                    {
                        foreach (var part in itemParts)
                        {
                            if (part.Key == key)
                            {
                                data = new ShopItemsData();
                                data.isWeapon = true;
                                data.itemName = part.Value.Name;
                                data.ItemSpriteName = part.Value.PreviewIcon;
                                data.itemID = part.Value.Uid;
                                data.type = ItemType.PartItem.ToString();
                                data.CurrencyPrices = part.Value.VirtualCurrencyPrices;
                                break;
                            }
                        }
                    }
                    
                    // Tiles are keyed by the looked-up key, which for the blueprint fallback
                    // differs from the listed id. The tile stays inactive while it is parented and
                    // filled and is shown only after it is registered.
                    if (!View.BlackMarketItemControllers.ContainsKey(key))
                    {
                        var marketItem = Instantiate(View.BlackMarketItemController);
                        marketItem.gameObject.SetActive(false);
                        marketItem.transform.SetParent(parent.transform);
                        marketItem.transform.localScale = itemController.localScale;
                        marketItem.transform.localPosition = new Vector3(itemController.position.x, itemController.position.y, 0.0f);
                        if(data != null)
                        {
                            data.Tag = "BlackMarket";
                            // An id missing from itemsEnabled shows as already bought.
                            data.IsBought = !itemsEnabled.Contains(itemId);
                            marketItem.OnFillItem(data);
                        }

                        View.BlackMarketItemControllers.Add(key, marketItem);
                        hasNewItemBHMarket = true;
                        marketItem.gameObject.SetActive(true);
                    }
                }

                // Example with HorizontalItems 3 and two rows: ids 0 to 2 go in row 0, ids 3 to 5
                // in row 1, and a seventh id stays in row 1 because there is no row 2. Ids skipped
                // above still take a slot.
                horizont++;
                if (horizont >= HorizontalItems)
                {
                    horizont = 0;
                    vertical++;
                    if (vertical < View.ContentRows.Rows.Length)
                        parent = View.ContentRows.Rows[vertical];
                }
            }

            // Saves Progress; the last argument passes whether any new tile was added.
            DontDestroyMonoSingleton<PlayFabManager>.Instance.SetUserData("Progress", JsonConvert.SerializeObject(Progress), hasNewItemBHMarket);
        }

        /// <summary>
        /// Ticks View.TimeRemain down one second per call and schedules the next tick; below zero
        /// it clamps to zero and stops. Example: at 1 s left the next tick shows 0 and goes on, the
        /// tick after that clamps and ends.
        /// </summary>
        private IEnumerator CheckRemainTime(float t)
        {
            yield return new WaitForSeconds(t);
            View.TimeRemain -= new TimeSpan(0, 0, 1);
            if (View.TimeRemain.TotalSeconds < 0)
            {
                View.TimeRemain = new TimeSpan(0, 0, 0);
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
