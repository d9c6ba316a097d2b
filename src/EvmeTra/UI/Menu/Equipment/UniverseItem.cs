/*
 * Drives one universe entry in the equipment menu, made of a toggle button and a badge counting
 * items that need attention. UpdateView stores the loadout index and selected flag, recounts the
 * badge from PlayFab player settings, then sets the toggle to match. A click records the toggle
 * state, forwards the loadout index and universe name through OnClickEvent, and sends an analytics
 * tap event while the badge shows. The count covers weapons and armor of every character sharing
 * the universe of the loadout's selected character.
 */
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Plugins.Analytics;
using static EvmeTra.Game.Player.Customization;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Equipment
{
    /// <summary>
    /// Represents a collection of customization items 
    /// </summary>
    public class UniverseItem : MonoBehaviour
    {
        /// <summary>
        /// Compared against three fixed names to pick analytics events; exposed by UniverseName
        /// and, for the matching loadout only, by TryGetUniverseName.
        /// </summary>
        [SerializeField]
        private string universeName = string.Empty;
        /// <summary>
        /// UpdateNotification does its badge work only when both this and notificationCount are
        /// assigned.
        /// </summary>
        [SerializeField]
        private GameObject notification;
        [SerializeField]
        private Text notificationCount;
        
        private ToggleButton toggleButton;
        public Action<int, string> OnClickEvent;
        
        /// <summary>
        /// Index into the player's loadouts; it stays 0 until UpdateView sets it.
        /// </summary>
        private int loadoutID;
        private bool selectedItem;

        private void Awake()
        {
            toggleButton = GetComponent<ToggleButton>();
            ToggleSelected();
        }
        
        /// <summary>
        /// Forces IsOn to false, then toggles once when selectedItem is true, so the button ends on
        /// exactly when the item is selected, whatever its prior state; with no ToggleButton it
        /// does nothing and returns false.
        /// </summary>
        private bool ToggleSelected()
        {
            if (toggleButton != null)
            {
                toggleButton.IsOn = false; 
                if (selectedItem)
                {
                    toggleButton.Toggle();
                }                
                return true;
            }
            return false;
        }
        
        private void OnEnable()
        {
            // Paired with OnDisable so each enabled period holds a single subscription, and a
            // re-enabled item does not handle clicks twice.
            toggleButton.OnToggleButtonClick += OnToggleButtonClick;
        }

        private void OnDisable()
        {
            toggleButton.OnToggleButtonClick -= OnToggleButtonClick;
        }
        
        public string TryGetUniverseName(int loadoutId)
        {
            // An empty string means this item was last updated for a different loadout.
            return loadoutId == loadoutID ? universeName : string.Empty;
        }

        public string UniverseName
        {
            get
            {
                return universeName;
            }
        }

        /// <summary>
        /// Method to activate UI view after loadout summary are ready
        /// </summary>
        public void UpdateView(int id, bool ready)
        {
            // loadoutID must be set before UpdateNotification, which looks up the loadout by it,
            // and selectedItem must be set before ToggleSelected reads it.
            loadoutID = id;
            selectedItem = ready;
            UpdateNotification();
            ToggleSelected();
        }

        private void OnToggleButtonClick(bool isOn, GameObject activeObject)
        {
            selectedItem = isOn;
            if (OnClickEvent != null)
            {
                OnClickEvent(loadoutID, universeName);
            }

            // Tap events are sent only while the badge is visible, and only for the three listed
            // universe names.
            if (notification != null && notification.activeInHierarchy)
            {
                if(universeName == "AWESOME")
                {
                   DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackTapNewSignalIPAwesome();
                }
                else if(universeName == "DIVERGENT")
                {
                    DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackTapNewSignalIPDivergent();
                }
                else if(universeName == "ASH_VS_EVIL_DEAD")
                {
                    DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackTapNewSignalIPAsh();
                }
            }
        }

        private void UpdateNotification()
        {
            if (notification != null && notificationCount != null)
            {
                PlayerSettingsData playerData = PlayFabManager.Instance.PlayerSettings;
                // Tournament mode hides the badge and skips counting; the count text keeps its old
                // value.
                if (playerData.Tournament.TournamentMode)
                {
                    notification.SetActive(false);
                    return;
                }

                PlayerSettingsData.LoadoutData playerLoadout = playerData.Loadouts[loadoutID];
                List<CustomizationCharacter> characters = CharacterData.Characters;
                // Takes the first character whose Uid is in the loadout's customization set; if
                // none matches, the badge and text keep their previous state.
                CustomizationCharacter selected = characters.Find(c => playerLoadout.CustomizationSet.Contains(c.Uid));

                if (selected != null)
                {
                    // Seeded with the selected character's own armor and weapons, without removing
                    // duplicates.
                    List<CustomizationCharacter.BodyPart.BodyPartItem> bodyPartArray = new List<CustomizationCharacter.BodyPart.BodyPartItem>();
                    bodyPartArray.AddRange(selected.BodyArmor.Items);
                    bodyPartArray.AddRange(selected.LegsArmor.Items);

                    List<CustomizationCharacter.Weapon.WeaponItem> gunsArray = new List<CustomizationCharacter.Weapon.WeaponItem>();
                    gunsArray.AddRange(selected.PrimaryWeapon.Items);
                    gunsArray.AddRange(selected.Melee.Items);

                    for (int i = 0; i < characters.Count; i++)
                    {
                        CustomizationCharacter character = characters[i];
                        // Other characters of the same universe add only items whose Uid or GunID
                        // is not yet listed, so an item shared between characters counts once;
                        // each FindAll compares against the list as it stood before that batch is
                        // added.
                        if (character.Uid != selected.Uid && character.UniverseName == selected.UniverseName)
                        {
                            bodyPartArray.AddRange(character.BodyArmor.Items.FindAll(x => bodyPartArray.Find(y => y.Uid == x.Uid) == null));
                            bodyPartArray.AddRange(character.LegsArmor.Items.FindAll(x => bodyPartArray.Find(y => y.Uid == x.Uid) == null));

                            gunsArray.AddRange(character.PrimaryWeapon.Items.FindAll(x => gunsArray.Find(y => y.GunID == x.GunID) == null));
                            gunsArray.AddRange(character.Melee.Items.FindAll(x => gunsArray.Find(y => y.GunID == x.GunID) == null));
                        }
                    }

                    int counter = 0;
                    List<GunInitSettings> gunData = new List<GunInitSettings>();
                    // The out parameter replaces the empty list; if it comes back null, gunInit
                    // stays null below and only JustUnlocked weapons can count.
                    if (!PlayFabManager.Instance.TryGetItemInitSettings<GunInitSettings>("Weapon", out gunData))
                    {
                        Debug.LogWarning("UniverseItem.UpdateNotification() can't load gunData");
                    }

                    foreach (WeaponState st in playerData.Weapons)
                    {
                        CustomizationCharacter.Weapon.WeaponItem item = gunsArray.Find(g => g.GunID == st.GunID);
                        if (item == null)
                            continue;

                        GunInitSettings gunInit = gunData != null ? gunData.Find(g => g.GunID == item.GunID) : null;

                        // Newly unlocked weapons count before any settings check, so they count
                        // even without init settings.
                        if (st.JustUnlocked)
                        {
                            counter++;
                            continue;
                        }

                        if (gunInit == null)
                            continue;

                        // Counts a weapon that has enough blueprints but is not yet assembled,
                        // e.g. 10 of 10 needed.
                        if (gunInit.BlueprintsNeeded > 0 && st.Blueprints >= gunInit.BlueprintsNeeded && !st.Assembled)
                        {
                            counter++;
                            continue;
                        }

                        // Items that need no blueprints pass even when unassembled; items that
                        // need blueprints must be assembled before upgrades are checked.
                        if (!st.Assembled && gunInit.BlueprintsNeeded != 0)
                            continue;                      

                        if (st.Timestamp != 0d || st.WaitingForUpgrade)
                            continue;

                        // Upgrade[n-1] holds the cost of level n: at UpgradeLevel 2 with 3
                        // entries, nextLevel 3 reads Upgrade[2]; at UpgradeLevel 3, nextLevel 4
                        // exceeds the count and the weapon is skipped.
                        int nextLevel = st.UpgradeLevel + 1;
                        if (nextLevel <= 0 || nextLevel > gunInit.Upgrade.Count)
                            continue;

                        // A weapon counts as upgradable only if the player holds the weapon kits
                        // and parts for the next level and the weapon's mastery score reaches that
                        // level's requirement.
                        if (playerData.Progress.WeaponKits < gunInit.Upgrade[nextLevel - 1].WeaponKits || playerData.Progress.Parts < gunInit.Upgrade[nextLevel - 1].Parts || gunInit.Upgrade[nextLevel - 1].MasteryScore > st.MasteryScore)
                            continue;

                        // Pack weapons also need their ItemID in the store inventory.
                        if (gunInit.InPack && !PlayFabManager.Instance.PlayFabStore.HasItemInInventoty(gunInit.ItemID))
                            continue;

                        counter++;
                    }
                    // Armor follows the same rules, keyed by Uid in playerData.Items, with
                    // blueprint and upgrade data read from the body part item itself.
                    foreach (KeyValuePair<string, ItemState> st in playerData.Items)
                    {
                        CustomizationCharacter.BodyPart.BodyPartItem item = bodyPartArray.Find(itm => itm.Uid == st.Key);
                        if (item == null)
                            continue;

                        CustomizationCharacter.BodyPart.BodyPartItem gunInit = item;

                        if (st.Value.JustUnlocked)
                        {
                            counter++;
                            continue;
                        }

                        if (gunInit.BlueprintsNeeded > 0 && st.Value.Blueprints >= gunInit.BlueprintsNeeded && !st.Value.Assembled)
                        {
                            counter++;
                            continue;
                        }

                        if (!st.Value.Assembled && gunInit.BlueprintsNeeded != 0)
                            continue;

                        if (st.Value.Timestamp != 0d || st.Value.WaitingForUpgrade)
                            continue;

                        int nextLevel = st.Value.UpgradeLevel + 1;
                        if (nextLevel <= 0 || nextLevel > gunInit.Upgrade.Count)
                            continue;

                        CustomizationCharacter.BodyPart.BodyPartItem.BodyPartItemUpgrade upgrad = gunInit.Upgrade[nextLevel - 1];
                        // Armor upgrades check only armor kits and parts, with no mastery
                        // requirement.
                        if (playerData.Progress.ArmorKits < upgrad.ArmorKits || playerData.Progress.Parts < upgrad.Parts)
                            continue;

                        // The inventory check here uses the item's Uid.
                        if (gunInit.InPack && !PlayFabManager.Instance.PlayFabStore.HasItemInInventoty(gunInit.Uid))
                            continue;

                        counter++;
                    }

                    // The badge shows for any positive count, and a view analytics event is sent
                    // on each such update for the three listed names.
                    bool visibility = counter > 0;
                    notification.SetActive(visibility);
                    if(visibility)
                    {
                        if (universeName == "AWESOME")
                        {
                            DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackNewSignalIPAwesome();
                        }
                        else if (universeName == "DIVERGENT")
                        {
                            DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackNewSignalIPDivergent();
                        }
                        else if (universeName == "ASH_VS_EVIL_DEAD")
                        {
                            DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackNewSignalIPAsh();
                        }
                    }
                    // The count text is written even when it is zero and the badge is hidden.
                    notificationCount.text = counter.ToString();
                }
            }
        }
    }
}
