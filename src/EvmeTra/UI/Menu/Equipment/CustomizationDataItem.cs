/*
 * Plain data classes that describe the customization catalog. CustomizationCharacterData holds
 * locked universes, the list of characters and a tutor character. Each CustomizationCharacter is
 * itself a CustomizationDataItem with five BodyPart slots of items and three Weapon slots. Field
 * initializers leave strings empty, lists empty and prices at 0 for both currencies, so a freshly
 * constructed object has no null members in these fields.
 */
using System.Collections.Generic;
using EvmeTra.Game.Player;
using UnityEngine;
using Newtonsoft.Json;
using EvmeTra.Game;

namespace EvmeTra.UI.Menu.Equipment {
    public class CustomizationDataItem : CustomizationSet {
#pragma warning disable CS0649
        public bool IsActive;
        public int Rarity;
        public bool InPack;
        public int LevelToUnlock;
        public bool TournamentOnly;
        public bool VisibleForInventoryOnly;
        /// <summary>
        /// Unlike the other flags, Visible starts as true.
        /// </summary>
        public bool Visible = true;

        public string Uid = string.Empty;
        public string PreviewIcon = string.Empty;
        public string UniverseIcon = string.Empty;
        public string UniverseName = string.Empty;
        public string CharacterUid = string.Empty;
        public string Description = string.Empty;

        /// <summary>
        /// Prices are keyed by the currency type strings, with Golds and Credits both present at 0
        /// until set.
        /// </summary>
        public Dictionary<string, uint> VirtualCurrencyPrices = new Dictionary<string, uint>() {
            { PlayerCurrencyType.Golds, 0 },
            { PlayerCurrencyType.Credits, 0 },

        };
#pragma warning restore CS0649
    }

    /// <summary>
    /// SkinDataItem is standalone rather than deriving from CustomizationSet, and it carries its
    /// own Version and Prefix strings.
    /// </summary>
    public class SkinDataItem {
#pragma warning disable CS0649
        public bool IsActive;
        public bool InPack;
        public bool TournamentOnly;
        public bool VisibleForInventoryOnly;

        public string Uid = string.Empty;
        public string DisplayName = string.Empty;
        public string PreviewIcon = string.Empty;
        public string UniverseName = string.Empty;
        public string Prefix = string.Empty;
        public string Version = string.Empty;

        public Dictionary<string, uint> VirtualCurrencyPrices = new Dictionary<string, uint>() {
            { PlayerCurrencyType.Golds, 0 },
            { PlayerCurrencyType.Credits, 0 },
        };
#pragma warning restore CS0649
    }

    public class CustomizationCharacter : CustomizationDataItem {
        public class BodyPart {
#pragma warning disable CS0649
            public class BodyPartItem : CustomizationDataItem {
                public class BodyPartItemUpgrade {
                    public float Amount;
                    public int ArmorKits;
                    public int Parts;
                    public int TimeToUpgrade;
                    public int AccelerateForFreeTime;
                    public int UpgradeNowPrice;
                }

                public class BodyPartItemTournament {
                    public float Amount;
                }

                public float Amount;
                public int BlueprintsNeeded;
                public int AccelerateNowPrice;
                public int TrialPrice;
                public List<string> Skins = new List<string>(); // UIDs
                public List<BodyPartItemUpgrade> Upgrade = new List<BodyPartItemUpgrade>();
                public BodyPartItemTournament Tournament = new BodyPartItemTournament();
            }

#pragma warning restore CS0649
            public List<BodyPartItem> Items = new List<BodyPartItem>();
            /// <summary>
            /// ConvertAll returns a new list holding the same item references upcast. Editing an
            /// item through the result changes the entry in Items, but adding to or removing from
            /// the result leaves Items unchanged.
            /// </summary>
            public List<CustomizationDataItem> ToBaseItems() {
                return Items.ConvertAll(x => (CustomizationDataItem)x);
            }
        }

        public class Weapon {
            /// <summary>
            /// A WeaponItem is not a CustomizationDataItem and carries only a character uid and a
            /// gun id, with no price or unlock data.
            /// </summary>
            public class WeaponItem {
                public string CharacterUid = string.Empty;
                public int GunID;
            }
            public List<WeaponItem> Items = new List<WeaponItem>();
        }

        public BodyPart Hair = new BodyPart();
        public BodyPart Beard = new BodyPart();
        public BodyPart BodyArmor = new BodyPart();
        public BodyPart LegsArmor = new BodyPart();
        public BodyPart Accessories = new BodyPart();

        public Weapon PrimaryWeapon = new Weapon();
        public Weapon Melee = new Weapon();
        public Weapon Ammo = new Weapon();

        public string ItemId = string.Empty;
        public string DisplayName = string.Empty;
    }

    public class CustomizationCharacterData
    {
        public class Consumable
        {
            public int Amount;
            public int Price;
            public int SlotPrice;
        }

        public List<string> LockedUniverses = new List<string>();

        public List<CustomizationCharacter> Characters = new List<CustomizationCharacter>();

        /// <summary>
        /// The tutor character starts as an empty character rather than null.
        /// </summary>
        public CustomizationCharacter TutorCharacter = new CustomizationCharacter();
    }
}
