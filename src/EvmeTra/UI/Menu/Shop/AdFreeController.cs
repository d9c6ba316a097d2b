/*
 * Runs a timed free-credits offer that is paid for by watching a rewarded video. On enable it
 * subscribes to the view's buy click and the shared AdsManager video events. It then derives the
 * remaining cooldown from the expiration of the "free_currency" inventory item and switches the
 * view between the available and cooldown states. A buy click fetches server time, recomputes the
 * cooldown for Credits, and then either shows the cooldown or requests a video. After a paid
 * video, a reward popup is shown, the inventory is reloaded and the countdown restarts. TimeTick
 * counts down one second per run and reschedules itself until the time is negative.
 */
using System;
using CytaVan.UI.Menu.Shop;
using CytaVan.Core;
using CytaVan.Common.UI;
using CytaVan.Common.Utils;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Plugins.Analytics;
using System.Collections;
using System.Collections.Generic;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Shop
{
    public class AdFreeController : UIController<AdFreeView>
    {
        private TimeSpan dateTimeDelay = new TimeSpan(12, 0, 0);
        [SerializeField]
        private MainSceneConnection _mainSceneConnection;
        /// <summary>
        /// Set just before ShowRewardedVideo is called, and cleared when the video finishes or is
        /// reported not ready. Because AdsManager is a shared singleton, this flag stops videos
        /// requested elsewhere from paying this offer.
        /// </summary>
        private bool _videoAsked = false;

        public PlayerSettingsData PlayerSettings
        {
            get { return DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings; }
        }

        public PlayerSettingsData.PlayerProgress Progress
        {
            get { return PlayerSettings.Progress; }
            set { PlayerSettings.Progress = value; }
        }

        public MainSceneConnection MainSceneConnection
        {
            get
            {
                // Looks up the component on the hierarchy root only when it was not assigned in
                // the inspector. The Equals(null) check catches a destroyed Unity object, and the
                // property still returns null if the root lacks the component.
                if (_mainSceneConnection == null && transform != null && !transform.Equals(null) &&
                    transform.root != null)
                {
                    _mainSceneConnection = transform.root.GetComponent<MainSceneConnection>();
                }

                return _mainSceneConnection;
            }
        }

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
            View.OnBtnBuyClickEvent += OnBtnBuyClick;
            DontDestroyMonoSingleton<AdsManager>.Instance.OnRewardedVideoFinishedEvent += OnRewardedVideoFinished;
            DontDestroyMonoSingleton<AdsManager>.Instance.OnRewardedVideoIsNotReady += OnRewardedVideoIsNotReady;

            // The offset is added to the local time before subtracting it from the expiration. For
            // example, an expiration of 12:00, a local time of 11:00 and a diff of +10 min give 50
            // min remaining.
            var diff = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.LocalDateTimeDiff;

            var itemFromInventory = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.GetItemFromInventory("free_currency");
            // If the item is absent, TimeRemain keeps whatever value it held before, and the state
            // chosen below depends on that value.
            if (itemFromInventory != null)
            {
                View.TimeRemain = itemFromInventory.Expiration.Value - (DateTime.Now + diff);
            }
            // Positive remaining time means the offer is on cooldown. ChangeState(true) shows the
            // disable object, marks the item as bought and starts the countdown.
            ChangeState((View.TimeRemain.Ticks > 0) ? true : false);
            // The pack ID and count match the 75 "CS" credits granted in OnAddSuccess.
            View.BuyController.View.ItemData.packItemID = "CS";
            View.BuyController.View.ItemData.packItemCount = 75;
        }

        protected override void _OnDisable()
        {
            base._OnDisable();
            View.OnBtnBuyClickEvent -= OnBtnBuyClick;
            DontDestroyMonoSingleton<AdsManager>.Instance.OnRewardedVideoFinishedEvent -= OnRewardedVideoFinished;
            DontDestroyMonoSingleton<AdsManager>.Instance.OnRewardedVideoIsNotReady -= OnRewardedVideoIsNotReady;
            StopCoroutine("TimeTick");
        }

        /// <summary>
        /// true means the offer is on cooldown and false means it is available. Each true call
        /// starts a new TimeTick chain that begins after 0.1 s.
        /// </summary>
        private void ChangeState(bool state)
        {
            View.EnableObj.SetActive(!state);
            View.DisableObj.SetActive(state);
            View.BuyController.IsBought = state;
            if (state)
            {
                StartCoroutine(TimeTick(0.1f));
            }
        }

        private void OnBtnBuyClick()
        {
            // Server time is fetched first, so the cooldown check in OnGetTimeFinished uses
            // ServerDateTime rather than the device clock.
            DontDestroyMonoSingleton<PlayFabManager>.Instance.GetTime(OnGetTimeFinished);
        }

        private void OnRewardedVideoFinished()
        {
            // Only the video this offer asked for pays it.
            if (!_videoAsked)
            {
                return;
            }
            // The flag is cleared before the grant call, so a repeated finished event cannot add
            // currency twice.
            _videoAsked = false;
            DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.AddFreeCurrency(OnAddSuccess, OnAddFail);
        }

        private void OnAddSuccess()
        {
            Debug.Log("OnAddSuccess");
            var item = new CrateOptionItem();
            item.ItemID = "CS";
            item.ItemCount = 75;
            item.ItemType = CratesSlotTypes.Credits;
            var list = new List<CrateOptionItem>();
            list.Add(item);
            var popup = DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupYourRewardView>();
            popup.DropedItems = list;
            popup.gameObject.SetActive(true);
            // The inventory is reloaded so the new free_currency expiration yields a fresh
            // TimeRemain. The countdown restarts only while the object is active in the hierarchy,
            // because Unity cannot start a coroutine on an inactive object.
            DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.GetCombinedInfo(success =>
            {
                MainSceneConnection.ShowPending(false);
                var diff = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.LocalDateTimeDiff;

                var itemFromInventory = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.GetItemFromInventory("free_currency");
                if (itemFromInventory != null)
                {
                    View.TimeRemain = itemFromInventory.Expiration.Value - (DateTime.Now + diff);
                }

                ChangeState((View.TimeRemain.Ticks > 0) && this.gameObject.activeInHierarchy);
            });
            DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackAdWatch("free credits");
        }

        private void OnAddFail()
        {
            // Hides the pending indicator shown when the video was requested, before the localized
            // failure alert is raised.
            MainSceneConnection.ShowPending(false);
            Debug.Log("OnAddFail");
            string msg = Localization.GetValue("alert_add_new_item_fail_title", "Add new item fail");
            AndroidMessage.Create(string.Empty, msg);
        }

        private void OnRewardedVideoIsNotReady()
        {
            // Clearing the flag means a finished event that arrives later pays nothing.
            _videoAsked = false;
            string msg = Localization.GetValue("ad_is_not_available", "Advertising is not available now. Try again later");
            AndroidMessage.Create(string.Empty, msg);
        }

        private void OnGetTimeFinished()
        {
            var dateTimeNow = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.ServerDateTime;
            // Only Credits is recomputed from Progress.FreeCreditsTime. Any other CurItem leaves
            // the value that was computed on enable.
            if (View.CurItem == AdFreeView.FreeItem.Credits)
            {
                View.TimeRemain = Progress.FreeCreditsTime - dateTimeNow;
            }

            if (View.TimeRemain.Ticks > 0)
            {
                ChangeState(true);
            }
            else
            {
                // If no AdsManager exists or no MainSceneConnection is found, the click has no
                // visible effect.
                if (DontDestroyMonoSingleton<AdsManager>.IsAlive && MainSceneConnection != null)
                {
                    _videoAsked = true;
                    DontDestroyMonoSingleton<AdsManager>.Instance.ShowRewardedVideo();
                    MainSceneConnection.ShowPending(true);
                }
            }
        }

        /// <summary>
        /// The first run waits sec and later runs wait 1 s, and each run subtracts one second. For
        /// example, 2 s remaining shows 00:00:01, then 00:00:00, and the next run reaches -1 s and
        /// makes the offer available again.
        /// </summary>
        private IEnumerator TimeTick(float sec)
        {
            yield return new WaitForSeconds(sec);
            var dateTimeSec = new TimeSpan(0, 0, 1);
            View.TimeRemain -= dateTimeSec;
            if (View.TimeRemain.Ticks >= 0)
            {
                View.Timer.text = bl_UtilityHelper.GetTimeFormat(View.TimeRemain);
                StartCoroutine(TimeTick(1));
            }
            else
            {
                ChangeState(false);
            }
        }
    }
}
