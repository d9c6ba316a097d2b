/*
 * Drives one equipment slot tile of the loadout menu. OnUpdate stores the loadout index and data
 * object, then, by the slot type set in the Inspector, calls UpdateWeapon or UpdateArmor. Each of
 * these reads the equipped item from PlayFabManager's player settings, fills the name, icon and
 * rarity, counts upgradable items for the badge and picks a status panel through SwitchStatus.
 * Each frame, Update ticks the upgrading or trial countdown. When one runs out, it rechecks server
 * time, edits the shared item state, saves it with SetUserData and, for trials, calls Refrash to
 * reload the tile. OnClick only reports badge taps to analytics.
 */
using EvmeTra.Game;
using EvmeTra.Game.Player;

using CytaVan.Common.Utils;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Plugins.Analytics;

using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Equipment
{
    public class EquipmentLoadoutTile : MonoBehaviour
    {
        /// <summary>
        /// UpdateArmor uses the enum name as the key into the loadout's ArmorSet and
        /// PreviosArmorSet, so renaming BodyArmor or LegsArmor changes which entries are read.
        /// </summary>
        public enum Type
        {
            PrimaryWeapon,
            MeleeWeapon,
            BodyArmor,
            LegsArmor
        }

        [SerializeField]
        Text itemName;

        [SerializeField]
        Image previewIcon;

        [SerializeField]
        Type type;

        /// <summary>
        /// SwitchStatus turns on the chosen panel and turns off the others, and currentStatus
        /// records which one was chosen. In gameplayMode, the default and trial branches leave
        /// upgradingStatus alone.
        /// </summary>
        [Header("Statuses")]
        [SerializeField]
        EquipmentLoadoutTileStatus defaultStatus;

        [SerializeField]
        EquipmentLoadoutTileStatus readyStatus;

        [SerializeField]
        EquipmentLoadoutTileStatus upgradingStatus;

        [SerializeField]
        EquipmentLoadoutTileStatus trialStatus;

        /// <summary>
        /// Badge shown when at least one related item can be unlocked, assembled or upgraded;
        /// notificationCount shows how many.
        /// </summary>
        [SerializeField]
        GameObject notification;

        [SerializeField]
        Text notificationCount;

        /// <summary>
        /// When set, upgrade timers and ready checks are skipped, and an expired trial is neither
        /// cleared nor saved. A weapon tile shows the trial panel whenever TrialTimestamp is
        /// positive. A primary tile may also fall back to lastPrimaryWeaponID.
        /// </summary>
        [SerializeField]
        bool gameplayMode;

        /// <summary>
        /// Null means no panel has been chosen; Update does nothing while it is null. UpdateWeapon
        /// and UpdateArmor reset it to null and then use null to mean that no earlier status
        /// applied.
        /// </summary>
        EquipmentLoadoutTileStatus currentStatus;
        /// <summary>
        /// Upgrade finish time, compared with PlayFabStore.UtcNow by GetCountdown. Until an item
        /// with a positive Timestamp is loaded it holds default(DateTime), which gives a negative
        /// countdown.
        /// </summary>
        DateTime timestamp = new DateTime();
        /// <summary>
        /// Trial end time, used the same way by GetTrialCountdown.
        /// </summary>
        DateTime trialTimestamp = new DateTime();
        /// <summary>
        /// Stays -1 until the first OnUpdate, and Refrash does nothing while it is negative.
        /// </summary>
        int currentLoadout = -1;
        /// <summary>
        /// Cap on UpgradeLevel when an upgrade finishes. It is set to the item's Upgrade.Count each
        /// time a weapon or non-tournament armor item is loaded.
        /// </summary>
        int maxLevel = 100;
        /// <summary>
        /// In gameplayMode, remembers the last primary ID that differed from both Melee and
        /// Grenade. For example, once 7 is stored, a later PrimaryWeaponID equal to Melee 3 shows
        /// gun 7 instead.
        /// </summary>
        int lastPrimaryWeaponID = -1;

        RarityView rarityView;
        /// <summary>
        /// Raised by Refrash after a reload; EquipmentLoadoutUpdater subscribes to it while
        /// enabled.
        /// </summary>
        public Action OnUpdateCharacterNeeded;

        /// <summary>
        /// Refers to the element stored in PlayerSettings (a Weapons entry or an Items value).
        /// Changes made in Update therefore appear when the whole collection is serialized and
        /// saved.
        /// </summary>
        BaseItemState baseState;
        /// <summary>
        /// List&lt;GunInitSettings&gt; for weapon tiles, CustomizationSet for armor tiles; the
        /// update methods cast it, so a mismatched object throws.
        /// </summary>
        object currentData;

        [Serializable]
        public class EquipmentLoadoutTileStatus
        {
            [SerializeField]
            public GameObject statusObject;

            [SerializeField]
            public Text upgradeLevelText;

            [SerializeField]
            public Text countdownText;
        }

        /// <summary>
        /// Replays the last OnUpdate with setPrevios and removeCached set. The slot then goes back
        /// to its previous item and that item's customization cache entry is dropped before
        /// listeners rebuild the character.
        /// </summary>
        void Refrash()
        {
            if (currentLoadout >= 0 && currentData != null)
            {
                OnUpdate(currentData, currentLoadout, true, true);
                if (OnUpdateCharacterNeeded != null)
                {
                    OnUpdateCharacterNeeded();
                }
            }
        }

        /// <summary>
        /// The ID returned by UpdateWeapon or UpdateArmor is the one removed from the cache, taken
        /// after any previous-item restore. A result of -1 or an empty string means no cache
        /// removal.
        /// </summary>
        public void OnUpdate(object data, int curLoadout, bool setPrevios = false, bool removeCached = false)
        {
            currentLoadout = curLoadout;
            currentData = data;

            switch (type)
            {
                case Type.PrimaryWeapon:
                case Type.MeleeWeapon:
                    var id = UpdateWeapon(data, curLoadout, setPrevios);
                    if (removeCached && id >= 0)
                    {
                        EquipmentCustomizationController.RemoveCachedGunById(id, type == Type.PrimaryWeapon);
                    }
                    break;
                case Type.BodyArmor:
                case Type.LegsArmor:
                    var itemUid = UpdateArmor(data, curLoadout, setPrevios);
                    if (removeCached && !string.IsNullOrEmpty(itemUid))
                    {
                        EquipmentCustomizationController.RemoveCachedItemById(itemUid);
                    }
                    break;
            }
        }

        /// <summary>
        /// EquipmentLoadoutUpdater compares this string to choose which data object to pass.
        /// </summary>
        public string MainType
        {
            get
            {
                if (type == Type.PrimaryWeapon || type == Type.MeleeWeapon)
                {
                    return "Weapon";
                }

                if (type == Type.BodyArmor || type == Type.LegsArmor)
                {
                    return "Armor";
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Remaining upgrade time, true only while strictly positive. For example, with timestamp
        /// 12:00:30 and UtcNow 12:00:00 the span is 30 s and the result is true; at 12:00:30 it is
        /// false.
        /// </summary>
        bool GetCountdown(out TimeSpan timeSpan)
        {
            timeSpan = timestamp.Subtract(DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.UtcNow);
            return timeSpan.TotalSeconds > 0;
        }

        bool GetTrialCountdown(out TimeSpan timeSpan)
        {
            timeSpan = trialTimestamp.Subtract(DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.UtcNow);
            return timeSpan.TotalSeconds > 0;
        }

        void Awake()
        {
            // Optional child; every use is null-checked.
            rarityView = GetComponentInChildren<RarityView>();
        }

        void Update()
        {
            if (currentStatus == null)
            {
                return;
            }

            // Only the upgrading and trial panels tick; the default and ready panels need no
            // per-frame work.
            if (currentStatus.Equals(upgradingStatus))
            {
                TimeSpan timeSpan;
                if (GetCountdown(out timeSpan))
                {
                    // TimeSpan.Hours is the 0–23 hour part, so whole days are not in the text.
                    currentStatus.countdownText.text = bl_UtilityHelper.GetTimeFormat(timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
                }
                else
                {
                    // While the local clock says the upgrade has expired, the panel shows zero and
                    // asks GetTime for server time each frame. The callback checks the countdown
                    // again against that time.
                    currentStatus.countdownText.text = bl_UtilityHelper.GetTimeFormat(0, 0, 0);

                    DontDestroyMonoSingleton<PlayFabManager>.Instance.GetTime(() =>
                    {
                        // The Timestamp > 0 guard applies the finish only once, because it is
                        // cleared right away even if several GetTime callbacks arrive.
                        if (!GetCountdown(out timeSpan) && baseState.Timestamp > 0)
                        {
                            baseState.Timestamp = 0;
                            ++baseState.UpgradeLevel;
                            // The level is incremented first and then capped. For example, with
                            // maxLevel 5, level 4 becomes 5, and level 5 becomes 6 and is then
                            // clamped back to 5.
                            baseState.UpgradeLevel = Mathf.Min(baseState.UpgradeLevel, maxLevel);
                            baseState.CanAccelerateForFree = true;
                            if (defaultStatus != null && defaultStatus.upgradeLevelText != null)
                            {
                                defaultStatus.upgradeLevelText.text = baseState.UpgradeLevel.ToString();
                            }

                            var setting = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
                            // A finished weapon upgrade also resets MasteryScore to 0. The whole
                            // Weapons list is saved under "Weapons"; armor saves the Items
                            // collection under "Items".
                            if (baseState is WeaponState)
                            {
                                ((WeaponState)baseState).MasteryScore = 0;
                                DontDestroyMonoSingleton<PlayFabManager>.Instance.SetUserData("Weapons", JsonConvert.SerializeObject(setting.Weapons), true);
                            }
                            else
                            {
                                DontDestroyMonoSingleton<PlayFabManager>.Instance.SetUserData("Items", JsonConvert.SerializeObject(setting.Items), true);
                            }

                            // Returning to the default panel stops this branch from running again
                            // on later frames.
                            SwitchStatus(defaultStatus, false);
                        }
                    });
                }
            }
            else if (currentStatus.Equals(trialStatus))
            {
                TimeSpan timeSpan;
                if (GetTrialCountdown(out timeSpan))
                {
                    currentStatus.countdownText.text = bl_UtilityHelper.GetTimeFormat(timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
                }
                else
                {
                    currentStatus.countdownText.text = bl_UtilityHelper.GetTimeFormat(0, 0, 0);

                    // In gameplayMode an expired trial stays on the trial panel showing zero.
                    if(!gameplayMode)
                    {
                        DontDestroyMonoSingleton<PlayFabManager>.Instance.GetTime(() =>
                        {
                            if (!GetTrialCountdown(out timeSpan) && baseState.TrialTimestamp > 0)
                            {
                                // Clears the trial and saves the item list. It then calls Refrash,
                                // which restores the slot's previous item into the loadout.
                                // Loadouts are saved after Refrash so that the restored slot is
                                // what gets stored.
                                baseState.TrialTimestamp = 0f;

                                PlayerSettingsData setting = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
                                if (baseState is WeaponState)
                                {
                                    DontDestroyMonoSingleton<PlayFabManager>.Instance.SetUserData("Weapons", JsonConvert.SerializeObject(setting.Weapons), false);
                                }
                                else
                                {
                                    DontDestroyMonoSingleton<PlayFabManager>.Instance.SetUserData("Items", JsonConvert.SerializeObject(setting.Items), false);
                                }

                                Refrash();

                                DontDestroyMonoSingleton<PlayFabManager>.Instance.SetUserData("Loadouts", JsonConvert.SerializeObject(setting.Loadouts), true);
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when status is null or the tile is inactive in the hierarchy, and
        /// currentStatus keeps its value. Branches are picked by reference, since
        /// EquipmentLoadoutTileStatus does not override Equals and each serialized field is its own
        /// instance.
        /// </summary>
        void SwitchStatus(EquipmentLoadoutTileStatus status, bool hideStatus)
        {
            if (gameObject == null || status == null || !gameObject.activeInHierarchy)
            {
                return;
            }

            if (status.Equals(defaultStatus))
            {
                currentStatus = defaultStatus;
                currentStatus.statusObject.SetActive(true);
                if (readyStatus.statusObject != null)
                {
                    readyStatus.statusObject.SetActive(false);
                }
                if (!gameplayMode)
                {
                    upgradingStatus.statusObject.SetActive(false);
                }
                trialStatus.statusObject.SetActive(false);
            }
            else if (status.Equals(readyStatus))
            {
                currentStatus = readyStatus;
                currentStatus.statusObject.SetActive(true);
                defaultStatus.statusObject.SetActive(false);
                upgradingStatus.statusObject.SetActive(false);
                trialStatus.statusObject.SetActive(false);
            }
            else if (status.Equals(upgradingStatus))
            {
                currentStatus = upgradingStatus;
                currentStatus.statusObject.SetActive(true);
                defaultStatus.statusObject.SetActive(false);
                if (readyStatus.statusObject != null)
                {
                    readyStatus.statusObject.SetActive(false);
                }
                trialStatus.statusObject.SetActive(false);
            }
            else if (status.Equals(trialStatus))
            {
                currentStatus = trialStatus;
                currentStatus.statusObject.SetActive(true);
                defaultStatus.statusObject.SetActive(false);
                if (readyStatus.statusObject != null)
                {
                    readyStatus.statusObject.SetActive(false);
                }
                if(!gameplayMode)
                {
                    upgradingStatus.statusObject.SetActive(false);
                }
            }

            // Overrides the activation above. When hideStatus is true, even the chosen panel is
            // hidden while currentStatus still points at it, so later text updates still go to it.
            currentStatus.statusObject.SetActive(!hideStatus);
        }

        /// <summary>
        /// Returns the shown gun's ID, or -1 when the manager, player settings, gun definition or
        /// weapon state is missing. curLoadout must be a valid index into Loadouts.
        /// </summary>
        int UpdateWeapon(object data, int curLoadout, bool setPrevios)
        {
            var plrManager = DontDestroyMonoSingleton<PlayFabManager>.Instance;
            if (plrManager == null)
            {
                return -1;
            }

            var playerSettings = plrManager.PlayerSettings;
            if (playerSettings == null)
            {
                return -1;
            }

            var loadoutData = playerSettings.Loadouts[curLoadout];
            // Writes the previous primary or melee ID back into the loadout held by player
            // settings, but only when the stored previous ID is not negative.
            if (setPrevios)
            {
                if (type == Type.PrimaryWeapon && loadoutData.PreviosPrimaryWeaponID >= 0)
                {
                    loadoutData.PrimaryWeaponID = loadoutData.PreviosPrimaryWeaponID;
                }
                else if (loadoutData.PreviosMelee >= 0)
                {
                    loadoutData.Melee = loadoutData.PreviosMelee;
                }
            }

            var gunID = type == Type.PrimaryWeapon ? loadoutData.PrimaryWeaponID : loadoutData.Melee;
            // In gameplayMode a primary slot that holds the melee or grenade ID shows the
            // remembered primary gun instead; outside gameplayMode the slot value is used as is.
            if (gameplayMode && type == Type.PrimaryWeapon)
            {
                if (loadoutData.PrimaryWeaponID != loadoutData.Melee && loadoutData.PrimaryWeaponID != loadoutData.Grenade)
                {
                    lastPrimaryWeaponID = loadoutData.PrimaryWeaponID;
                }
                else if (lastPrimaryWeaponID >= 0)
                {
                    gunID = lastPrimaryWeaponID;
                }
            }

            var list = (List<GunInitSettings>)data;
            var settings = list.Find(g => g.GunID == gunID);
            var weaponState = playerSettings.Weapons.Find(g => g.GunID == gunID);
            if (settings == null || weaponState == null)
            {
                return -1;
            }
            baseState = weaponState;

            // With 5 upgrade entries, levels run from 0 to 5 and a finished upgrade never goes
            // past 5.
            maxLevel = settings.Upgrade.Count;
            if (rarityView != null)
            {
                rarityView.UpdateView(settings.Rarity);
            }

            // Tournament mode skips the badge and the trial, upgrading and ready checks, and hides
            // the default panel.
            var tournamentMode = playerSettings.Tournament.TournamentMode;
            // Later SwitchStatus calls replace earlier ones, so a running upgrade wins over a
            // trial. Ready and default apply only when nothing has been chosen yet.
            currentStatus = null;

            if (!tournamentMode)
            {
                var characters = Customization.CharacterData.Characters;

                // The character is the first whose Uid appears in the loadout's CustomizationSet.
                var character = characters.Find(c => loadoutData.CustomizationSet.Contains(c.Uid));
                if (character != null && notification != null && notificationCount != null)
                {
                    // Builds the pool of guns for the badge from this character and every other
                    // character with the same UniverseName, skipping GunIDs already present. For
                    // example, 1,2 plus a sibling's 2,3 gives 1,2,3.
                    var guns = new List<CustomizationCharacter.Weapon.WeaponItem>();
                    guns.AddRange(type == Type.PrimaryWeapon ? character.PrimaryWeapon.Items : character.Melee.Items);

                    var characterCount = characters.Count;
                    for (int i = 0; i < characterCount; ++i)
                    {
                        var localChar = characters[i];
                        if (localChar.Uid != character.Uid && localChar.UniverseName == character.UniverseName)
                        {
                            if (type == Type.PrimaryWeapon)
                            {
                                guns.AddRange(localChar.PrimaryWeapon.Items.FindAll(x => guns.Find(y => y.GunID == x.GunID) == null));
                            }
                            else
                            {
                                guns.AddRange(localChar.Melee.Items.FindAll(x => guns.Find(y => y.GunID == x.GunID) == null));
                            }
                        }
                    }

                    // Counts owned weapons in the pool that are just unlocked, or have enough
                    // blueprints but are not assembled. It also counts assembled or blueprint-free
                    // weapons with no running or pending upgrade whose next level is affordable.
                    // Pack items must also be in the store inventory.
                    int upgardeGunsCount = 0;
                    foreach (WeaponState st in playerSettings.Weapons)
                    {
                        var item = guns.Find(g => g.GunID == st.GunID);
                        if (item != null)
                        {
                            var itemSt = list.Find(g => g.GunID == item.GunID);
                            if (st.JustUnlocked)
                            {
                                upgardeGunsCount++;
                            }
                            else if (itemSt.BlueprintsNeeded > 0 && st.Blueprints >= itemSt.BlueprintsNeeded && !st.Assembled)
                            {
                                upgardeGunsCount++;
                            }
                            else if (st.Assembled || itemSt.BlueprintsNeeded == 0)
                            {
                                if (st.Timestamp == 0 && !st.WaitingForUpgrade)
                                {
                                    // Upgrade[n] describes level n+1. For example, UpgradeLevel 2
                                    // needs Upgrade[2], so Count must be at least 3; at the top
                                    // level nothing is counted.
                                    int level = st.UpgradeLevel + 1;
                                    if (level > 0 && itemSt.Upgrade.Count >= level)
                                    {
                                        var upgardeInfo = itemSt.Upgrade[level - 1];
                                        if (playerSettings.Progress.WeaponKits >= upgardeInfo.WeaponKits && playerSettings.Progress.Parts >= upgardeInfo.Parts && upgardeInfo.MasteryScore <= st.MasteryScore)
                                        {
                                            if (itemSt.InPack)
                                            {
                                                if (DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.HasItemInInventoty(itemSt.ItemID))
                                                {
                                                    upgardeGunsCount++;
                                                }
                                            }
                                            else
                                            {
                                                upgardeGunsCount++;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // The badge state and analytics signal are refreshed on every update that
                    // reaches this point, so the signal can fire again on each refresh while the
                    // count stays positive.
                    var active = upgardeGunsCount > 0;
                    notification.SetActive(active);
                    if (active)
                    {
                        if (type == Type.PrimaryWeapon)
                        {
                            DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackNewSignalWeapon();
                        }
                        else if (type == Type.MeleeWeapon)
                        {
                            DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackNewSignalMeleeWeapon();
                        }
                    }

                    notificationCount.text = upgardeGunsCount.ToString();
                }

                if (weaponState.TrialTimestamp > 0)
                {
                    // The stored numeric TrialTimestamp is turned into a DateTime for
                    // GetTrialCountdown and the per-frame countdown.
                    trialTimestamp = bl_UtilityHelper.GetDateTime(weaponState.TrialTimestamp);
                    TimeSpan timeSpan;
                    if (gameplayMode || GetTrialCountdown(out timeSpan))
                    {
                        SwitchStatus(trialStatus, false);
                    }
                }

                if (!gameplayMode)
                {
                    if (weaponState.Timestamp > 0)
                    {
                        timestamp = bl_UtilityHelper.GetDateTime(weaponState.Timestamp);
                        TimeSpan timeSpan;
                        if (GetCountdown(out timeSpan))
                        {
                            // Items with no upgrade entries keep upgradingStatus as current but
                            // hidden.
                            SwitchStatus(upgradingStatus, settings.Upgrade.Count == 0);
                        }
                    }

                    // The same affordability rule as the badge, but for the equipped weapon only,
                    // with no blueprint, assembly or pack check.
                    if (currentStatus == null)
                    {
                        int level = weaponState.UpgradeLevel + 1;
                        if (level > 0 && settings.Upgrade.Count >= level)
                        {
                            var upgardeInfo = settings.Upgrade[level - 1];
                            if (playerSettings.Progress.WeaponKits >= upgardeInfo.WeaponKits && playerSettings.Progress.Parts >= upgardeInfo.Parts && upgardeInfo.MasteryScore <= weaponState.MasteryScore)
                            {
                                SwitchStatus(readyStatus, settings.Upgrade.Count == 0);
                            }
                        }
                    }
                }
            }

            if (currentStatus == null)
            {
                // Default is the fallback when no other status applies. It is hidden when the item
                // has no upgrade levels or in tournament mode.
                SwitchStatus(defaultStatus, settings.Upgrade.Count == 0 || tournamentMode);
            }

            // The trial panel shows the maximum level, not the owned one. For example, with 5
            // entries and owned level 2, it shows 5.
            if (currentStatus.Equals(trialStatus))
            {
                currentStatus.upgradeLevelText.text = settings.Upgrade.Count.ToString();
            }
            else
            {
                currentStatus.upgradeLevelText.text = weaponState.UpgradeLevel.ToString();
            }
            if (itemName != null)
            {
                itemName.text = MonoSingleton<CytaVan.Core.Localization>.Instance.GetValueByKey(settings.GunName).ToUpper();
            }
            previewIcon.sprite = WeaponFactory.GetPreviewGunSprite(settings.PreviewIcon);

            // Used by OnUpdate to remove this gun from the customization cache.
            return settings.GunID;
        }

        /// <summary>
        /// Returns the ArmorSet uid for the slot (after any restore) whenever player settings
        /// exist. The tile is only redrawn when that uid has a state in Items, CharacterData is
        /// set, and a character and a matching part item are found.
        /// </summary>
        string UpdateArmor(object data, int curLoadout, bool setPrevios)
        {
            var plrManager = DontDestroyMonoSingleton<PlayFabManager>.Instance;
            if (plrManager == null)
            {
                return string.Empty;
            }

            var playerSettings = plrManager.PlayerSettings;
            if (playerSettings == null)
            {
                return string.Empty;
            }

            var loadoutData = playerSettings.Loadouts[curLoadout];

            string key = type.ToString();
            // Restores the previous armor uid into the loadout only when PreviosArmorSet has an
            // entry for this slot.
            if (setPrevios && loadoutData.PreviosArmorSet.ContainsKey(key))
            {
                loadoutData.ArmorSet[key] = loadoutData.PreviosArmorSet[key];
            }

            var armorUid = loadoutData.ArmorSet[key];
            if (playerSettings.Items.ContainsKey(armorUid) && Customization.CharacterData != null)
            {
                var itemState = playerSettings.Items[armorUid];
                baseState = itemState;

                var curSet = (CustomizationSet)data;
                var characters = Customization.CharacterData.Characters;

                // Unlike weapons, the character comes from the passed set's ActiveItems, not from
                // the loadout's CustomizationSet.
                var character = characters.Find(c => curSet.ActiveItems.Contains(c.Uid));

                if (character != null)
                {
                    var bodyPart = type == Type.BodyArmor ? character.BodyArmor : character.LegsArmor;
                    var item = bodyPart.Items.Find(bpItem => bpItem.Uid == armorUid);

                    if (item != null)
                    {
                        if (rarityView != null)
                        {
                            rarityView.UpdateView(item.Rarity);
                        }

                        currentStatus = null;
                        var tournamentMode = playerSettings.Tournament.TournamentMode;

                        if (!tournamentMode)
                        {
                            // Armor shows the trial panel only while the countdown is positive,
                            // also in gameplayMode.
                            if (itemState.TrialTimestamp > 0)
                            {
                                trialTimestamp = bl_UtilityHelper.GetDateTime(itemState.TrialTimestamp);
                                TimeSpan timeSpan;
                                if (GetTrialCountdown(out timeSpan))
                                {
                                    SwitchStatus(trialStatus, false);
                                }
                            }

                            maxLevel = item.Upgrade.Count;
                            if (!gameplayMode)
                            {
                                if (itemState.Timestamp > 0)
                                {
                                    timestamp = bl_UtilityHelper.GetDateTime(itemState.Timestamp);
                                    TimeSpan timeSpan;
                                    if (GetCountdown(out timeSpan))
                                    {
                                        SwitchStatus(upgradingStatus, item.Upgrade.Count == 0);
                                    }
                                }

                                if (currentStatus == null)
                                {
                                    int nextLevel = itemState.UpgradeLevel + 1;
                                    if (nextLevel > 0 && item.Upgrade.Count >= nextLevel)
                                    {
                                        var upgardeInfo = item.Upgrade[nextLevel - 1];
                                        // Armor readiness checks ArmorKits and Parts only; there
                                        // is no mastery requirement.
                                        if (playerSettings.Progress.ArmorKits >= upgardeInfo.ArmorKits && playerSettings.Progress.Parts >= upgardeInfo.Parts)
                                        {
                                            SwitchStatus(readyStatus, item.Upgrade.Count == 0);
                                        }
                                    }
                                }
                            }
                        }

                        if (currentStatus == null)
                        {
                            SwitchStatus(defaultStatus, item.Upgrade.Count == 0 || tournamentMode);
                        }

                        if (currentStatus.Equals(trialStatus))
                        {
                            currentStatus.upgradeLevelText.text = item.Upgrade.Count.ToString();
                        }
                        else
                        {
                            currentStatus.upgradeLevelText.text = itemState.UpgradeLevel.ToString();
                        }

                        if (itemName != null)
                        {
                            itemName.text = MonoSingleton<CytaVan.Core.Localization>.Instance.GetValueByKey(item.Name).ToUpper();
                        }
                        // The icon changes only when PreviewIcon is non-empty. The sprite is
                        // loaded from Resources under the item-images folder with the name passed
                        // through CheckIconFormat.
                        if (!string.IsNullOrEmpty(item.PreviewIcon))
                        {
                            string iconName = bl_UtilityHelper.CheckIconFormat(item.PreviewIcon);
                            previewIcon.sprite = Resources.Load<Sprite>("Textures/GUI/Images_Items/" + iconName);
                        }

                        // The badge is worked out after the status and text, using the same rules
                        // as weapons. Items are matched by Uid, and the pool includes
                        // same-universe parts of this slot's kind.
                        if (!tournamentMode && notification != null && notificationCount != null)
                        {
                            var localItemList = new List<CustomizationCharacter.BodyPart.BodyPartItem>();
                            localItemList.AddRange(bodyPart.Items);

                            var characterCount = characters.Count;
                            for (int i = 0; i < characterCount; ++i)
                            {
                                var localChar = characters[i];
                                if (localChar.Uid != character.Uid && localChar.UniverseName == character.UniverseName)
                                {
                                    if (type == Type.BodyArmor)
                                    {
                                        localItemList.AddRange(localChar.BodyArmor.Items.FindAll(x => localItemList.Find(y => y.Uid == x.Uid) == null));
                                    }
                                    else
                                    {
                                        localItemList.AddRange(localChar.LegsArmor.Items.FindAll(x => localItemList.Find(y => y.Uid == x.Uid) == null));
                                    }
                                }
                            }

                            int upgardeItemsCount = 0;
                            // Items is keyed by item uid, which is matched against the pool and,
                            // for pack items, against the store inventory.
                            foreach (var st in playerSettings.Items)
                            {
                                var armorItem = localItemList.Find(itm => itm.Uid == st.Key);
                                if (armorItem != null)
                                {
                                    if (st.Value.JustUnlocked)
                                    {
                                        upgardeItemsCount++;
                                    }
                                    else if (armorItem.BlueprintsNeeded > 0 && st.Value.Blueprints >= armorItem.BlueprintsNeeded && !st.Value.Assembled)
                                    {
                                        upgardeItemsCount++;
                                    }
                                    else if (st.Value.Assembled || armorItem.BlueprintsNeeded == 0)
                                    {
                                        if (st.Value.Timestamp == 0 && !st.Value.WaitingForUpgrade)
                                        {
                                            int level = st.Value.UpgradeLevel + 1;
                                            if (level > 0 && armorItem.Upgrade.Count >= level)
                                            {
                                                var upgardeInfo = armorItem.Upgrade[level - 1];
                                                if (playerSettings.Progress.ArmorKits >= upgardeInfo.ArmorKits && playerSettings.Progress.Parts >= upgardeInfo.Parts)
                                                {
                                                    if (armorItem.InPack)
                                                    {
                                                        if (DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.HasItemInInventoty(armorItem.Uid))
                                                        {
                                                            upgardeItemsCount++;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        upgardeItemsCount++;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            var active = upgardeItemsCount > 0;
                            notification.SetActive(active);
                            if (active)
                            {
                                if (type == Type.BodyArmor)
                                {
                                    DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackNewSignalArmorChest();
                                }
                                else if (type == Type.LegsArmor)
                                {
                                    DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackNewSignalArmorLeg();
                                }
                            }

                            notificationCount.text = upgardeItemsCount.ToString();
                        }
                    }
                }
            }

            // Returned even when the item state or definition was not found, so OnUpdate can still
            // clear the cache for that uid.
            return armorUid;
        }

        /// <summary>
        /// Records a tap in analytics only while the badge is visible, with a separate event for
        /// each slot type.
        /// </summary>
        public void OnClick()
        {
            if (notification != null && notification.activeInHierarchy)
            {
                if (type == Type.BodyArmor)
                {
                    DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackTapNewSignalArmorChest();
                }
                else if (type == Type.LegsArmor)
                {
                    DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackTapNewSignalArmorLeg();
                }
                else if (type == Type.PrimaryWeapon)
                {
                    DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackTapNewSignalWeapon();
                }
                else if (type == Type.MeleeWeapon)
                {
                    DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackTapNewSignalMeleeWeapon();
                }
            }
        }
    }
}
