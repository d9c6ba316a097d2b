/*
 * Drives one loot box button on the match results screen. Init resets it to closed. OnLootboxClick
 * spends one of the shared rewardsController.AvailableBoxes, builds an AwardBox, grants its chosen
 * item through PlayFabStore.GetReward and shows the result through LootboxView. Open boxes stay
 * locked. Once the last available box is spent, every sibling box that is still closed is locked
 * too. OnUnlockMorePressed unlocks a locked, closed box again.
 */
using CytaVan.Common.UI;
using static EvmeTra.Game.Player.Customization;
using EvmeTra.UI.Menu.Equipment;
using UnityEngine;
using UnityEngine.UI;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Plugins.Analytics;
using System;

namespace EvmeTra.UI.Game.PopupResults {
    using CytaVan.Common.Utils.PlayFab;

    [RequireComponent(typeof(Button))]
    public class LootboxController : UIController<LootboxView> {

        private MatchResultsRewardsController rewardsController;
        
        private bool locked = false;
        private int currentId;
        private bool closed = true;

        /// <summary>
        /// Открыт/закрыт бокс
        /// </summary>
        public bool Closed {
            get { return this.closed; }
            // Switches between the closed and opened graphics. Opening also locks the box, which
            // disables its Button so that it cannot be opened a second time.
            private set {
                this.closed = value;
                this.View.BoxClosed.SetActive(this.closed);
                this.View.BoxOpened.SetActive(!this.closed);
                if (!this.closed) {
                    this.Locked = true;
                }
            }
        }

        /// <summary>
        /// The Button's enabled state always follows this value. The locked and unlocked graphics
        /// are only switched while the box is closed, so an open box keeps its opened look.
        /// </summary>
        private bool Locked {
            set {
                this.locked = value;
                var btn = this.GetComponent<Button>();
                btn.enabled = !this.locked;
                if (this.closed) {
                    this.View.BoxUnlocked.SetActive(!this.locked);
                    this.View.BoxLocked.SetActive(this.locked);
                }
            }
        }
        /// <summary>
        /// Инициализация лутбокса
        /// </summary>
        /// <param name="id">0..</param>
        public void Init(int id, MatchResultsRewardsController _rewardsController) {
            this.currentId = id;
            this.rewardsController = _rewardsController;

            // Setting Closed to true changes only the open and closed graphics. The lock state and
            // button stay as they were.
            this.Closed = true;
        }

        /// <summary>
        /// Разблокировка награды по нажатию на - посмотреть рекламу и получить больше наград
        /// </summary>
        public void OnUnlockMorePressed() {
            // Only a box that is both closed and locked can be unlocked. Any other state is
            // ignored.
            if (!this.locked || !this.closed) {
                return;
            }
            this.Locked = false;
        }

        private void Reward() {

            // Built fresh on each call, so blueprint picks take into account the LockedItems added
            // by boxes opened earlier on this screen.
            var awardBox = new AwardBox(this.currentId, this.rewardsController);

            var pm = CytaVan.Common.Utils.Singleton.DontDestroyMonoSingleton<CytaVan.Common.Utils.PlayFab.PlayFabManager>.Instance;
            var ps = pm.PlayerSettings;
            var item = awardBox.CurrentItem;

            var numOfBattles = pm.GetStatistics("NumOfBattles");

            // On the player's first battle, the first box opened on this screen gives the training
            // blueprint instead, if it found a target. TrainingBattleBlueprints is set even when
            // it did not, so later boxes never try again.
            if (numOfBattles == 1 && !rewardsController.TrainingBattleBlueprints) {
                rewardsController.TrainingBattleBlueprints = true;
                if (awardBox.TrainingItem.BlueprintsData != null) {
                    item = awardBox.TrainingItem;
                }
            }

            // Blueprint rewards are shown inside the switch below, because the view needs their
            // preview icon and kind.
            if (item.Type != AwardBox.AwardType.Blueprint) {
                // The league's match bonus is a percentage of the base amount: 100 with MatchBonus
                // 20 gives round(100 * 1.2) = 120.
                var league = CytaVan.Common.Utils.Singleton.DontDestroyMonoSingleton<CytaVan.Common.Utils.PlayFab.PlayFabManager>.Instance.TryGetLeague(-1);
                if (league != null) {
                    float mult = 1.0f + league.MatchBonus / 100f;
                    item.Amount = Mathf.RoundToInt(item.Amount * mult);
                }
                this.View.UpdateView(item);
            }

            // The reward identifier is derived from type and amount. For example, Credits (enum
            // value 5) with Amount 120 gives (5 * 10000 + 120) * 2312 = 115877440.
            var unicumId = (int)item.Type * 10000 + item.Amount;
            unicumId *= 2312;
            switch (item.Type) {
                case AwardBox.AwardType.Blueprint:

                    if (item.BlueprintsData != null) {

                        // Guns take precedence, and an armor ID is only used when GunID is
                        // negative.
                        if (item.BlueprintsData.GunID >= 0) {
                            pm.PlayFabStore.GetReward(unicumId, itemId: string.Empty, item.BlueprintsData.GunID, true);
                        } else if (string.IsNullOrEmpty(item.BlueprintsData.ArmorID) == false) {
                            pm.PlayFabStore.GetReward(unicumId, item.BlueprintsData.ArmorID, gunId: -1, true);
                        } else {
                            Debug.LogWarning("LootboxController.Reward() BlueprintsData is invalid");
                        }
                        // Runs even when the blueprint data was invalid, and passes the gun flag
                        // so that the view reads owned blueprints from the right collection.
                        this.View.UpdateView(item, item.BlueprintsData.PreviewIcon, item.BlueprintsData.GunID >= 0);
                    } else {
                        Debug.LogWarning("LootboxController.Reward() BlueprintsData is null");
                    }

                    break;
                case AwardBox.AwardType.ArmorKit:
                case AwardBox.AwardType.WeaponKit:
                case AwardBox.AwardType.Parts:
                case AwardBox.AwardType.Credits:
                case AwardBox.AwardType.Golds:
                case AwardBox.AwardType.Grenade:
                case AwardBox.AwardType.MedKit:
                    pm.PlayFabStore.GetReward(unicumId, itemId: string.Empty, gunId: -1, true);
                    break;
                default:
                    Debug.LogWarning("LootboxController.Reward() undefined type " + item.Type.ToString());
                    break;
            }
        }

        public void OnLootboxClick() {
            if (!this.Closed) {
                return;
            }
            // Nothing happens without a remaining box, so clicks beyond the shared allowance leave
            // the box closed.
            if (this.rewardsController.AvailableBoxes > 0) {
                // The reward is granted before the counters change. AnalyticsManager receives the
                // count including this box.
                this.Reward();
                this.rewardsController.AvailableBoxes--;
                this.rewardsController.CountOpenBoxes++;
                DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackOpenBox(this.rewardsController.CountOpenBoxes);
                rewardsController.OnAwardBoxOpened();
                // Opening last also locks this box's button through the Closed setter.
                this.Closed = false;
                if (this.rewardsController.AvailableBoxes == 0) {
                    // Siblings are found under the grandparent transform, so all boxes must share
                    // that ancestor. The box just opened is skipped.
                    var controllers = this.transform.parent.parent.GetComponentsInChildren<LootboxController>();
                    foreach (var itm in controllers) {
                        if (itm != this && itm.Closed) {
                            itm.Locked = true;
                        }
                    }
                }
            }
        }
    }
}
