/*
 * Shows the weapon upgrade popup, the weapon version of the armour popup, with a mastery score as
 * a third requirement. The caller gives PopupUpgradeData and the weapon info panel to UpdateView.
 * That method draws the counters, timer and buttons, and marks the weapon state as waiting. The
 * click handlers then use the stored data. Upgrade sets the finish timestamp, spends weapon kits
 * and parts unless the upgrade was bought with gold, saves Weapons and possibly Progress, and
 * closes the popup.
 */
using System; //for delegates
using CytaVan.Common.UI;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Plugins.Analytics;


using PlayFab;
using PlayFab.ClientModels;
using Newtonsoft.Json;
using EvmeTra.UI.Menu.Equipment.Weapon;
using EvmeTra.UI.Menu.Shop;
using CytaVan.UI.Menu.Shop;

using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Popups
{
    public class PopupUpgradeWeaponView : CytaVan.Common.UI.PopupView
    {
        /// <summary>
        /// Page handed to the find-more popup as its return target; the opener sets it.
        /// </summary>
        GameObject previousPage;

        public GameObject PreviousPage
        {
            get { return previousPage; }
            set { previousPage = value; }
        }

        /// <summary>
        /// Mastery counter; MasteryFull may be left unassigned, and UpdateView still checks the
        /// score without drawing it.
        /// </summary>
        [Header("Mastery Score")]
        [SerializeField]
        GameObject MasteryFull = null;
        [SerializeField]
        Text MasteryCurrentFullValue = null;
        [SerializeField]
        Text MasteryMaxFullValue = null;
        [SerializeField]
        GameObject MasteryNotFull = null;
        [SerializeField]
        Text MasteryCurrentNotFullValue = null;
        [SerializeField]
        Text MasteryMaxNotFullValue = null;

        [Header("Sets")]
        [SerializeField]
        GameObject SetsFull = null;
        [SerializeField]
        Text SetsCurrentFullValue = null;
        [SerializeField]
        Text SetsMaxFullValue = null;
        /// <summary>
        /// Shows the player's total weapon kit stock, not the requirement.
        /// </summary>
        [SerializeField]
        Text SetsTotalFullValue = null;   // WEAPON KIT
        [SerializeField]
        GameObject SetsNotFull = null;
        [SerializeField]
        Text SetsCurrentNotFullValue = null;
        [SerializeField]
        Text SetsMaxNotFullValue = null;
        [SerializeField]
        Text SetsTotalNotFullValue = null;  // WEAPON KIT

        [Header("Details")]
        [SerializeField]
        GameObject DetailsFull = null;
        [SerializeField]
        Text DetailsCurrentFullValue = null;
        [SerializeField]
        Text DetailsMaxFullValue = null;
        [SerializeField]
        Text DetailsTotalFullValue = null;   // PART
        [SerializeField]
        GameObject DetailsNotFull = null;
        [SerializeField]
        Text DetailsCurrentNotFullValue = null;
        [SerializeField]
        Text DetailsMaxNotFullValue = null;
        [SerializeField]
        Text DetailsTotalNotFullValue = null;   // PART



        [Header("Time")]
        [SerializeField]
        Text TimeText_H = null;
        [SerializeField]
        Text TimeText_M = null;
        [SerializeField]
        GameObject Minutes = null;


        [Header("Bottom Buttons")]
        [SerializeField]
        GameObject UpgradeButton = null;
        [SerializeField]
        string UpgradeButtonTitleFormat = string.Empty;
        [SerializeField]
        Text UpgradeButtonTitle = null;

        [SerializeField]
        GameObject FindMoreButton = null;
        [SerializeField]
        string UpgradeNowButtonTitleFormat = string.Empty;
        [SerializeField]
        Text UpgradeNowButtonTitle = null;
        [SerializeField]
        Text UpgradeNowButtonPrice = null;
        [SerializeField]
        GameObject UpgradeNowButton = null;


        [Space(10)]
        [SerializeField]
        Text RatioDiffValue = null;
        [SerializeField]
        Text NextUpgradeLevel = null; //"Ratio Upgrade Level"
        [SerializeField]
        Text CurrentUpgradeLevel = null;  //"Ratio Upgrade from Level"

        /// <summary>
        /// Set only in UpdateView; the handlers depend on it being called first.
        /// </summary>
        PopupUpgradeData data;
        CurrentWeaponInfoPanel curInfoPanel;

        public void OnFindMoreButtonClick()
        {
            // Does nothing if the find-more popup is not registered.
            var popup = PopupManager.Instance.GetRegisteredPopup<PopupFindMoreConsumesView>();

            if (popup != null)
            {
                popup.OnBlackMarketButtonClick(previousPage);
                BuyController.IsFindMore = true;
                AnalyticsManager.Instance.TrackFindMoreTap();
            }
        }

        MainSceneConnection _mainSceneConnection;
        /// <summary>
        /// Looked up on the scene root when first needed and cached afterwards.
        /// </summary>
        public MainSceneConnection MainSceneConnection
        {
            get
            {
                if (_mainSceneConnection == null) //can't assign by default
                    if (this.transform != null && !this.transform.Equals(null)) //not deleted (and does not throw Exception)
                        if (this.transform.root != null) //asset is loaded?
                            _mainSceneConnection = this.transform.root.GetComponent<MainSceneConnection>();

                return _mainSceneConnection;
            }
        }

        public void OnUpgradeButtonClick()
        {
            // Locks the button against repeat clicks; UpdateView unlocks it on the next fill.
            UpgradeButton.GetComponent<Button>().interactable = false;

            MainSceneConnection.ShowPending(true);
            Upgrade(data.Time);
        }

        /// <summary>
        /// The finish time is now + minutes + seconds; premium calls pass (0, 0), so the upgrade is
        /// done at once.
        /// </summary>
        void Upgrade(long minutes, double seconds = 0, bool premiumUpgrade = false)
        {
            // Runs directly or as the GetTime callback, using the captured arguments.
            void imbeddedAction()
            {
                // Example: minutes 60 at UtcNow 08:15 stores the Unix time for 09:15.
                curInfoPanel.CurrentState.Timestamp = bl_UtilityHelper.GetUnixTimestamp(
                                        PlayFabManager.Instance.PlayFabStore.UtcNow.AddMinutes(minutes).AddSeconds((double)seconds));
                curInfoPanel.CurrentState.WaitingForUpgrade = false;

                var playerData = PlayFabManager.Instance.PlayerSettings;
                // Only a normal upgrade uses up the full MaxSets weapon kits and MaxParts parts.
                if (!premiumUpgrade)
                {
                    playerData.Progress.WeaponKits -= data.MaxSets;
                    playerData.Progress.Parts -= data.MaxParts;
                }

                MainSceneConnection.ShowPending(false);
                // The weapon panel is refreshed from its GunSettings, with null as the second
                // argument, as in UpdateView.
                curInfoPanel.UpdateView(curInfoPanel.GunSettings, null, !premiumUpgrade);
                // Weapons carries the new timestamp, so it is always queued; Progress is queued
                // only when resources changed. SendUserData sends them together.
                PlayFabManager.Instance.SetUserData("Weapons", JsonConvert.SerializeObject(playerData.Weapons), false);
                
                if (!premiumUpgrade)
                {
                    PlayFabManager.Instance.SetUserData("Progress", JsonConvert.SerializeObject(playerData.Progress), false);
                }
                PlayFabManager.Instance.SendUserData(null);

                Close();
            }

            // If time can be fetched, the update waits for the GetTime callback; otherwise it uses
            // the store's UtcNow right away.
            if (PlayFabManager.Instance.CanGetTime)
            {
                PlayFabManager.Instance.GetTime(imbeddedAction);
            }
            else
            {
                imbeddedAction();
            }
        }


        public void OnUpgradeNowButtonClick()
        {
            int price = data.UpgradeNowPrice;

            var playerData = PlayFabManager.Instance.PlayerSettings;

            // Example: price 80 with 100 gold goes ahead; with 60 gold, the shortfall popup asks
            // for 20 and the method returns.
            if (playerData.Currency[PlayerCurrencyType.Golds] < price)
            {
                PopupNotEnoughCurrencyView popup = PopupManager.Instance.GetRegisteredPopup<PopupNotEnoughCurrencyView>();
                if (popup != null)
                {
                    popup.CurCurrencyType = EvmeTra.UI.Menu.Shop.CurrencyType.Gold;
                    popup.Show(price - playerData.Currency[PlayerCurrencyType.Golds]);
                }
                else
                {
                    Debug.LogWarning("OnUpgradeNowButtonClick() can't get PopupNotEnoughCurrencyView");
                }
                return;
            }

            // Blocks both offer buttons while the store request is pending.
            FindMoreButton.GetComponent<Button>().interactable = false;
            UpgradeNowButton.GetComponent<Button>().interactable = false;
            MainSceneConnection.ShowPending(true);

            // The store upgrades the item by GunSettings.ItemID; gold is not deducted here, and
            // the callback finishes with a premium Upgrade.
            PlayFabManager.Instance.PlayFabStore.UpgradeItem(curInfoPanel.GunSettings.ItemID, () =>
            {
                Upgrade(0, 0, true);
            });

            AnalyticsManager.Instance.TrackGoldTap();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
        }

        /// <summary>
        /// Swaps between the "full" and "not full" groups, writes the same numbers into both, and
        /// returns true only when cur equals max.
        /// </summary>
        private bool SwitchCurMaxView(  int cur, 
                                        int max,
                                        GameObject full,
                                         Text curFull,
                                         Text maxFull,
                                        GameObject notFull, 
                                         Text curNotFull, 
                                         Text maxNotFull)
        {
            bool isFull = cur == max;
            full.SetActive(isFull);
            notFull.SetActive(!isFull);
            curNotFull.text = curFull.text = cur.ToString();
            maxNotFull.text = maxFull.text = max.ToString();

            return isFull;
        }

        public void UpdateView(PopupUpgradeData _data, CurrentWeaponInfoPanel infoPanel)
        {
            data = _data;
            curInfoPanel = infoPanel;

            int numFulls = 0;

            // Without mastery widgets the score still counts, so the three-way total stays valid.
            if (MasteryFull != null)
            {
                numFulls += SwitchCurMaxView(   data.CurrentScore,
                                                data.MaxScore,
                                                MasteryFull,
                                                MasteryCurrentFullValue,
                                                MasteryMaxFullValue,
                                                MasteryNotFull,
                                                MasteryCurrentNotFullValue,
                                                MasteryMaxNotFullValue) ? 1 : 0;
            }
            else
            {
                numFulls += data.CurrentScore == data.MaxScore ? 1 : 0;
            }

            // Sets and parts each add 1 when met, which brings the total to 3 at most.
            numFulls += SwitchCurMaxView(   data.NumSets, 
                                            data.MaxSets,
                                            SetsFull,
                                            SetsCurrentFullValue,
                                            SetsMaxFullValue,
                                            SetsNotFull,
                                            SetsCurrentNotFullValue,
                                            SetsMaxNotFullValue) ? 1 : 0;

            numFulls += SwitchCurMaxView(   data.NumParts,
                                            data.MaxParts,
                                            DetailsFull,
                                            DetailsCurrentFullValue,
                                            DetailsMaxFullValue,
                                            DetailsNotFull,
                                            DetailsCurrentNotFullValue,
                                            DetailsMaxNotFullValue) ? 1 : 0;

            // Totals show the player's overall weapon kits and parts.
            var playerSettings = PlayFabManager.Instance.PlayerSettings;

            if (playerSettings != null)
            {
                if (DetailsTotalFullValue != null)
                {
                    DetailsTotalFullValue.text = playerSettings.Progress.Parts.ToString();
                }

                if (DetailsTotalNotFullValue != null)
                {
                    DetailsTotalNotFullValue.text = playerSettings.Progress.Parts.ToString();
                }

                if (SetsTotalFullValue != null)
                {
                    SetsTotalFullValue.text = playerSettings.Progress.WeaponKits.ToString();
                }

                if (SetsTotalNotFullValue != null)
                {
                    SetsTotalNotFullValue.text = playerSettings.Progress.WeaponKits.ToString();
                }
            }

            if (RatioDiffValue != null)
            {
                RatioDiffValue.text = "+ " + data.ValueTo.ToString();
            }

            if (NextUpgradeLevel != null && CurrentUpgradeLevel != null)
            {
                if (infoPanel != null && infoPanel.CurrentState != null)
                {
                    // Shows the current level and the level that follows it.
                    int level = infoPanel.CurrentState.UpgradeLevel + 1;
                    NextUpgradeLevel.text = level.ToString();
                    CurrentUpgradeLevel.text = infoPanel.CurrentState.UpgradeLevel.ToString();

                    // The first fill marks the state as waiting and saves Weapons with the true
                    // flag; later fills skip it while the flag stays set.
                    if (!infoPanel.CurrentState.WaitingForUpgrade)
                    {
                        infoPanel.CurrentState.WaitingForUpgrade = true;

                        PlayFabManager.Instance.SetUserData("Weapons", JsonConvert.SerializeObject(playerSettings.Weapons), true);
                        curInfoPanel.UpdateView(curInfoPanel.GunSettings, null, false);
                    }
                }
                else
                {
                    NextUpgradeLevel.text = "?";
                    CurrentUpgradeLevel.text = "?";
                }
            }

            // Undoes any lock left by an earlier click.
            UpgradeButton.GetComponent<Button>().interactable = true;
            UpgradeNowButton.GetComponent<Button>().interactable = true;
            FindMoreButton.GetComponent<Button>().interactable = true;

            // Example: mastery 10/10, sets 2/2 and parts 4/4 give 3, so only Upgrade shows; any
            // unmet requirement shows Upgrade Now and Find More.
            if (numFulls == 3)
            {
                UpgradeButton.SetActive(true);
                UpgradeNowButton.SetActive(false);
                FindMoreButton.SetActive(false);
                if (UpgradeButtonTitle != null)
                {
                    UpgradeButtonTitle.text = string.Format(UpgradeButtonTitleFormat, data.ValueTo);
                }
            }
            else
            {
                UpgradeButton.SetActive(false);
                UpgradeNowButton.SetActive(true);
                FindMoreButton.SetActive(true);

                if (UpgradeNowButtonTitle != null)
                {
                    UpgradeNowButtonTitle.text = string.Format(UpgradeNowButtonTitleFormat, data.ValueTo);
                }

                // The gold price is written only in the paid branch.
                UpgradeNowButtonPrice.text = data.UpgradeNowPrice.ToString();
            }

            // Example: Time 45 shows 0 hours and 45 minutes; Time 180 shows 3 hours and hides the
            // minutes.
            TimeSpan time = TimeSpan.FromMinutes(data.Time);
            TimeText_H.text = time.Hours.ToString();
            Minutes.SetActive(time.Minutes > 0);
            TimeText_M.text = time.Minutes.ToString();
        }

        /// <summary>
        /// Hides the popup only if it is active; calling it again does nothing.
        /// </summary>
        public override void Close()
        {
            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
