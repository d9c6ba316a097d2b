/*
 * Drives the armor upgrade panel: it shows whether the next upgrade of a body part item is still
 * being collected, ready to start, counting down, or at its maximum level. UpdateView must run
 * first, since it stores the UpgradePanelInfo, the CurrentArmorInfoPanel and the popup data that
 * the button handlers, the rewarded-video callbacks and the per-frame countdown all read. Each
 * frame, Update compares the stored countdown time with the PlayFab store's UtcNow and calls
 * LevelUp once the time has passed. LevelUp rechecks the time, if needed after refreshing it from
 * the server, and then LevelUpNow raises the stored upgrade level, saves the player's items and
 * shows the new-level popup. Paying gold or watching a rewarded video shortens or skips the wait.
 */
using System;
using System.Linq;
using CytaVan.Common.Utils;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.UI;
using CytaVan.Core;
using CytaVan.Plugins.Analytics;
using EvmeTra.UI.Popups;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Equipment.Armor
{
    public class ArmorGeneralInfoUpgradePanel : ArmorGeneralInfoPanel
    {
        /// <summary>
        /// Values the caller gathers for one item's upgrade state and passes to UpdateView.
        /// countdownTime is when the running upgrade finishes, and ready selects the ready section
        /// over the progress section when no upgrade is running.
        /// </summary>
        public class UpgradePanelInfo
        {
            public DateTime countdownTime = new DateTime();
            public int upgradeNowPrice;
            public int currentUpgradeLevel;
            public int maxUpgradeLevel;
            public int nextUpgradeLevelValue;
            public CustomizationCharacter.BodyPart.BodyPartItem.BodyPartItemUpgrade nextUpgrade;
            public bool ready;
        }

        [SerializeField]
        private EquipmentArmorController equipmentArmorController;
        [Header("Upgrade Panel Specifics")]
        [SerializeField]
        private GameObject                                  title;
        [Header("Progress Section")]
        [SerializeField]
        private GameObject                                  progressSection;
        [SerializeField]
        private GameObject                                  readySection;
        [SerializeField]
        private Text												upgradeValueText;
        [SerializeField]
        private Text                                                readyUpgradeValueText;
        [SerializeField]
        private Text                                                AccelerateForFreeTitle;
        [SerializeField]
        private string                                              AccelerateForFreeFormat;
        [SerializeField]
        private GameObject                                  AccelerateForFreeButton;
        [SerializeField]
        private GameObject                                  UpgradeNowButton;
        [Header("Upgrading Section")]
        [SerializeField]
        private GameObject upgradingSection;
        [SerializeField]
        private Text												countDownText;
        [SerializeField]
        private Text												upgradeNowPriceText;
        [Header("Maximum Upgrade Level Section")]
        [SerializeField]
        private GameObject                                  maximumUpgradeLevel;
        /// <summary>
        /// Set by UpdateView to true when the collected progress equals the maximum, e.g. 4 of 4.
        /// </summary>
        private bool                                        canUpgrade;
        /// <summary>
        /// Assigned only in the non-maximum branch of UpdateView, and read by the countdown, the
        /// video callbacks and the level-up path.
        /// </summary>
        private CurrentArmorInfoPanel   curInfoPanel;
        private UpgradePanelInfo    upgradePanelInfo;

        /// <summary>
        /// Seconds component last drawn. -1 never matches a positive countdown's 0 to 59, so the
        /// first call after UpdateView always redraws.
        /// </summary>
        private int                                             lastSeconds = -1;

        /// <summary>
        /// Filled by UpdateView and handed to the upgrade popup; OnUpgradeNowButtonClick reads its
        /// price.
        /// </summary>
        private PopupUpgradeData data = new PopupUpgradeData();
        /// <summary>
        /// Listens for rewarded-video results only while the panel is active, so a video finishing
        /// elsewhere does not shorten this item's timer.
        /// </summary>
        private void OnEnable()
        {
            AdsManager.Instance.OnRewardedVideoFinishedEvent += OnRewardedVideoFinished;
            AdsManager.Instance.OnRewardedVideoIsNotReady += OnRewardedVideoIsNotReady;
        }
        private void OnDisable()
        {
            // The ads manager may already be destroyed, e.g. during shutdown, so the handlers are
            // removed only while it exists.
            if (AdsManager.IsAlive)
            {
                AdsManager.Instance.OnRewardedVideoFinishedEvent -= OnRewardedVideoFinished;
                AdsManager.Instance.OnRewardedVideoIsNotReady -= OnRewardedVideoIsNotReady;
            }
        }

        public bool CanUpgrade
        {
            get { return canUpgrade; }
        }

        /// <summary>
        /// Derived from the visible section instead of stored state; UpdateView shows the upgrading
        /// section only while a countdown is running.
        /// </summary>
        public bool InProgress
        {
            get { return upgradingSection.activeSelf; }
        }

        /// <summary>
        /// Redraws the countdown at most once per change of the seconds digit, unless anyway is
        /// true. Once the span reaches zero or below it shows 00:00:00 and asks LevelUp to finish
        /// the upgrade.
        /// </summary>
        private void UpdateCountDown(bool anyway = false)
        {
            if (upgradePanelInfo != null && curInfoPanel != null)
            {
                // Runs while the item has an upgrade timestamp, or while the upgrading section is
                // showing.
                if (curInfoPanel.CurrentState.Timestamp != 0 || InProgress)
                {
                    var timeSpan = upgradePanelInfo.countdownTime.Subtract(PlayFabManager.Instance.PlayFabStore.UtcNow);
                    var countdownFinished = timeSpan.TotalSeconds <= 0;
                    if (timeSpan.Seconds != lastSeconds || anyway || countdownFinished)
                    {
                        lastSeconds = timeSpan.Seconds;
                        if (countdownFinished)
                        {
                            countDownText.text = bl_UtilityHelper.GetTimeFormat(0, 0, 0);
                            LevelUp(true);
                        }
                        else
                            countDownText.text = bl_UtilityHelper.GetTimeFormat(timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
                    }
                }
            }
        }

        void Update()
        {
            UpdateCountDown();
        }

        /// <summary>
        /// Both the fill and upgrade buttons open the same popup with the current data;
        /// PreviousPage points back at the armor view.
        /// </summary>
        private void ShowPopupUpgradeArmor()
        {
            var view = PopupManager.Instance.GetRegisteredPopup<PopupUpgradeArmorView>();
            if (view != null)
            {
                view.UpdateView(data, curInfoPanel);
                view.gameObject.SetActive(true);
                view.PreviousPage = equipmentArmorController.View.gameObject;
            }
        }
        public void OnFillNowButtonClick()
        {
            ShowPopupUpgradeArmor();
        }

        public void OnUpgradeButtonClick()
        {
            ShowPopupUpgradeArmor();
        }

        public void OnAccelerateButtonClick()
        {
            if (AdsManager.IsAlive)
                AdsManager.Instance.ShowRewardedVideo();
        }

        /// <summary>
        /// Rewards a watched video by moving the finish time earlier by the item's
        /// AccelerateForFreeTime in minutes, e.g. a 14:30 finish with 10 minutes becomes 14:20. The
        /// free acceleration is then switched off for this upgrade.
        /// </summary>
        private void OnRewardedVideoFinished()
        {
            var d = bl_UtilityHelper.GetDateTime(curInfoPanel.CurrentState.Timestamp);
            d = d.Subtract(new TimeSpan(0, upgradePanelInfo.nextUpgrade.AccelerateForFreeTime, 0));
            curInfoPanel.CurrentState.Timestamp = bl_UtilityHelper.GetUnixTimestamp(d);
            curInfoPanel.CurrentState.CanAccelerateForFree = false;
            upgradePanelInfo.countdownTime = d;
            var timeSpan = upgradePanelInfo.countdownTime.Subtract(PlayFabManager.Instance.PlayFabStore.UtcNow);
            // If the shortened time has already passed, the upgrade finishes now; otherwise the
            // new timestamp is saved and the countdown and info panel are redrawn at once.
            if (timeSpan.TotalSeconds <= 0)
                LevelUp(true);
            else
            {
                var playerData = PlayFabManager.Instance.PlayerSettings;
                PlayFabManager.Instance.SetUserData("Items", JsonConvert.SerializeObject(playerData.Items), true);
                UpdateCountDown(true);
                curInfoPanel.UpdateView(curInfoPanel.CurrentState.Type, curInfoPanel.BodyPartItem, false);
            }
        }

        /// <summary>
        /// Tells the player no ad is available, with an empty title and a localized message that
        /// has an English default.
        /// </summary>
        private void OnRewardedVideoIsNotReady()
        {
            var str = Localization.GetValue("ad_is_not_available", "Advertising is not available now. Try again later");
            var androidMessage = AndroidMessage.Create(string.Empty, str);
        }

        /// <summary>
        /// Finishes the running upgrade. The Timestamp &gt; 0 check makes later calls do nothing,
        /// since the first call clears it. The level goes up by one but never past the number of
        /// upgrades, e.g. level 2 of 3 becomes 3, while level 3 of 3 stays 3.
        /// </summary>
        private void LevelUpNow(bool sendAfter)
        {
            if (curInfoPanel.CurrentState.Timestamp > 0)
            {
                curInfoPanel.CurrentState.Timestamp = 0;
                countDownText.text = bl_UtilityHelper.GetTimeFormat(0, 0, 0);
                var curUpgradeLevel = curInfoPanel.CurrentState.UpgradeLevel;
                curInfoPanel.CurrentState.UpgradeLevel = Mathf.Min(curUpgradeLevel + 1, curInfoPanel.BodyPartItem.Upgrade.Count);
                // The next upgrade gets a fresh free acceleration.
                curInfoPanel.CurrentState.CanAccelerateForFree = true;
                var playerData = PlayFabManager.Instance.PlayerSettings;
                // Saves all player items, not just this one; sendAfter is passed through to
                // SetUserData.
                PlayFabManager.Instance.SetUserData("Items", JsonConvert.SerializeObject(playerData.Items), sendAfter);
                curInfoPanel.UpdateView(curInfoPanel.CurrentState.Type, curInfoPanel.BodyPartItem, false);
                var popup = PopupManager.Instance.GetRegisteredPopup<PopupNewUpgradeLevelView>();
                if (popup != null)
                {
                    // The popup opens only when UpdateForArmor returns true.
                    if (popup.UpdateForArmor(curInfoPanel.CurrentState, curInfoPanel.BodyPartItem))
                        popup.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Before finishing, rechecks the countdown against server time when GetTime can refresh
        /// it, so a wrong local clock alone does not complete an upgrade. If the time cannot be
        /// fetched, the check uses the current UtcNow at once.
        /// </summary>
        private void LevelUp(bool sendAfter)
        {
            Action success = () =>
            {
                var timeSpan = upgradePanelInfo.countdownTime.Subtract(PlayFabManager.Instance.PlayFabStore.UtcNow);
                if (timeSpan.TotalSeconds <= 0)
                    LevelUpNow(sendAfter);
            };
            if (PlayFabManager.Instance.CanGetTime)
                PlayFabManager.Instance.GetTime(success);
            else
                success();
        }

        /// <summary>
        /// Pays gold to finish the upgrade at once. The price comes from the popup data set by
        /// UpdateView.
        /// </summary>
        public void OnUpgradeNowButtonClick()
        {
            var price = data.UpgradeNowPrice;
            var currency = PlayFabManager.Instance.PlayerSettings;
            if (currency.Currency[PlayerCurrencyType.Golds] < price)
            {
                var popup = PopupManager.Instance.GetRegisteredPopup<CytaVan.UI.Menu.Shop.PopupNotEnoughCurrencyView>();
                if (popup != null)
                {
                    popup.CurCurrencyType = Shop.CurrencyType.Gold;
                    // Shows only the shortfall, e.g. price 50 with 30 gold asks for 20 more.
                    popup.Show(price - currency.Currency[PlayerCurrencyType.Golds]);
                }
                else
                    Debug.LogWarning("OnUpgradeNowButtonClick() can't get PopupNotEnoughCurrencyView");
            }
            else
            {
                // Disabled until the store call returns, so repeated taps do not send several
                // purchases. UpdateView enables it again.
                UpgradeNowButton.GetComponent<Button>().interactable = false;
                PlayFabManager.Instance.PlayFabStore.UpgradeItem(curInfoPanel.BodyPartItem.Uid, delegate
                {
                    LevelUpNow(true);
                    AnalyticsManager.Instance.TrackPurchase("Upgrade Now");
                });
            }
        }

        /// <summary>
        /// Sets the base preview and progress, then shows one section: the maximum-level notice, a
        /// running countdown, or the progress or ready section. An elapsed countdown that still has
        /// a timestamp is completed here instead.
        /// </summary>
        public void UpdateView(Sprite preview, int curProgress, int maxProgress, UpgradePanelInfo info, CurrentArmorInfoPanel infoPanel)
        {
            UpdateView(preview, curProgress, maxProgress);
            upgradePanelInfo = info;
            lastSeconds = -1;
            var isMaximumUpgradeLevel = info.currentUpgradeLevel == info.maxUpgradeLevel;
            // An item with no upgrade levels at all (max 0) is at its maximum and is removed from
            // layout.
            GetComponent<LayoutElement>().ignoreLayout = isMaximumUpgradeLevel && info.maxUpgradeLevel == 0;
            canUpgrade = curProgress == maxProgress;
            UpgradeNowButton.GetComponent<Button>().interactable = true;
            if (isMaximumUpgradeLevel)
            {
                // title is optional; at the maximum level it is shown only if the item has upgrade
                // levels.
                if (title != null)
                    title.SetActive(info.maxUpgradeLevel > 0);
                maximumUpgradeLevel.SetActive(info.maxUpgradeLevel > 0);
                progressSection.SetActive(false);
                upgradingSection.SetActive(false);
                readySection.SetActive(false);
            }
            else
            {
                if (title != null)
                    title.SetActive(true);
                data.CurrentScore = curProgress;
                data.MaxScore = maxProgress;
                var playerData = PlayFabManager.Instance.PlayerSettings;
                // Owned kits and parts are capped at the amount needed, e.g. 5 kits owned with 3
                // required shows 3 of 3.
                data.NumSets = Mathf.Min(playerData.Progress.ArmorKits, info.nextUpgrade.ArmorKits);
                data.NumParts = Mathf.Min(playerData.Progress.Parts, info.nextUpgrade.Parts);
                data.MaxSets = info.nextUpgrade.ArmorKits;
                data.MaxParts = info.nextUpgrade.Parts;
                data.ValueTo = info.nextUpgradeLevelValue;
                data.UpgradeNowPrice = info.upgradeNowPrice;
                data.Time = info.nextUpgrade.TimeToUpgrade;
                curInfoPanel = infoPanel;
                maximumUpgradeLevel.SetActive(false);
                var timeSpan = info.countdownTime.Subtract(PlayFabManager.Instance.PlayFabStore.UtcNow);
                if (timeSpan.TotalSeconds > 0)
                {
                    progressSection.SetActive(false);
                    readySection.SetActive(false);
                    upgradingSection.SetActive(true);
                    upgradeNowPriceText.text = info.upgradeNowPrice.ToString();
                    AccelerateForFreeButton.SetActive(infoPanel.CurrentState.CanAccelerateForFree);
                    AccelerateForFreeTitle.text = string.Format(AccelerateForFreeFormat, upgradePanelInfo.nextUpgrade.AccelerateForFreeTime);
                }
                else if (infoPanel.CurrentState.Timestamp != 0)
                {
                    LevelUpNow(true);
                }
                else
                {
                    progressSection.SetActive(!info.ready);
                    readySection.SetActive(info.ready);
                    upgradingSection.SetActive(false);
                    upgradeValueText.text = info.nextUpgradeLevelValue.ToString();
                    readyUpgradeValueText.text = upgradeValueText.text;
                }
            }
        }
    }
}
