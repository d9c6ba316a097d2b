/*
 * Builds the reward for one loot box on the match results screen by filling five award slots and
 * choosing which one the player receives. FillItems reads slots 0-3 from row BoxId of the store's
 * AwardBoxes table and adds a blueprint-only training slot at index 4. Blueprint slots are
 * resolved at random to a gun or armor piece that the player has unlocked, has not fully collected
 * and that the shared rewardsController has not yet locked. FillBox then uses the "NumOfBattles"
 * statistic and each slot's Frequency and Priority to set currentItemId. All of this runs in the
 * constructor, so PlayFabManager data must already be loaded.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using CytaVan.Common.UI;
using CytaVan.Common.Utils.Singleton;

namespace EvmeTra.UI.Game.PopupResults {

    using CytaVan.Common.Utils.PlayFab;
    using static EvmeTra.Game.Player.Customization;
    using EvmeTra.UI.Menu.Equipment;
    using System;

    public class AwardBox {

        /// <summary>
        /// Pairs a slot index with its priority value, so that CheckItem can keep a reference to
        /// the winning entry and FillBox can read back which slot it came from.
        /// </summary>
        internal class AwardPriority {
            public int Value;
            public int ItemId;

            public AwardPriority(int id, int value) {
                this.ItemId = id;
                this.Value = value;
            }
        }
        public class AwardItem {
            internal AwardPriority Priority;
            /// <summary>
            /// Divisor tested against the fight number in CheckItem: with Frequency 3 the slot is
            /// eligible on fight numbers 0, 3, 6 and so on.
            /// </summary>
            public int Frequency;
            public AwardType Type;
            /// <summary>
            /// For blueprints, Amount is clamped so that it never exceeds the blueprints still
            /// missing. For other types, LootboxController scales it by the league bonus before
            /// granting it.
            /// </summary>
            public int Amount;
            public AwardItemBlueprintsData BlueprintsData;

            public class AwardItemBlueprintsData {
                /// <summary>
                /// GunID -1 and an empty ArmorID both mean "not this kind". LootboxController
                /// checks GunID &gt;= 0 first and only then falls back to ArmorID.
                /// </summary>
                public int GunID = -1;
                public string ArmorID = string.Empty;
                public string PreviewIcon = string.Empty;
                public int rariry;
                public int Max;
            }
        }

        public enum AwardType {
            Unknow,
            ArmorKit,
            WeaponKit,
            Blueprint,
            Parts,
            Credits,
            Golds,
            Grenade,
            MedKit
        }

        /// <summary>
        /// The training slot is filled with Amount 0, which sends FillBlueprintItem down its
        /// training branch. CheckItem never evaluates it, so it is only used when LootboxController
        /// substitutes it.
        /// </summary>
        private const int TrainingItemID = 4;

        private int BoxId;

        private MatchResultsRewardsController rewardsController;
        private int currentItemId;
        private bool trainingBattle;
        /// <summary>
        /// Slots 0-3 come from the store table and slot 4 is TrainingItemID, so FillItem rejects
        /// any index of 5 or more.
        /// </summary>
        private AwardItem[] items = new AwardItem[5];

        public AwardBox(int id, MatchResultsRewardsController _rewardsController) {
            this.rewardsController = _rewardsController;
            this.BoxId = id;
            // FillBox runs here, so blueprint picks may already add entries to
            // rewardsController.LockedItems while the box is being constructed.
            this.FillBox();
        }

        /// <summary>
        /// Получить текущий награждаемый товар
        /// Соответствует статистике
        /// </summary>
        public AwardItem CurrentItem {
            get {
                // currentItemId is 0 unless FillBox found a qualifying slot or switched to the
                // slot-3 fallback.
                return this.items[this.currentItemId];
            }
        }

        /// <summary>
        /// Награадная коробка для тренировочного боя
        /// </summary>
        public AwardItem TrainingItem {
            get {
                return this.items[TrainingItemID];
            }
        }

        private void FillBlueprintItem(AwardItem item) {
            item.BlueprintsData = new AwardItem.AwardItemBlueprintsData();

            // Player progress, owned weapon blueprints and owned item blueprints all come from
            // these PlayFab player settings.
            var pm = DontDestroyMonoSingleton<PlayFabManager>.Instance;
            var ps = pm.PlayerSettings;


            var rnd = new System.Random();

            // A gun is a candidate only if it unlocks at or below the player's current level, is
            // not locked by an earlier box on this screen, and the player holds fewer blueprints
            // than BlueprintsNeeded (a missing WeaponState counts as 0).
            var previewData = GunData.FindAll(sett => {
                if (sett.LevelToUnlock > ps.Progress.CurrentLevel) {
                    return false;
                }
                if (rewardsController != null && rewardsController.LockedItems.Contains(sett.ItemID)) {
                    return false;
                }
                WeaponState wstate = ps.Weapons.Find(g => { return g.GunID == sett.GunID; });
                int blueprints = wstate != null ? wstate.Blueprints : 0;
                if (blueprints >= sett.BlueprintsNeeded) {
                    return false;
                }
                return true;
            });

            GunInitSettings minLevelGun = null;

            // Clamps the award to the blueprints still missing. With 10 needed, 7 owned and Amount
            // 5, the check 10 - 7 - 5 = -2 sets Amount to 3. Because 10 == 7 + 3, the gun is then
            // locked so that other boxes do not offer a finished gun again.
            Action<bool> fnReward = trainingItem => {
                WeaponState wstate = ps.Weapons.Find(g => { return g.GunID == minLevelGun.GunID; });

                var blueprints = wstate != null ? wstate.Blueprints : 0;

                if ((minLevelGun.BlueprintsNeeded - blueprints) - item.Amount < 0) {
                    item.Amount = minLevelGun.BlueprintsNeeded - blueprints;
                }
                // The training award does not lock the gun, even when it completes the set.
                if (!trainingItem) {
                    if (minLevelGun.BlueprintsNeeded == blueprints + item.Amount) {
                        if (rewardsController != null) {
                            rewardsController.LockedItems.Add(minLevelGun.ItemID);
                        }
                    }
                }
            };

            if (previewData.Count > 0) {
                // Ordering by a random key shuffles the candidates, so element 0 is a random
                // eligible gun rather than the lowest-level one.
                previewData = previewData.OrderBy(itm => {
                    return rnd.Next();
                }).ToList();
                minLevelGun = previewData[0];
            }

            // An Amount of 0 happens only for the training slot. It grants the full
            // BlueprintsNeeded, which fnReward then clamps to what is missing, and it returns
            // before any armor is considered.
            if (item.Amount == 0 && minLevelGun != null) {
                item.Amount = minLevelGun.BlueprintsNeeded;

                item.BlueprintsData.GunID = minLevelGun.GunID;
                item.BlueprintsData.PreviewIcon = minLevelGun.PreviewIcon;
                item.BlueprintsData.Max = minLevelGun.BlueprintsNeeded;
                fnReward(true);
                return;
            }

            // Armor follows the same rules as guns, except that owned blueprints are looked up by
            // Uid in ps.Items and locking uses Uid instead of ItemID.
            Predicate<CustomizationCharacter.BodyPart.BodyPartItem> predicate = itm => {
                if (itm.LevelToUnlock > ps.Progress.CurrentLevel) {
                    return false;
                }
                if (rewardsController != null && rewardsController.LockedItems.Contains(itm.Uid)) {
                    return false;
                }
                int cnt = ps.Items.ContainsKey(itm.Uid) ? ps.Items[itm.Uid].Blueprints : 0;
                if (cnt >= itm.BlueprintsNeeded) {
                    return false;
                }
                return true;
            };

            var armorPreview = new List<CustomizationCharacter.BodyPart.BodyPartItem>();
            // Both body and legs armor of every character are pooled into one candidate list.
            foreach (CustomizationCharacter data in CharacterData.Characters) {
                armorPreview.AddRange(data.BodyArmor.Items.FindAll(predicate));
                armorPreview.AddRange(data.LegsArmor.Items.FindAll(predicate));
            }

            CustomizationCharacter.BodyPart.BodyPartItem minLevelArmor = null;
            Action fnRewardArmor = delegate () {
                int cnt = ps.Items.ContainsKey(minLevelArmor.Uid) ? ps.Items[minLevelArmor.Uid].Blueprints : 0;

                if ((minLevelArmor.BlueprintsNeeded - cnt) - item.Amount < 0) {
                    item.Amount = minLevelArmor.BlueprintsNeeded - cnt;
                }
                if (minLevelArmor.BlueprintsNeeded == cnt + item.Amount) {
                    if (rewardsController != null) {
                        rewardsController.LockedItems.Add(minLevelArmor.Uid);
                    }
                }
            };
            if (armorPreview.Count > 0) {
                armorPreview = armorPreview.OrderBy(itm => {
                    return rnd.Next();
                }).ToList();
                minLevelArmor = armorPreview[0];
            }

            // A gun or armor piece is used when it is the only kind available. When both are
            // available, a coin flip decides. When neither is available, BlueprintsData becomes
            // null.
            if (minLevelGun == null && minLevelArmor != null && minLevelArmor.BlueprintsNeeded > 0) {
                item.BlueprintsData.ArmorID = minLevelArmor.Uid;
                item.BlueprintsData.PreviewIcon = minLevelArmor.PreviewIcon;
                item.BlueprintsData.Max = minLevelArmor.BlueprintsNeeded;
                fnRewardArmor();
            } else if (minLevelGun != null && minLevelGun.BlueprintsNeeded > 0 && minLevelArmor == null) {
                item.BlueprintsData.GunID = minLevelGun.GunID;
                item.BlueprintsData.PreviewIcon = minLevelGun.PreviewIcon;
                item.BlueprintsData.Max = minLevelGun.BlueprintsNeeded;
                fnReward(false);
            } else if (minLevelGun != null && minLevelGun.BlueprintsNeeded > 0 && minLevelArmor != null && minLevelArmor.BlueprintsNeeded > 0) {
                // The integer overload of Range excludes its maximum, so this returns 0 or 1 and
                // the gun wins about half the time.
                if (UnityEngine.Random.Range(0, 2) > 0) {
                    item.BlueprintsData.GunID = minLevelGun.GunID;
                    item.BlueprintsData.PreviewIcon = minLevelGun.PreviewIcon;
                    item.BlueprintsData.Max = minLevelGun.BlueprintsNeeded;
                    fnReward(false);
                } else {
                    item.BlueprintsData.ArmorID = minLevelArmor.Uid;
                    item.BlueprintsData.PreviewIcon = minLevelArmor.PreviewIcon;
                    item.BlueprintsData.Max = minLevelArmor.BlueprintsNeeded;
                    fnRewardArmor();
                }
            } else {
                // Null blueprint data tells FillBox to switch to slot 3, and tells
                // LootboxController not to substitute the training slot.
                item.BlueprintsData = null;
            }
        }
        private void FillItem(int itemId, int priority, int frequency, AwardType type, int amount) {
            // An unknown type is only logged. The slot is still stored, and LootboxController
            // later logs it again as an undefined type.
            if (type == AwardType.Unknow) {
                Debug.LogWarning("AwardBox.FillItem() unknow type! itemId = " + itemId);
            }
            // Any index of 5 or more is rejected here, leaving that slot null.
            if (this.items.Length > itemId) {
                AwardItem item = new AwardItem();
                item.Priority = new AwardPriority(itemId, priority);
                item.Frequency = frequency;
                item.Type = type;
                item.Amount = amount;
                if (type == AwardType.Blueprint) {
                    FillBlueprintItem(item);
                }
                this.items[itemId] = item;
            } else {
                Debug.LogWarning("AwardBox.FillItem() incorrect itemId = " + itemId);
            }
        }

        List<GunInitSettings> gunData = new List<GunInitSettings>();
        private List<GunInitSettings> GunData {
            get {
                // Loads the settings lazily on first use. If loading fails or returns nothing, the
                // count stays 0, so every later access tries again.
                if (this.gunData.Count == 0) {
                    if (DontDestroyMonoSingleton<PlayFabManager>.Instance.TryGetItemInitSettings<GunInitSettings>("Weapon", out gunData) == false) {
                        Debug.LogWarning("AwardBox.GunData can't load gunData");
                        gunData = new List<GunInitSettings>();
                    }
                }
                return this.gunData;
            }
        }

        /// <summary>
        /// A slot is eligible when fightNumber is divisible by its Frequency. The first eligible
        /// slot is taken as is. On fight 0 every slot is eligible and the highest Value wins. On
        /// later fights the lowest Value wins. Ties keep the earlier slot because both comparisons
        /// are strict.
        /// </summary>
        private void CheckItem(int itemId, int fightNumber, ref AwardPriority maxPriority) {
            AwardItem item = this.items[itemId];
            if (fightNumber % item.Frequency == 0) {
                if (maxPriority == null) {
                    maxPriority = item.Priority;
                } else {
                    if (fightNumber == 0) {
                        if (maxPriority.Value < item.Priority.Value) {
                            maxPriority = item.Priority;
                        }
                    } else if (maxPriority.Value > item.Priority.Value) {
                        maxPriority = item.Priority;
                    }
                }
            }
        }
        private void FillBox() {
            FillItems();

            var pm = DontDestroyMonoSingleton<PlayFabManager>.Instance;
            var ps = pm.PlayerSettings;

            var numOfBattles = pm.GetStatistics("NumOfBattles");

            // NumOfBattles is read after the battle has been counted, so the first battle gives
            // fightNumber 0.
            trainingBattle = numOfBattles == 1;
            var fightNumber = numOfBattles - 1;
            AwardPriority maxPriority = null;
            // Only the four store slots compete, and in index order, which decides ties between
            // equal priorities.
            CheckItem(itemId: 0, fightNumber, ref maxPriority);
            CheckItem(itemId: 1, fightNumber, ref maxPriority);
            CheckItem(itemId: 2, fightNumber, ref maxPriority);
            CheckItem(itemId: 3, fightNumber, ref maxPriority);

            // With no eligible slot, currentItemId keeps its default of 0.
            if (maxPriority == null) {
                Debug.LogWarning("AwardBox.FillBox() maxPriority is null");
            } else {
                this.currentItemId = maxPriority.ItemId;
            }
            // A blueprint slot that found no gun or armor gives way to slot 3. This happens
            // without checking slot 3's own type or data.
            if (items[currentItemId].Type == AwardType.Blueprint && items[currentItemId].BlueprintsData == null) {
                currentItemId = 3;
            }
        }
        private AwardType GetAwardType(string typeName) {
            var result = AwardType.Unknow;
            // Matches the exact, case-sensitive enum name. "Golds" maps to Golds, while any
            // unmatched string yields Unknow.
            var values = System.Enum.GetValues(typeof(AwardType));
            for (int i = 0; i < values.Length; i++) {
                AwardType awardType = (AwardType)values.GetValue(i);
                if (awardType.ToString() == typeName) {
                    result = awardType;
                    break;
                }
            }
            return result;
        }
        private void FillItems() {
            FillItem(TrainingItemID, 0, 0, AwardType.Blueprint, 0);
            var pm = CytaVan.Common.Utils.Singleton.DontDestroyMonoSingleton<CytaVan.Common.Utils.PlayFab.PlayFabManager>.Instance;
            var store = pm.PlayFabStore;
            // AwardBoxes is a two-dimensional table with four columns, so Length / 4 is its row
            // count. With 12 cells there are 3 rows, and only BoxId 0-2 are filled.
            if ((store.AwardBoxes.Length / 4) > this.BoxId) {
                for (int i = 0; i < 4; i++) {
                    var item = store.AwardBoxes[this.BoxId, i];
                    AwardType awType = GetAwardType(item.AwardType);
                    FillItem(itemId: i,
                            item.Priority,
                            item.Frequency,
                            awType,
                            item.Amount);
                }
            } else {
                Debug.LogWarning("AwardBox.FillBox() unknow id = " + this.BoxId);
            }
        }
    }
}
