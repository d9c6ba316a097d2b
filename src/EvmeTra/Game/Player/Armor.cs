/*
 * Computes the player's armor from the current loadout's equipped body and legs armor once player
 * settings finish loading. Start subscribes to the settings storage's load event. The handler sums
 * both pieces through GetDefenseRatio and GetValue, which read the loadout from the PlayFab
 * manager singleton. The sum becomes CurrentValue, and MaxValue is kept at 1 or more.
 */
using UnityEngine;
using UnityEngine.UI;
using CytaVan.Common.Utils.PlayFab;
using EvmeTra.UI.Menu.Equipment;
using CytaVan.Common.Utils.Singleton;
using System;

namespace EvmeTra.Game.Player
{
    public class Armor : MonoBehaviour
    {
        [SerializeField] PlayerSettingsStorage playerSettingsStorage;
        float currentValue;
        float maxValue = 1;

        public float CurrentValue
        {
            get
            {
                return currentValue;
            }
            set
            {
                currentValue = value;
            }
        }

        public float MaxValue
        {
            get
            {
                return maxValue;
            }
        }

        void Start()
        {
            // OnDataLoaded runs only when the storage raises its event, so until then CurrentValue
            // is 0 and MaxValue is 1.
            playerSettingsStorage.OnDataLoaded += OnDataLoaded;
        }

        /// <summary>
        /// Looks up the item id the loadout assigns to this armor slot and finds that item in the
        /// body part's list; returns 0 when none matches.
        /// </summary>
        static float GetValue(string type, CustomizationCharacter.BodyPart bodyPart)
        {
            var data = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
            var set = data.Loadouts[data.CurrentLoadout];
            var armorUid = set.ArmorSet[type];
            var item = bodyPart.Items.Find((a) =>
            {
                return a.Uid == armorUid;
            });

            if (item != null)
            {
                if (data.Tournament.TournamentMode)
                    return item.Tournament.Amount;

                ItemState itemState;
                if (data.Items.TryGetValue(item.Uid, out itemState))
                {
                    // An item with a non-zero TrialTimestamp counts as fully upgraded; otherwise
                    // the stored level is used.
                    var upgradeLevel = (itemState.TrialTimestamp == 0) ? itemState.UpgradeLevel : item.Upgrade.Count;
                    // Levels are 1-based, so a level of 2 on an item with 3 upgrades adds
                    // Upgrade[1].Amount; level 0 or an out-of-range level gives the base Amount.
                    if (upgradeLevel > 0 && upgradeLevel <= item.Upgrade.Count)
                        return item.Amount + item.Upgrade[upgradeLevel - 1].Amount;
                }
                return item.Amount;
            }
            return 0;
        }
        public static float GetDefenseRatio()
        {
            float totalValue = 0;
            // Returns 0 when character data is missing or no character in it is among the
            // loadout's active items; only the first matching character is used.
            if (Customization.CharacterData != null)
            {
                var data = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
                var curSet = Customization.DeserializeSet(data.Loadouts[data.CurrentLoadout].CustomizationSet);
                var armorCharacter = Customization.CharacterData.Characters.Find((c) =>
                {
                    return curSet.ActiveItems.Contains(c.Uid);
                });
                if (armorCharacter != null)
                {
                    totalValue += GetValue("BodyArmor", armorCharacter.BodyArmor);
                    totalValue += GetValue("LegsArmor", armorCharacter.LegsArmor);
                }
            }

            return totalValue;
        }

        void OnDataLoaded(PlayerSettingsData playerSettings)
        {
            maxValue = GetDefenseRatio();

            // A ratio of 0.4 gives CurrentValue 0.4 and MaxValue 1; a ratio of 3 gives both 3.
            currentValue = Mathf.Max(maxValue, 0);
            maxValue = Mathf.Max(maxValue, 1);
        }
    }
}
