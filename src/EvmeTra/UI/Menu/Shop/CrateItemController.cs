/*
 * Fills and runs one crate card in the shop. OnFillItem copies crate settings into the card's
 * text, rarity badge, container-type panel and buy widget. For the free crate, the card shows a
 * cooldown instead of a price. The cooldown is read from the expiration time of the "Crate_free_1"
 * inventory item and counted down by the TimeTick coroutine. Clicking the free crate asks the
 * server for the time and then shows a rewarded video. When the video finishes, a fresh 12-hour
 * cooldown starts. The enable and disable handlers attach and detach the click and ad listeners as
 * a pair.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CytaVan.Common.UI;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Core;
using CytaVan.Plugins.Analytics;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace EvmeTra.UI.Menu.Shop
{
    public class CrateItemController : CytaVan.Common.UI.UIController<CrateItemView>
    {

        /// <summary>
        /// Saved by OnFillItem so that OnBtnBuyClick can report the crate type to analytics.
        /// </summary>
        CratesContainerType containerType;

        public PlayerSettingsData PlayerSettings
        {
            get
            {
                return CytaVan.Common.Utils.Singleton.DontDestroyMonoSingleton<CytaVan.Common.Utils.PlayFab.PlayFabManager>.Instance.PlayerSettings;
            }
        }

        public PlayerSettingsData.PlayerProgress Progress
        {
            get { return PlayerSettings.Progress; }
            set { PlayerSettings.Progress = value; }
        }

        /// <summary>
        /// Cooldown that starts after the player watches a rewarded video for the free crate: 12
        /// hours.
        /// </summary>
        private TimeSpan dateTimeDelay = new TimeSpan(12, 0, 0);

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
            // Every crate card subscribes to the ads event. OnRewardedVideoFinished reacts only on
            // the free card.
            View.OnBtnBuyClickEvent += OnBtnBuyClick;
            CytaVan.Common.Utils.Singleton.DontDestroyMonoSingleton<AdsManager>.Instance.OnRewardedVideoFinishedEvent += OnRewardedVideoFinished;
            if (View.IsFree)
            {
                TimeSpan timeDiff = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.LocalDateTimeDiff;
                ItemInstance curItem = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.GetItemFromInventory("Crate_free_1");
                if (curItem != null)
                {
                    // Remaining time is the expiration minus local now plus the store's time
                    // offset. Example: expiration 18:00, local now 17:00, offset +0:10 gives 50
                    // minutes.
                    View.TimeRemain = curItem.Expiration.Value - (DateTime.Now + timeDiff);
                }
                else
                {
                    // If the item is not in inventory, the store info is requested.
                    // OnGetCombinedInfo then recalculates the time when the callback runs.
                    DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.GetCombinedInfo(OnGetCombinedInfo);
                }
                // A positive remaining time puts the card in its cooldown state. Otherwise
                // TimeRemain keeps its previous value, which starts at zero, and the card stays
                // claimable.
                ChangeState(View.TimeRemain.Ticks > 0);
            }

        }

        protected override void _OnDisable()
        {
            base._OnDisable();
            View.OnBtnBuyClickEvent -= OnBtnBuyClick;
            CytaVan.Common.Utils.Singleton.DontDestroyMonoSingleton<AdsManager>.Instance.OnRewardedVideoFinishedEvent -= OnRewardedVideoFinished;
            // Stops coroutines started by name only; every TimeTick countdown is started by name.
            StopCoroutine("TimeTick");
        }

        /// <summary>
        /// A true state means the crate is on cooldown: the enable object is hidden, the disable
        /// object is shown, and the buy widget is marked as bought. A false state reverses this.
        /// </summary>
        private void ChangeState(bool state)
        {
            if (View.EnableObj != null)
            {
                View.EnableObj.SetActive(!state);
            }
            if (View.DisableObj != null)
            {
                View.DisableObj.SetActive(state);
            }
            View.BuyController.IsBought = state;
                
            // Unity cannot start coroutines on an inactive object, so the countdown starts only
            // while the card is active. The first tick runs after 0.1 seconds, so the timer text
            // appears almost at once.
            if (state && gameObject.activeInHierarchy)
            {
                StopCoroutine("TimeTick");
                StartCoroutine("TimeTick", 0.1f);
            }
        }

        public void OnFillItem(ShopItemsData data)
        {

            CurrencyType currencyType = CurrencyType.Free;
            uint currencyCount = 0;

            // Free crates keep their fixed title and art, and only get the slot and buy data
            // below.
            if (!View.IsFree)
            {
                View.Title.GetComponent<LocalizationTextUI>().LocalizationKey = data.itemName;
                if (View.Description != null) View.Description.GetComponent<LocalizationTextUI>().LocalizationKey = data.itemDesc;
                if (View.Image != null) View.Image.sprite = data.itemSprite;

                HideAllRarity();

                // The badge index is offset by one: Rarity 0 shows Ranks[1], and Rarity 2 shows
                // Ranks[3].
                if (View.Ranks != null && View.Ranks.Count>0)
                    View.Ranks[data.Rarity + 1].gameObject.SetActive(true);

                if (data.CurrencyPrices != null)
                    foreach (KeyValuePair<string, uint> item in data.CurrencyPrices)
                    {
                        // Only the first price entry is used. "GD" maps to Gold, "CS" to Currency,
                        // and any other code to Real. With no prices, the card stays Free with a
                        // count of 0.
                        currencyType = item.Key == "GD" ? CurrencyType.Gold : item.Key == "CS" ? CurrencyType.Currency : CurrencyType.Real;
                        currencyCount = item.Value;
                        break;
                    }

                containerType = data.crateSettings.ContainerType;

                // The current panel is chosen first. Then every panel is hidden, including the
                // chosen one, and the chosen one is filled and shown again. As a result, exactly
                // one container panel is visible.
                SelectContainerType(data.crateSettings.ContainerType);
                HideAllContainerTypes();
                View.CurItemType.FillItem(data);
                View.CurItemType.gameObject.SetActive(true);
            }


            int count = 0;
            string itemId = string.Empty;
            ShopItemsData shopItemsData = new ShopItemsData();


            // For each slot type, every option is scanned for the matching item with the largest
            // ItemCount. Example: options giving 3 and 5 of that type give count 5 and the ID of
            // the option with 5.
            foreach (CratesSlotTypes type in data.crateSettings.SlotTypes)
            {
                foreach (CrateOption option in data.crateSettings.Options)
                {
                    CrateOptionItem cot = option.GetItemByType(type);

                    if (cot != null && type == cot.ItemType && count < cot.ItemCount)
                    {
                        count = cot.ItemCount;
                        itemId = cot.ItemID;
                    }
                }

                CatalogItem item;
                ConsumableInitSettings initSettings;

                // Credits and gold always use fixed catalog entries, and their icon and optional
                // color come from the entry's custom JSON. Other slot types look up the catalog
                // item with the chosen ID.
                if (type == CratesSlotTypes.Credits)
                {
                    item = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.GetItemFromCatalog("item_credits");
                    BlueprintInitSettings opInitSettings = JsonConvert.DeserializeObject<BlueprintInitSettings>(item.CustomData);
                    shopItemsData.ItemSpriteName = opInitSettings.PreviewIcon;
                    // The color is copied only when the JSON has a color array. Otherwise the
                    // previous value in the shared data object is left as it is.
                    if (opInitSettings.ColorArr != null) shopItemsData.itemSpriteColor = opInitSettings.Color;
                    shopItemsData.packItemCount = count;
                }
                else if (type == CratesSlotTypes.Golds)
                {
                    item = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.GetItemFromCatalog("item_gold");
                    BlueprintInitSettings opInitSettings = JsonConvert.DeserializeObject<BlueprintInitSettings>(item.CustomData);
                    shopItemsData.ItemSpriteName = opInitSettings.PreviewIcon;
                    if (opInitSettings.ColorArr != null) shopItemsData.itemSpriteColor = opInitSettings.Color;
                    shopItemsData.packItemCount = count;
                }
                else
                {
                    item = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.GetItemFromCatalog(itemId);
                    initSettings = JsonConvert.DeserializeObject<ConsumableInitSettings>(item.CustomData);
                    shopItemsData.ItemSpriteName = initSettings.PreviewIcon;
                    shopItemsData.packItemCount = count;
                }

                // The same data object is reused for every slot type, but only the Blueprint
                // slot's result is passed to a child card.
                if (type == CratesSlotTypes.Blueprint)
                {
                    if (View.BlueprintItem != null)
                        View.BlueprintItem.FillItem(shopItemsData);
                }
                // The count is reset so that the next slot type's search starts from zero.
                count = 0;
            }


            // These setters raise the buy view's currency-change events, so the price display
            // updates before CheckCrateItems runs.
            View.BuyController.View.CurrencyType = currencyType;
            View.BuyController.View.CurrencyCount = currencyCount;
            View.BuyController.View.ItemData = data;
            View.BuyController.CanBought = true;
            View.BuyController.CheckCrateItems();
        }

        private void SelectContainerType(CratesContainerType ContainerType)
        {
            // Index 0, Weapons, is the default, so a container type with no mapping still gets a
            // panel. The list order must match the mapping: 0 Weapons, 1 Armor, 2 Features, 3
            // Supply.
            View.CurItemType = View.ItemTypes[0];
            if (ContainerType == CratesContainerType.Weapons) View.CurItemType = View.ItemTypes[0];
            else if (ContainerType == CratesContainerType.Armor) View.CurItemType = View.ItemTypes[1];
            else if (ContainerType == CratesContainerType.Features) View.CurItemType = View.ItemTypes[2];
            else if (ContainerType == CratesContainerType.Supply) View.CurItemType = View.ItemTypes[3];
        }

        private void HideAllContainerTypes()
        {
            if(View.ItemTypes != null)
            foreach (CrateItemTypeController item in View.ItemTypes)
            {
                        item.gameObject.SetActive(false);
            }
        }

        private void HideAllRarity()
        {
            if (View.Ranks != null)
                foreach (Image item in View.Ranks)
                {
                    item.gameObject.SetActive(false);
                }
        }

        private void OnBtnBuyClick()
        {
            // The free crate first shows the pending indicator and asks the server for the time.
            // The video is shown only in that callback.
            if (View.IsFree)
            {
                View.BuyController.MainSceneConnection.ShowPending(true);
                DontDestroyMonoSingleton<PlayFabManager>.Instance.GetTime(OnGetTimeFinishedByFree);
            }
            // Every click is tracked, for free and paid crates alike. A crate counts as free when
            // its buy widget's currency is Free.
            DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackCrateTap(containerType, View.BuyController.View.CurrencyType == CurrencyType.Free);
        }

        private void OnRewardedVideoFinished()
        {
            // All crate cards receive this event, but only the free card starts a cooldown.
            if (View.IsFree)
            {
                if (View.EnableObj != null)
                {
                    View.EnableObj.SetActive(false);
                }
                if (View.DisableObj != null)
                {
                    View.DisableObj.SetActive(true);
                }
                TimeSpan timeDiff = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.LocalDateTimeDiff;
                // The cooldown is set to the fixed 12-hour delay, not read from the server. The
                // timer text is updated at once instead of waiting for the first tick.
                View.TimeRemain = dateTimeDelay;
                View.Timer.text = bl_UtilityHelper.GetTimeFormat(View.TimeRemain);
                StopCoroutine("TimeTick");
                StartCoroutine("TimeTick", 1);

                DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackAdWatch("free crate");
            }
        }

        private void OnGetCombinedInfo(bool success)
        {
            if (success)
            {
                OnGetTimeFinished();
            }
            else {
                // On failure, the message is only logged. The card keeps its current state, and no
                // retry is made here.
                Debug.Log("Can't GetCombinedInfo");
            }
        }

        private void OnGetTimeFinished()
        {
            TimeSpan timeDiff = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.LocalDateTimeDiff;
            ItemInstance curItem = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.GetItemFromInventory("Crate_free_1");
            if (curItem != null)
            {
                View.TimeRemain = curItem.Expiration.Value - (DateTime.Now + timeDiff);
            }
            // This path can only move the card into cooldown. Ending the cooldown is left to
            // TimeTick.
            if (View.TimeRemain.Ticks > 0)
            {
                ChangeState(true);
            }
        }

        private void OnGetTimeFinishedByFree()
        {
            // The video is shown only if the ads manager singleton still exists.
            if (DontDestroyMonoSingleton<AdsManager>.IsAlive && View.IsFree )
            {
                DontDestroyMonoSingleton<AdsManager>.Instance.ShowRewardedVideo();
            }
        }

        /// <summary>
        /// Removes one second after each wait and schedules itself again one second later while the
        /// remaining time is not negative. Example: with 2 seconds left, the ticks show 1 and then
        /// 0, and the third tick reaches -1, which calls ChangeState(false) and enables the crate
        /// again.
        /// </summary>
        IEnumerator TimeTick(float sec)
        {
            yield return new WaitForSeconds(sec);

            TimeSpan dateTimeSec = new TimeSpan(0, 0, 1);
            View.TimeRemain -= dateTimeSec;
            if (View.TimeRemain.Ticks >= 0)
            {
                View.Timer.text = bl_UtilityHelper.GetTimeFormat(View.TimeRemain);
                StartCoroutine("TimeTick", 1); 
            }
            else
            {
                ChangeState(false);
            }
        }
    }
}
