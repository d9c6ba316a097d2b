/*
 * Shows a weapon's upgrade state in one of four sections: maximum level, mastery progress still
 * needed, ready to upgrade, or an upgrade running with a countdown. UpdateView picks the section
 * from the UpgradePanelInfo and CurrentWeaponInfoPanel it is given, stores them, and fills a
 * PopupUpgradeData that the upgrade popup and the gold purchase read. Update ticks the countdown
 * each frame; when it runs out, LevelUp rechecks the time and LevelUpNow raises the level, saves
 * the weapons to PlayFab user data and refreshes the info panel. A rewarded ad shortens the
 * remaining time, and paying gold finishes the upgrade at once.
 */
using System;
using CytaVan.Common.UI;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Core;
using CytaVan.Plugins.Analytics;
using CytaVan.UI.Menu.Shop;
using EvmeTra.UI.Menu.Shop;
using EvmeTra.UI.Popups;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using CytaVan.Common.Utils.Singleton;

namespace EvmeTra.UI.Menu.Equipment.Weapon
{
    public class WeaponGeneralInfoUpgradePanel : WeaponGeneralInfoPanel
    {
        /// <summary>
        /// Input for UpdateView; countdownTime defaults to DateTime.MinValue, so with no running
        /// upgrade the remaining time is negative and the upgrading section is not chosen.
        /// </summary>
        public class UpgradePanelInfo
        {
            public int killsNumber;
            public int shotsNumber;
            public int accuracyValue;
            public bool hideStats;
            public int upgradeNowPrice;
            public DateTime countdownTime = DateTime.MinValue;
            public int currentUpgradeLevel;
            public int maxUpgradeLevel;
            public int nextUpgradeLevelValueToAttack;
            public GunUpgradeSettings nextUpgrade;
        }

        [SerializeField]
        private EquipmentWeaponController equipmentWeaponController;

        [Header("Upgrade Panel Specifics")]
        [SerializeField]
        private Text killsNumberText;

        [SerializeField]
        private Text shotsNumberText;

        [SerializeField]
        private Text accuracyValueText;
        
        [SerializeField]
        private GameObject title;
        
        [Header("Progress Section")]
        [SerializeField]
        private GameObject progressSection;

        [SerializeField]
        private GameObject readySection;

        [SerializeField]
        private Text upgradeValueText;
        [SerializeField]
        private Text readyUpgradeValueText;
        [SerializeField]
        private GameObject upgradeButton;
        
        [SerializeField]
        private GameObject cratesButton;
        
        [SerializeField]
        private GameObject masteryScoreProgress;
        [SerializeField]
        private GameObject masteryScoreHint;

        [SerializeField]
        private Text AccelerateForFreeTitle;
        [SerializeField]
        private string AccelerateForFreeFormat;

        [SerializeField]
        private GameObject AccelerateForFreeButton;
        [SerializeField]
        private GameObject UpgradeNowButton;

        [Header("Upgrading Section")]
        [SerializeField]
        private GameObject upgradingSection;
        
        [SerializeField]
        private Text countDownText;
        
        [SerializeField]
        private Text upgradeNowPriceText;
        
        [Header("Maximum Upgrade Level Section")]
        [SerializeField]
        private GameObject maximumUpgradeLevel;

        /// <summary>
        /// Set only by UpdateView, and true only in the ready state where progress equals its
        /// maximum.
        /// </summary>
        private bool canUpgrade;
        
        /// <summary>
        /// Seconds component last drawn; -1 forces a redraw on the first tick after UpdateView.
        /// </summary>
        private int lastSeconds = -1;

        /// <summary>
        /// Assigned only in the non-maximum branch of UpdateView, so it stays null until a weapon
        /// below its maximum level is shown; UpdateCountDown checks for that.
        /// </summary>
        private CurrentWeaponInfoPanel curInfoPanel = null;
        private UpgradePanelInfo upgradePanelInfo = null;
        
        /// <summary>
        /// Reused across calls: UpdateView fills it, the upgrade popup receives it, and
        /// OnUpgradeNowButtonClick reads its price.
        /// </summary>
        private PopupUpgradeData data = new PopupUpgradeData();

        /// <summary>
        /// Ad events are handled only while the panel is enabled.
        /// </summary>
        private void OnEnable()
        {
            AdsManager.Instance.OnRewardedVideoFinishedEvent += OnRewardedVideoFinished;
            AdsManager.Instance.OnRewardedVideoIsNotReady += OnRewardedVideoIsNotReady;
        }

        private void OnDisable()
        {
            // Unsubscribing is skipped when the ads manager is no longer alive.
            if (AdsManager.IsAlive)
            {
                AdsManager.Instance.OnRewardedVideoFinishedEvent -= OnRewardedVideoFinished;
                AdsManager.Instance.OnRewardedVideoIsNotReady -= OnRewardedVideoIsNotReady;
            }
        }

        public bool CanUpgrade { get { return canUpgrade; } }
        /// <summary>
        /// Reflects the section chosen by the last UpdateView, not the current time.
        /// </summary>
        public bool InProgress { get { return upgradingSection.activeSelf; } }

        /// <summary>
        /// Runs only once an upgrade timestamp exists or the upgrading section is visible. Text is
        /// redrawn only when the seconds component changes, when forced, or when time is up; e.g.
        /// with 90 s left it shows 00:01:30 and the frames that follow within that second draw
        /// nothing.
        /// </summary>
        private void UpdateCountDown(bool anyway = false)
        {
            if (upgradePanelInfo != null && curInfoPanel != null && curInfoPanel.CurrentState != null &&
                (curInfoPanel.CurrentState.Timestamp != 0 || InProgress))
            {
                var time = upgradePanelInfo.countdownTime.Subtract(PlayFabManager.Instance.PlayFabStore.UtcNow);
                var bComplete = time.TotalSeconds <= 0;

                if (time.Seconds != lastSeconds || anyway || bComplete)
                {
                    lastSeconds = time.Seconds;

                    if (bComplete)
                    {
                        // Zero is shown first because LevelUp may wait for server time before the
                        // level actually rises.
                        countDownText.text = bl_UtilityHelper.GetTimeFormat(0, 0, 0);

                        LevelUp(true);
                    }
                    else
                    {
                        countDownText.text = bl_UtilityHelper.GetTimeFormat(time.Hours, time.Minutes, time.Seconds);
                    }
                }
            }
        }
        
        private void Update()
        {
            UpdateCountDown();
        }

        /// <summary>
        /// The popup receives the shared data and info panel, and the weapon view is set as the
        /// page to return to.
        /// </summary>
        private void ShowPopupUpgradeWeapon()
        {
            var popup = PopupManager.Instance.GetRegisteredPopup<PopupUpgradeWeaponView>();
            if (popup != null)
            {
                popup.UpdateView(data, curInfoPanel);
                popup.gameObject.SetActive(true);

                popup.PreviousPage = equipmentWeaponController.View.gameObject;
            }
        }

        /// <summary>
        /// Both buttons open the same upgrade popup.
        /// </summary>
        public void OnFillNowButtonClick()
        {
            ShowPopupUpgradeWeapon();
        }

        public void OnUpgradeButtonClick()
        {
            ShowPopupUpgradeWeapon();
        }

        public void OnAccelerateButtonClick()
        {
            if (AdsManager.IsAlive)
            {
                AdsManager.Instance.ShowRewardedVideo();
            }
        }

        /// <summary>
        /// Pulls the stored finish time back by AccelerateForFreeTime minutes and uses up the free
        /// acceleration; e.g. a finish at 12:30 with 15 becomes 12:15. If that is already past, the
        /// upgrade completes; otherwise the new timestamp is saved and the countdown redrawn at
        /// once.
        /// </summary>
        private void OnRewardedVideoFinished()
        {
            DateTime dt = bl_UtilityHelper.GetDateTime(curInfoPanel.CurrentState.Timestamp);
            dt = dt.Subtract(new TimeSpan(0, upgradePanelInfo.nextUpgrade.AccelerateForFreeTime, 0));
            curInfoPanel.CurrentState.Timestamp = bl_UtilityHelper.GetUnixTimestamp(dt);
            curInfoPanel.CurrentState.CanAccelerateForFree = false;
            upgradePanelInfo.countdownTime = dt;

            if (upgradePanelInfo.countdownTime.Subtract(PlayFabManager.Instance.PlayFabStore.UtcNow).TotalSeconds <= 0)
            {
                LevelUp(true);
            }
            else
            {
                var settings = PlayFabManager.Instance.PlayerSettings;

                // The whole weapons list is stored as JSON under the "Weapons" key.
                PlayFabManager.Instance.SetUserData("Weapons", JsonConvert.SerializeObject(settings.Weapons), true);

                UpdateCountDown(true);

                // Redraws the info panel so the used-up free acceleration is shown.
                curInfoPanel.UpdateView(curInfoPanel.GunSettings, null, false);
            }
        }

        private void OnRewardedVideoIsNotReady()
        {
            string message = Localization.GetValue("ad_is_not_available", "Advertising is not available now. Try again later");

            AndroidMessage.Create(string.Empty, message);
        }
        
        /// <summary>
        /// The Timestamp &gt; 0 guard makes repeated calls from the countdown or a purchase
        /// callback raise the level once. The level is capped at the number of upgrade entries:
        /// level 3 with 4 entries becomes 4, and 4 stays 4. Mastery score restarts at 0 and free
        /// acceleration is restored for the next upgrade.
        /// </summary>
        private void LevelUpNow(bool sendAfter)
        {
            if (curInfoPanel.CurrentState.Timestamp > 0)
            {
                curInfoPanel.CurrentState.Timestamp = 0;
                countDownText.text = bl_UtilityHelper.GetTimeFormat(0, 0, 0);

                int newLevel = curInfoPanel.CurrentState.UpgradeLevel;
                curInfoPanel.CurrentState.UpgradeLevel = Mathf.Min(++newLevel, curInfoPanel.GunSettings.Upgrade.Count);

                curInfoPanel.CurrentState.CanAccelerateForFree = true;

                curInfoPanel.CurrentState.MasteryScore = 0;

                var settings = PlayFabManager.Instance.PlayerSettings;

                PlayFabManager.Instance.SetUserData("Weapons", JsonConvert.SerializeObject(settings.Weapons), sendAfter);

                curInfoPanel.UpdateView(curInfoPanel.GunSettings, null, false);

                var popup = PopupManager.Instance.GetRegisteredPopup<PopupNewUpgradeLevelView>();
                if (popup != null)
                {
                    // The new-level popup is activated only when UpdateForWeapon reports it has
                    // something to show.
                    if (popup.UpdateForWeapon(curInfoPanel.CurrentState, curInfoPanel.GunSettings))
                    {
                        popup.gameObject.SetActive(true);
                    }
                }
            }
        }
        
        /// <summary>
        /// The time check runs inside the closure so it reads countdownTime when it executes. When
        /// PlayFab can fetch the time, the check runs as the GetTime callback; otherwise it runs at
        /// once against the current UtcNow.
        /// </summary>
        private void LevelUp(bool sendAfter)
        {
            var complete = new Action(() => { if ((upgradePanelInfo.countdownTime.Subtract(PlayFabManager.Instance.PlayFabStore.UtcNow).TotalSeconds <= 0)) LevelUpNow(sendAfter);   });

            if (PlayFabManager.Instance.CanGetTime)
            {
                PlayFabManager.Instance.GetTime(complete);
            } else
            {
                complete.Invoke();
            }
        }

        /// <summary>
        /// The price comes from the last UpdateView. Without enough gold the shortfall is shown,
        /// e.g. price 50 with 30 gold shows 20, and nothing is bought.
        /// </summary>
        public void OnUpgradeNowButtonClick()
        {
            int price = data.UpgradeNowPrice;
            var playerSettings = PlayFabManager.Instance.PlayerSettings;
            if (playerSettings.Currency[PlayerCurrencyType.Golds] < price)
            {
                var popup = PopupManager.Instance.GetRegisteredPopup<PopupNotEnoughCurrencyView>();
                if (popup != null)
                {
                    popup.CurCurrencyType = CurrencyType.Gold;
                    popup.Show(price - playerSettings.Currency[PlayerCurrencyType.Golds]);
                }
                else
                {
                    Debug.LogWarning("OnUpgradeNowButtonClick() can't get PopupNotEnoughCurrencyView");
                }

                return;
            }

            // Blocks repeat taps while the purchase is pending; the next UpdateView enables the
            // button again.
            UpgradeNowButton.GetComponent<Button>().interactable = false;
            
            PlayFabManager.Instance.PlayFabStore.UpgradeItem(curInfoPanel.GunSettings.ItemID, () =>
            {
                // Completes the upgrade only after the store confirms the purchase, and sends the
                // save.
                LevelUpNow(true);
                
                AnalyticsManager.Instance.TrackPurchase("Upgrade Now");
            });
        }

        public void UpdateHeader(int killsNumber, int shotsNumber, int accuracyValue)
        {
            killsNumberText.text = killsNumber.ToString();
            shotsNumberText.text = shotsNumber.ToString();
            accuracyValueText.text = accuracyValue.ToString();
        }


        /// <summary>
        /// The base view is drawn first, then the stored info and lastSeconds are reset so the
        /// countdown redraws immediately.
        /// </summary>
        public void UpdateView(Sprite preview, int curProgress, int maxProgress, UpgradePanelInfo info, CurrentWeaponInfoPanel infoPanel)
        {
            UpdateView(preview, curProgress, maxProgress);

            upgradePanelInfo = info;

            lastSeconds = -1;

            // Shows or hides the parent's last child to match hideStats.
            transform.parent.GetChild(transform.parent.childCount - 1).gameObject.SetActive(!info.hideStats);

            if (!info.hideStats)
            {
                UpdateHeader(info.killsNumber, info.shotsNumber, info.accuracyValue);
            }

            canUpgrade = false;

            UpgradeNowButton.GetComponent<Button>().interactable = true;

            // A weapon with no upgrade levels at all (max 0) counts as maximum and is dropped from
            // layout, with its title and maximum marker hidden.
            bool isMaximum = info.currentUpgradeLevel == info.maxUpgradeLevel;
            GetComponent<LayoutElement>().ignoreLayout = isMaximum && info.maxUpgradeLevel == 0;

            if (isMaximum)
            {
                if (title != null)
                {
                    title.SetActive(info.maxUpgradeLevel > 0);
                }
                
                maximumUpgradeLevel.SetActive(info.maxUpgradeLevel > 0);

                progressSection.SetActive(false);
                upgradingSection.SetActive(false);
                readySection.SetActive(false);
            }
            else
            {
                if (title != null)
                {
                    title.SetActive(true);
                }

                data.CurrentScore = curProgress;
                data.MaxScore = maxProgress;
                var playerSettings = PlayFabManager.Instance.PlayerSettings;
                // Owned kits and parts are clamped to what the next level needs; e.g. 7 kits owned
                // with 5 needed gives 5 of 5.
                data.NumSets = Mathf.Min(playerSettings.Progress.WeaponKits, info.nextUpgrade.WeaponKits);
                data.NumParts = Mathf.Min(playerSettings.Progress.Parts, info.nextUpgrade.Parts);
                data.MaxSets = info.nextUpgrade.WeaponKits;
                data.MaxParts = info.nextUpgrade.Parts;
                data.ValueTo = info.nextUpgradeLevelValueToAttack;
                data.UpgradeNowPrice = info.upgradeNowPrice;
                data.Time = info.nextUpgrade.TimeToUpgrade;
                
                curInfoPanel = infoPanel;

                maximumUpgradeLevel.SetActive(false);

                // A finish time still in the future means an upgrade is running, so the upgrading
                // section with its price and free-acceleration offer is shown.
                if (info.countdownTime.Subtract(PlayFabManager.Instance.PlayFabStore.UtcNow).TotalSeconds > 0)
                {
                    progressSection.SetActive(false);
                    readySection.SetActive(false);
                    upgradingSection.SetActive(true);

                    upgradeNowPriceText.text = info.upgradeNowPrice.ToString();

                    AccelerateForFreeButton.SetActive(infoPanel.CurrentState.CanAccelerateForFree);
                    AccelerateForFreeTitle.text = string.Format(AccelerateForFreeFormat, upgradePanelInfo.nextUpgrade.AccelerateForFreeTime);
                }
                else if (infoPanel.CurrentState.Timestamp != 0) // finishing
                {
                    LevelUpNow(true);
                }
                else
                {
                    // Ready only when progress equals its maximum exactly; otherwise the mastery
                    // progress and hint stay visible.
                    canUpgrade = curProgress == maxProgress;

                    progressSection.SetActive(!canUpgrade);
                    readySection.SetActive(canUpgrade);
                    upgradingSection.SetActive(false);
                    
                    upgradeValueText.text = info.nextUpgradeLevelValueToAttack.ToString();
                    readyUpgradeValueText.text = upgradeValueText.text;
                    
                    upgradeButton.SetActive(canUpgrade);
                    masteryScoreProgress.SetActive(!canUpgrade);
                    masteryScoreHint.SetActive(!canUpgrade);
                }
            }
        }
    }
}
