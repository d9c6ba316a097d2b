/*
 * Runs the character customization screen: the player previews characters, hair, beard and
 * accessories, then commits the preview into the set named when the screen opened. Enabling the
 * screen copies that committed set into its matching character, fills the universe, character and
 * body-part lists, and caches the loadout's primary and melee weapon under the set's name. Tile
 * clicks edit a shared preview character, which ApplyPreviewSet pushes into the "preview" set and
 * matches against the loadout's weapons. Choose and a completed purchase commit the preview
 * through ApplyChanges, while disabling the screen restores the cached weapons and re-applies the
 * committed set. Three static caches keyed by set name outlive the screen, so weapon and item
 * choices carry over between visits.
 */
using CytaVan.Common.UI;
using CytaVan.Common.Utils;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Plugins.Analytics;
using CytaVan.UI.Menu.Shop;
using EvmeTra.App;
using EvmeTra.Game.Player;
using EvmeTra.UI.Common;
using EvmeTra.UI.Menu.Shop;
using EvmeTra.UI.Popups;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CharacterItem = EvmeTra.UI.Menu.Equipment.CustomizationCharacter.BodyPart.BodyPartItem;
using Type = EvmeTra.UI.Menu.Equipment.CustomizationItem.Type;

namespace EvmeTra.UI.Menu.Equipment
{
    public class EquipmentCustomizationController : UIController<EquipmentCustomizationView>
    {
        /// <summary>
        /// Prefab cloned for every universe, character and body-part tile; its OnItemClick event is
        /// subscribed in _OnEnable and removed in _OnDisable.
        /// </summary>
        [SerializeField] private CustomizationItem CustomizationItem;
        /// <summary>
        /// Supplies the named Sets, CharacterData and CurrentSetName; this class applies a set only
        /// through its Setup and ChangeSet calls.
        /// </summary>
        [SerializeField] private Customization Customization;
		[SerializeField] private TabsController tabsController;
		[SerializeField] private CharacterSwipeForRotation characterSwipeForRotation;

		[Header("Scroll Content")]
        [SerializeField] private Transform BasicsContent;
        [SerializeField] private Transform HairContent;
        [SerializeField] private Transform BeardContent;
        [SerializeField] private Transform AccessoriesContent;
        [SerializeField] private Transform UniverseContent;

        /// <summary>
        /// Given Enable and Disable triggers when a locked universe is picked; the unlocked one is
        /// rebound when an unlocked universe is picked while the character list is hidden.
        /// </summary>
        [SerializeField] private Animator UniverseLocked;
        [SerializeField] private Animator UniverseUnlocked;

        /// <summary>
        /// Character being edited. A character click makes it the very object held in
        /// CharacterData.Characters, so its edits land in that list; ApplyPreviewSet ignores it
        /// while its Uid is empty.
        /// </summary>
        private CustomizationCharacter prevewSet = new CustomizationCharacter();
        /// <summary>
        /// Uid of the character marked ready, set on enable and on Choose in the character tab; it
        /// decides which character tile shows as selected and which data a universe tile carries.
        /// </summary>
        private string readyCharacterUid = string.Empty;
        /// <summary>
        /// One tile per universe icon. _OnEnable clears it and FillContentWithItems only adds
        /// missing icons, so tiles persist across refills within one visit; the count after Add
        /// gives each new tile a DataId starting at 1.
        /// </summary>
        private Dictionary<string, CustomizationItem> universeItems = new Dictionary<string, CustomizationItem>();
        /// <summary>
        /// Icon of the universe whose characters fill the character tab; empty until set from the
        /// committed character or the first visible character.
        /// </summary>
        private string currentUniverse = string.Empty;
        private string currentUniverseName = string.Empty;
        /// <summary>
        /// While true, ApplyPreviewSet returns at once, so the batch updates in _OnEnable and the
        /// character-click branch never apply a half-built preview.
        /// </summary>
        private bool applySetLocked;

        /// <summary>
        /// Static, keyed by set name and shared by every instance across visits: the last primary
        /// weapon ID, the last melee ID, and the last saved state of each character, which a later
        /// click on that character copies back into it.
        /// </summary>
        private static Dictionary<string, int> CacheForPrimaryGun = new Dictionary<string, int>();
        private static Dictionary<string, int> CacheForMelee = new Dictionary<string, int>();
        private static Dictionary<string, CustomizationSet> CacheForSets = new Dictionary<string, CustomizationSet>();

        /// <summary>
        /// Drops one item uid from the active list of each cached set, so the removed item is not
        /// restored the next time its character is clicked.
        /// </summary>
        public static void RemoveCachedItemById(string itemId)
        {
            foreach (KeyValuePair<string, CustomizationSet> item in CacheForSets)
            {
                item.Value.ActiveItems.Remove(itemId);
            }
        }

        /// <summary>
        /// Finds the first set name whose cached weapon equals gunId in the primary or the melee
        /// cache and removes only that entry; returns true only when an entry was removed.
        /// </summary>
        public static bool RemoveCachedGunById(int gunId, bool primary)
        {
            string nameForRemove = string.Empty;
            var cache = primary ? CacheForPrimaryGun : CacheForMelee;
            foreach (KeyValuePair<string, int> item in cache)
            {
                if (item.Value == gunId)
                {
                    nameForRemove = item.Key;
                    break;
                }
            }
            if (!string.IsNullOrEmpty(nameForRemove))
            {
                return cache.Remove(nameForRemove);
            }
            return false;
        }
        
        public string CurrentUniverseName
        {
            get
            {
                return currentUniverseName;
            }
            set
            {
                currentUniverseName = value;
            }
        }

        #region Unity Methods

        protected override void OnStart()
        {
            base.OnStart();
        }
        #endregion

        /// <summary>
        /// Unity's Destroy takes effect at the end of the frame, so the children stay in the
        /// hierarchy until then.
        /// </summary>
        private void DestroyContentChildren(Transform content)
        {
            foreach (Transform child in content)
            {
                Destroy(child.gameObject);
            }
        }

        /// <summary>
        /// Caches the object dst points to on entry under its name, then points dst at a deep copy
        /// of src made by a Json.NET round trip; only members Json.NET serializes survive, and the
        /// caller's variable no longer refers to the cached object.
        /// </summary>
        private void CloneSet(CustomizationSet src, ref CustomizationSet dst)
        {
            CacheForSets[dst.Name] = dst;
            string strSrc = JsonConvert.SerializeObject(src);
            dst = JsonConvert.DeserializeObject<CustomizationSet>(strSrc);
        }

        /// <summary>
        /// True while FillContentWithItems runs; a universe click arriving during that time changes
        /// the universe without rebuilding the character list again.
        /// </summary>
        private bool itemsFilling;
        /// <summary>
        /// Rebuilds one tab's tiles from items. Each tile's DataId is its index i in items, which
        /// OnItemClick later uses to index the matching source list, so items must keep that list's
        /// order; invisible items are skipped but still use up an index.
        /// </summary>
        private void FillContentWithItems(Transform content, Type type, List<CustomizationDataItem> items)
        {
            if (content == null)
            {
                return;
            }

            itemsFilling = true;
            // Universe tiles are wiped only when none are tracked, which keeps the dictionary and
            // the tiles under UniverseContent in step.
            if (type == Type.Basics && UniverseContent != null)
            {
                if (universeItems.Count == 0)
                {
                    DestroyContentChildren(UniverseContent);
                }
            }
            DestroyContentChildren(content);

            for (int i = 0; i < items.Count; ++i)
            {
                CustomizationDataItem item = items[i];
                if (!item.Visible)
                {
                    continue;
                }
                CustomizationItem itemController = null;
                switch (type)
                {
                    case Type.Basics:
                        // The first visible character fixes the universe when none is chosen yet.
                        if (currentUniverse == string.Empty)
                        {
                            currentUniverse = item.UniverseIcon;
                        }

                        if (UniverseContent != null)
                        {
                            // A new icon gets a tile carrying this character's data; its DataId is
                            // the count after Add, so the first icon gets 1 and the second 2.
                            if (!universeItems.ContainsKey(item.UniverseIcon))
                            {
                                CustomizationItem universeItem = Instantiate<CustomizationItem>(CustomizationItem, UniverseContent);
                                universeItems.Add(item.UniverseIcon, universeItem);
                                universeItem.UpdateView(item, Type.Universe, universeItems.Count, ref OnBasicsReadyChanged, item.Uid == readyCharacterUid, 1);
                            }
                            else
                            {
                                // A known icon keeps its DataId; its view is refreshed with the
                                // active character, and its data switches to the ready character
                                // so a universe click reselects that one.
                                CustomizationItem cachedItem = universeItems[item.UniverseIcon];
                                if (item.IsActive)
                                {
                                    cachedItem.UpdateView(item, Type.Universe, cachedItem.DataId, ref OnBasicsReadyChanged, item.Uid == readyCharacterUid, 1);
                                }
                                if (item.Uid == readyCharacterUid)
                                {
                                    cachedItem.DataItem = item;
                                }
                            }
                        }

                        // Only characters of the current universe get a tile, and its selected
                        // state follows readyCharacterUid rather than IsActive.
                        if (currentUniverse == item.UniverseIcon)
                        {
                            itemController = Instantiate<CustomizationItem>(CustomizationItem, content);
                            itemController.UpdateView(item, type, i, ref OnBasicsReadyChanged, item.Uid == readyCharacterUid, -1);
                        }
                        break;
                    // Body-part tiles show as selected when their item is active.
                    case Type.Hair:
                        itemController = Instantiate<CustomizationItem>(CustomizationItem, content);
                        itemController.UpdateView(item, type, i, ref OnHairReadyChanged, item.IsActive, -1);
                        break;
                    case Type.Beard:
                        itemController = Instantiate<CustomizationItem>(CustomizationItem, content);
                        itemController.UpdateView(item, type, i, ref OnBeardReadyChanged, item.IsActive, -1);
                        break;
                    case Type.Accessories:
                        itemController = Instantiate<CustomizationItem>(CustomizationItem, content);
                        itemController.UpdateView(item, type, i, ref OnAccessoriesReadyChanged, item.IsActive, -1);
                        break;
                }
            }

            // Locked universes not reached through any character get a tile whose blank data item
            // carries just the icon, never selected; this runs after the loop, so unlocked icons
            // keep the lower DataIds.
            if (type == Type.Basics && UniverseContent != null)
            {
                foreach (string locked in Customization.CharacterData.LockedUniverses)
                {
                    if (!universeItems.ContainsKey(locked))
                    {
                        CustomizationItem universeItem = Instantiate<CustomizationItem>(CustomizationItem, UniverseContent);
                        universeItems.Add(locked, universeItem);
                        CustomizationDataItem dataItem = new CustomizationDataItem();
                        dataItem.UniverseIcon = locked;
                        universeItem.UpdateView(dataItem, Type.Universe, universeItems.Count, ref OnBasicsReadyChanged, false, 0);
                    }
                }
            }
            itemsFilling = false;
        }

        /// <summary>
        /// Pushes prevewSet into the "preview" set and fits the current loadout's weapons to it
        /// before showing it with Setup. Each weapon falls back to the character's first one when
        /// it is not in the character's list, then is switched back to the character's cached
        /// weapon when that weapon is in the list.
        /// </summary>
        private void ApplyPreviewSet()
        {
            if (applySetLocked || prevewSet.Uid == string.Empty)
            {
                return;
            }
            
            // Stored even when player settings are missing, so the preview set reflects the latest
            // edit.
            if (!Customization.Sets.ContainsKey("preview"))
            {
                Customization.Sets.Add("preview", prevewSet);
            }
            else
            {
                Customization.Sets["preview"] = prevewSet;
            }

            PlayerSettingsData settingsData = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
            if (settingsData == null)
            {
                return;
            }
            PlayerSettingsData.LoadoutData loadoutData = settingsData.Loadouts[View.EquipmentLoadoutController.CurrentLoadout];

            CustomizationCharacter.Weapon.WeaponItem firstGun = prevewSet.PrimaryWeapon.Items.Find(i => i.GunID == loadoutData.PrimaryWeaponID);
            bool gunChanged = false;
            if (firstGun == null)
            {
                // Items[0] requires the character to list at least one primary weapon; the same
                // holds for melee below.
                loadoutData.PrimaryWeaponID = prevewSet.PrimaryWeapon.Items[0].GunID;
                gunChanged = true;
            }
            else
            {
                // A weapon the character can use is remembered as its choice before the cache
                // check below, so that check finds no difference.
                CacheForPrimaryGun[prevewSet.Name] = loadoutData.PrimaryWeaponID;
            }

            CustomizationCharacter.Weapon.WeaponItem firstMelee = prevewSet.Melee.Items.Find(i => i.GunID == loadoutData.Melee);
            if (firstMelee == null)
            {
                loadoutData.Melee = prevewSet.Melee.Items[0].GunID;
                gunChanged = true;
            }

            int lastGunID = -1;
            // Example: character A cached weapon 5; switching to B, whose list lacks 5, set B's
            // first weapon; switching back sets A's first weapon above, and this restores 5
            // because A lists it.
            if (CacheForPrimaryGun.TryGetValue(prevewSet.Name, out lastGunID) && loadoutData.PrimaryWeaponID != lastGunID)
            {
                firstGun = prevewSet.PrimaryWeapon.Items.Find(i => i.GunID == lastGunID);
                if (firstGun != null)
                {
                    loadoutData.PrimaryWeaponID = lastGunID;
                    gunChanged = true;
                }
            }

            // Unlike the primary path, melee is cached in the else branch, which also covers a set
            // with no cached melee yet.
            int lastMelee = -1;
            if (CacheForMelee.TryGetValue(prevewSet.Name, out lastMelee) && loadoutData.Melee != lastMelee)
            {
                firstMelee = prevewSet.Melee.Items.Find(i => i.GunID == lastMelee);
                if (firstMelee != null)
                {
                    loadoutData.Melee = lastMelee;
                    gunChanged = true;
                }
            }
            else
            {
                CacheForMelee[prevewSet.Name] = loadoutData.Melee;
            }

            // TakeWeapon runs only when an ID changed, so tone and body-part edits don't re-equip.
            Customization.Setup("preview", true, false, false);
            if (gunChanged)
            {
                View.EquipmentLoadoutController.TakeWeapon(Customization);
            }
        }

        /// <summary>
        /// Adds the clicked uid to the preview's active list and makes it the single active entry
        /// in items; uids of entries that were active before are removed from the list, while other
        /// listed uids stay.
        /// </summary>
        private void ToggleActive(CustomizationDataItem item, List<CustomizationDataItem> items)
        {
            if (!prevewSet.ActiveItems.Contains(item.Uid))
            {
                prevewSet.ActiveItems.Add(item.Uid);
            }
            foreach (CustomizationDataItem listItem in items)
            {
                bool wasActive = listItem.IsActive;
                listItem.IsActive = item.Uid == listItem.Uid;
                if (!listItem.IsActive && wasActive)
                {
                    prevewSet.ActiveItems.Remove(listItem.Uid);
                }
            }
        }

        /// <summary>
        /// Takes the first active uid containing tag plus "Armor"; if the player has a state for
        /// it, every active skin uid for that tag is replaced by the state's SkinUid, or just
        /// removed when SkinUid is empty. Without settings or such armor nothing changes.
        /// </summary>
        private void CheckSkin(string tag)
        {
            PlayerSettingsData settingsData = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
            if (settingsData != null)
            {
                string currentArmorUid = prevewSet.ActiveItems.Find(x => x.Contains(tag + "Armor"));
                ItemState currentArmorState = null;
                if (!string.IsNullOrEmpty(currentArmorUid) && settingsData.Items.TryGetValue(currentArmorUid, out currentArmorState))
                {
                    prevewSet.ActiveItems.RemoveAll(x => x.Contains("::" + tag + "Skin::"));
                    if (!string.IsNullOrEmpty(currentArmorState.SkinUid))
                    {
                        prevewSet.ActiveItems.Add(currentArmorState.SkinUid);
                    }
                }
            }
        }

        /// <summary>
        /// Handles a click on any tile by its type: a character rebuilds the preview from that
        /// character, a universe swaps the character list, and a body part toggles one item in the
        /// preview.
        /// </summary>
        private void OnItemClick(CustomizationItem sender)
        {
            if (sender.TypeOfItem == Type.Basics)
            {
                List<CustomizationCharacter> characters = Customization.CharacterData.Characters;
                // DataId indexes the full character list, matching the index FillContentWithItems
                // gave the tile.
                if (characters.Count > sender.DataId)
                {
                    prevewSet = characters[sender.DataId];
                    CustomizationSet lastSet = null;
                    // A character edited earlier gets its last saved state back, then the default
                    // body and legs armor if none is active.
                    if (CacheForSets.TryGetValue(prevewSet.Name, out lastSet))
                    {
                        lastSet.CopyTo(prevewSet);
                        CheckArmorSetItem("BodyArmor", prevewSet.BodyArmor.Items.Count > 0 ? prevewSet.BodyArmor.Items[0].Uid : string.Empty);
                        CheckArmorSetItem("LegsArmor", prevewSet.LegsArmor.Items.Count > 0 ? prevewSet.LegsArmor.Items[0].Uid : string.Empty);
                    }
                    CheckSkin("Body");
                    CheckSkin("Legs");

                    // Derives each body-part item's IsActive from the active uids, so the refilled
                    // tabs show the restored state.
                    FindAndSetActiveItem(prevewSet.Hair, prevewSet);
                    FindAndSetActiveItem(prevewSet.Beard, prevewSet);
                    FindAndSetActiveItem(prevewSet.Accessories, prevewSet);
                    FindAndSetActiveItem(prevewSet.BodyArmor, prevewSet);
                    FindAndSetActiveItem(prevewSet.LegsArmor, prevewSet);
                    ToggleActive(prevewSet, characters.ConvertAll(x => (CustomizationDataItem)x));

                    // Hair, beard and accessory delegates are cleared before their tabs are
                    // rebuilt; the character delegate stays because the character tiles are not
                    // rebuilt here.
                    applySetLocked = true;
                    ResetOnReadyChangedEvents(true);
                    FillContentWithItems(HairContent, Type.Hair, prevewSet.Hair.ToBaseItems());
                    FillContentWithItems(AccessoriesContent, Type.Accessories, prevewSet.Accessories.ToBaseItems());
                    FillContentWithItems(BeardContent, Type.Beard, prevewSet.Beard.ToBaseItems());

                    applySetLocked = false;
                    // Applied once after the lock is released; the sliders are then moved with
                    // tone write-back suppressed.
                    ApplyPreviewSet();
                    SetHairToneSliderValue(prevewSet.HairColorFactor);
                    SetBeardToneSliderValue(prevewSet.BeardColorFactor);
                    
                    // The weapon animation plays only when the character stage is visible, and a
                    // locked universe hides that stage.
                    if (CharacterObject.transform.parent.gameObject.activeSelf)
                    {
                        View.EquipmentLoadoutController.PresentGunAnimation(Customization);
                    }
                    SwitchBottomButtons(sender);
                }
            }
            else if (sender.TypeOfItem == Type.Universe)
            {
                // A click on the current universe does nothing.
                if (currentUniverse != sender.DataItem.UniverseIcon)
                {
                    currentUniverse = sender.DataItem.UniverseIcon;
                    List<CustomizationCharacter> characters = Customization.CharacterData.Characters;
                    foreach (CustomizationCharacter c in characters)
                    {
                        // Marks as active the character whose data the universe tile carries; a
                        // locked-universe tile carries blank data.
                        c.IsActive = sender.DataItem.Uid == c.Uid;
                    }

                    if (!itemsFilling)
                    {
                        FillContentWithItems(BasicsContent, Type.Basics, Customization.CharacterData.Characters.ConvertAll<CustomizationDataItem>(x => x));
                    }
                    // A normalized vertical position of 1 scrolls the list to its top.
                    ScrollRect scroll = BasicsContent.parent.GetComponent<ScrollRect>();
                    if (scroll != null)
                    {
                        scroll.verticalNormalizedPosition = 1f;
                    }
                    SwitchBottomButtons(sender);

                    // The character stage is hidden while a locked universe is shown.
                    CharacterObject.transform.parent.gameObject.SetActive(!sender.Locked);
                    if (sender.Locked)
                    {
                        UniverseLocked.SetTrigger("Enable");
                        UniverseUnlocked.SetTrigger("Disable");
                    }
                    else if (!BasicsContent.gameObject.activeInHierarchy)
                    {
                        UniverseUnlocked.Rebind();
                        UniverseLocked.SetTrigger("Disable");
                    }
                }
            }
            else
            {
                // Other tiles edit one body part; an unhandled type only logs, and a DataId out of
                // range is ignored.
                CustomizationCharacter.BodyPart bodyPart = null;
                switch (sender.TypeOfItem)
                {
                    case Type.Hair:
                        bodyPart = prevewSet.Hair;
                        break;
                    case Type.Beard:
                        bodyPart = prevewSet.Beard;
                        break;
                    case Type.Accessories:
                        bodyPart = prevewSet.Accessories;
                        break;
                    default:
                        Debug.LogWarning("EquipmentCustomizationController.OnItemClick unhandled item " + sender.TypeOfItem.ToString());
                        break;
                }
                if (bodyPart != null && bodyPart.Items.Count > sender.DataId)
                {
                    CharacterItem item = bodyPart.Items[sender.DataId];
                    ToggleActive(item, bodyPart.ToBaseItems());
                    
                    // The item's tattoos and objects are merged into the preview before it is
                    // applied.
                    prevewSet.Tattoos.Merge(item.Tattoos);
                    prevewSet.Objects.Merge(item.Objects);
                    ApplyPreviewSet();
                    SwitchBottomButtons(sender);
                }
            }
        }

        /// <summary>
        /// Marks items active when their uid is in lastSet's active list; if none matches, the
        /// first item is marked active in memory only, without adding it to the list. Several items
        /// can end up active.
        /// </summary>
        private void FindAndSetActiveItem(CustomizationCharacter.BodyPart bodyPart, CustomizationSet lastSet)
        {
            bool activeFound = false;
            foreach (CharacterItem item in bodyPart.Items)
            {
                item.IsActive = lastSet.ActiveItems.Contains(item.Uid);
                if (item.IsActive)
                {
                    activeFound = true;
                }
            }
            if (!activeFound && bodyPart.Items.Count > 0)
            {
                bodyPart.Items[0].IsActive = true;
            }
        }

        /// <summary>
        /// When a tab opens, its first ready tile in hierarchy order becomes active again, so the
        /// tab starts on the committed choice rather than on a leftover preview.
        /// </summary>
        private void OnTabToggleStarted(Transform tab)
        {
            CustomizationItem readyItem = FindReadyItem(tab);
            if (readyItem != null && !readyItem.IsActive)
            {
                readyItem.DataItem.IsActive = true;
                readyItem.ToggleSelected();
            }
        }

        /// <summary>
        /// When the tab switch ends, the active tile is clicked again so the preview matches what
        /// the tab shows.
        /// </summary>
        private void OnTabToggleEnded(Transform tab)
        {
            CustomizationItem activeItem = FindActiveItem(tab);
            if (activeItem != null)
            {
                OnItemClick(activeItem);
            }
        }

        /// <summary>
        /// Character model on the home screen, reached through the loadout and home views; its
        /// parent is the stage this class shows and hides.
        /// </summary>
        private GameObject CharacterObject
        {
            get
            {
                return View.EquipmentLoadoutController.View.HomeController.View.CharacterMain;
            }
        }

        /// <summary>
        /// Name of the committed set at enable time; Choose writes into Sets under this key, while
        /// the stored set's Name becomes that of the chosen character.
        /// </summary>
        private string lastSetName;
        protected override void _OnEnable()
        {
            base._OnEnable();
            View.OnBtnBackClickEvent += OnBackBtn;
            View.OnBtnChooseClickEvent += OnChooseBtn;
            View.OnBtnGetNowClickEvent += OnGetNowBtn;
            View.OnBtnPacksClickEvent += OnPacksBtn;
            View.OnBtnCratesClickEvent += OnCratesBtn;
            CustomizationItem.OnItemClick += OnItemClick;
            DontDestroyMonoSingleton<AppController>.Instance.Model.Wallet.OnBuyEvent += OnBuyPack;
            tabsController.OnTabToggleStarted += OnTabToggleStarted;
            tabsController.OnTabToggleEnded += OnTabToggleEnded;
            View.OnBtnUnlockClickEvent += OnUnlockBtn;
            View.OnBtnMoreInfoClickEvent += OnMoreInfoBtn;

            // Hidden while this screen is open and shown again in _OnDisable.
            View.NotificationPanel.gameObject.SetActive(false);
            GameObject characterMain = CharacterObject;
            if (characterMain != null)
            {
                characterMain.transform.parent.gameObject.SetActive(true);
                PreviewCharacterPositionSwitcher switcher = characterMain.transform.root.GetComponent<PreviewCharacterPositionSwitcher>();
                // The swipe rotation targets the model returned by the position switcher.
                characterSwipeForRotation.Character = switcher.Switch("CharacterCustomization").transform;
            }

            lastSetName = Customization.CurrentSetName;
            if (Customization.CharacterData != null)
            {
                currentUniverse = string.Empty;
                universeItems.Clear();

                applySetLocked = true;
                List<CustomizationCharacter> characters = Customization.CharacterData.Characters;
                CustomizationCharacter activeSet = null;
                // Sets must contain lastSetName and player settings must be loaded here, or the
                // lookups below throw.
                CustomizationSet lastSet = Customization.Sets[lastSetName];

                PlayerSettingsData loadoutData = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
                PlayerSettingsData.LoadoutData loadout = loadoutData.Loadouts[View.EquipmentLoadoutController.CurrentLoadout];

                // Current weapons are cached under the committed set so _OnDisable can restore
                // them after previews change the loadout.
                CacheForPrimaryGun[lastSet.Name] = loadout.PrimaryWeaponID;
                CacheForMelee[lastSet.Name] = loadout.Melee;

                foreach (CustomizationCharacter character in characters)
                {
                    // The committed character is the one whose Uid equals the set's Name; it
                    // receives the set's items, tones, gender and animation group, and its
                    // universe becomes the current one.
                    character.IsActive = lastSet.Name == character.Uid;
                    if (character.IsActive)
                    {
                        activeSet = character;
                        currentUniverse = activeSet.UniverseIcon;
                        // A new list, so later preview edits don't change the set's list.
                        activeSet.ActiveItems = new List<string>(lastSet.ActiveItems);
                        activeSet.HairColorFactor = lastSet.HairColorFactor;
                        SetHairToneSliderValue(lastSet.HairColorFactor);
                        activeSet.BeardColorFactor = lastSet.BeardColorFactor;
                        SetBeardToneSliderValue(lastSet.BeardColorFactor);
                        activeSet.IsFemaleGender = lastSet.IsFemaleGender;
                        activeSet.AnimControllerGroup = lastSet.AnimControllerGroup;
                    }
                }
                // Without a match the first character is selected.
                if (activeSet == null && characters.Count > 0)
                {
                    activeSet = characters[0];
                    activeSet.IsActive = true;
                }

                if (activeSet != null)
                {
                    readyCharacterUid = activeSet.Uid;
                    activeSet.Objects.Merge(lastSet.Objects);
                    activeSet.Tattoos.Merge(lastSet.Tattoos);

                    // If none of the character's accessories is active, the first one is added to
                    // the committed set itself and the character's list is recopied, so the
                    // accessory tab starts with a selection.
                    CharacterItem item = activeSet.Accessories.Items.Find(x => lastSet.ActiveItems.Contains(x.Uid));
                    if (item == null && activeSet.Accessories.Items.Count > 0)
                    {
                        lastSet.ActiveItems.Add(activeSet.Accessories.Items[0].Uid);
                        activeSet.ActiveItems = new List<string>(lastSet.ActiveItems);
                    }
                    // The character object itself is cached, so a later click on it restores this
                    // state.
                    CacheForSets[activeSet.Name] = activeSet;
                }
                applySetLocked = false;

                FillContentWithItems(BasicsContent, Type.Basics, characters.ConvertAll<CustomizationDataItem>(x => x));
            }
            // Opens the first tab each time the screen is shown.
            tabsController.ToggleFirst();
        }

        /// <summary>
        /// Undoes _OnEnable's subscriptions and, when the singletons still exist, puts the
        /// committed set and its cached weapons back on the model.
        /// </summary>
        protected override void _OnDisable()
        {
            base._OnDisable();
            View.OnBtnBackClickEvent -= OnBackBtn;
            View.OnBtnChooseClickEvent -= OnChooseBtn;
            View.OnBtnGetNowClickEvent -= OnGetNowBtn;
            View.OnBtnPacksClickEvent -= OnPacksBtn;
            View.OnBtnCratesClickEvent -= OnCratesBtn;
            View.OnBtnUnlockClickEvent -= OnUnlockBtn;
            View.OnBtnMoreInfoClickEvent -= OnMoreInfoBtn;
            CustomizationItem.OnItemClick -= OnItemClick;
            // The singleton may already be gone during shutdown, so it is checked before
            // unsubscribing.
            if (DontDestroyMonoSingleton<AppController>.IsAlive)
            {
                DontDestroyMonoSingleton<AppController>.Instance.Model.Wallet.OnBuyEvent -= OnBuyPack;
            }
            View.NotificationPanel.gameObject.SetActive(true);

            if (DontDestroyMonoSingleton<PlayFabManager>.IsAlive && Customization != null)
            {
                // Called before the tab handlers are removed below, so the first tab's toggle
                // callbacks still reach this controller.
                tabsController.ToggleFirst();
                PlayerSettingsData settingsData = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
                if (settingsData != null)
                {
                    PlayerSettingsData.LoadoutData loadoutData = settingsData.Loadouts[View.EquipmentLoadoutController.CurrentLoadout];
                    bl_GunManager gunManager = Customization.GetComponent<bl_GunManager>();
                    CustomizationSet set = Customization.Sets[lastSetName];

                    int lastGunID = -1;
                    // Weapons changed by previews are hidden and replaced by the ones cached at
                    // enable or at the last Choose.
                    if (CacheForPrimaryGun.TryGetValue(set.Name, out lastGunID) && loadoutData.PrimaryWeaponID != lastGunID)
                    {
                        if (gunManager != null)
                        {
                            gunManager.HideGun(loadoutData.PrimaryWeaponID);
                        }
                        loadoutData.PrimaryWeaponID = lastGunID;
                    }

                    int lastMelee = -1;
                    if (CacheForMelee.TryGetValue(set.Name, out lastMelee) && loadoutData.Melee != lastMelee)
                    {
                        if (gunManager != null)
                        {
                            gunManager.HideGun(loadoutData.Melee);
                        }
                        loadoutData.Melee = lastMelee;
                    }
                }
                // Re-applies the committed set in place of the preview.
                Customization.Setup(lastSetName, false, false, false);
            }
            tabsController.OnTabToggleStarted -= OnTabToggleStarted;
            tabsController.OnTabToggleEnded -= OnTabToggleEnded;

            // Drops every ready delegate, the character one included.
            ResetOnReadyChangedEvents();
        }

        /// <summary>
        /// Clears the delegates passed by reference to tiles in FillContentWithItems; skipBasics
        /// keeps the character delegate when only the body-part tabs are rebuilt.
        /// </summary>
        private void ResetOnReadyChangedEvents(bool skipBasics = false)
        {
            if (!skipBasics)
            {
                OnBasicsReadyChanged = null;
            }
            OnHairReadyChanged = null;
            OnBeardReadyChanged = null;
            OnAccessoriesReadyChanged = null;
        }

        /// <summary>
        /// Passed by ref to tiles so the callee can change these fields directly; OnChooseBtn
        /// invokes the one that belongs to the visible tab.
        /// </summary>
        private Action<CustomizationItem> OnBasicsReadyChanged;

        private Action<CustomizationItem> OnHairReadyChanged;

        private Action<CustomizationItem> OnBeardReadyChanged;

        private Action<CustomizationItem> OnAccessoriesReadyChanged;

        /// <summary>
        /// Cleared while code moves a tone slider, so ApplyToneImmediatly doesn't write that value
        /// into the committed set.
        /// </summary>
        private bool applyToneImmediatly = true;

        /// <summary>
        /// The slider value is the factor times 100: a factor of 0.42 sets the slider to 42.
        /// </summary>
        private void SetHairToneSliderValue(float value)
        {
            applyToneImmediatly = false;
            View.HairSlider.value = value * 100f;
            applyToneImmediatly = true;
        }

        private void SetBeardToneSliderValue(float value)
        {
            applyToneImmediatly = false;
            View.BeardSlider.value = value * 100f;
            applyToneImmediatly = true;
        }

        /// <summary>
        /// Writes the preview's tone into the committed set right away, without waiting for Choose,
        /// unless the flag is cleared or no set name is known.
        /// </summary>
        private void ApplyToneImmediatly(bool hair, bool beard)
        {
            if (applyToneImmediatly && !string.IsNullOrEmpty(lastSetName))
            {
                CustomizationSet lastSet = Customization.Sets[lastSetName];
                if (hair)
                {
                    lastSet.HairColorFactor = prevewSet.HairColorFactor;
                }
                if (beard)
                {
                    lastSet.BeardColorFactor = prevewSet.BeardColorFactor;
                }
            }
        }

        /// <summary>
        /// Reads the slider back as a factor, 42 giving 0.42, shows the resulting color as hex,
        /// reapplies the preview, then stores the tone in the committed set.
        /// </summary>
        public void OnHairToneValueChanged()
        {
            if (DontDestroyMonoSingleton<PlayFabManager>.IsAlive)
            {
                prevewSet.HairColorFactor = View.HairSlider.value / 100f;
                if (View.HairSliderText != null)
                {
                    View.HairSliderText.text = bl_ColorHelper.ColorToHex(Customization.GetHairColor(prevewSet.HairColorFactor)) + " .";
                }
                ApplyPreviewSet();
                ApplyToneImmediatly(true, false);
            }
        }

        /// <summary>
        /// Same flow as the hair handler, for the beard slider.
        /// </summary>
        public void OnBeardToneValueChanged()
        {
            if (DontDestroyMonoSingleton<PlayFabManager>.IsAlive)
            {
                prevewSet.BeardColorFactor = View.BeardSlider.value / 100f;
                if (View.BeardSliderText != null)
                {
                    View.BeardSliderText.text = bl_ColorHelper.ColorToHex(Customization.GetBeardColor(prevewSet.BeardColorFactor)) + " .";
                }
                ApplyPreviewSet();
                ApplyToneImmediatly(false, true);
            }
        }

        /// <summary>
        /// Picks the bottom buttons for one tile from ownership, price, pack membership, lock state
        /// and ready state; returns early when the screen is inactive or settings aren't loaded.
        /// </summary>
        private void SwitchBottomButtons(CustomizationItem item)
        {
            if (!gameObject.activeInHierarchy)
            {
                return;
            }
            PlayerSettingsData settingsData = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
            if (settingsData == null)
            {
                return;
            }
            // Characters are looked up by ItemId and other tiles by Uid; OnGetNowBtn and
            // OnPacksBtn use the same rule.
            string itemId = item.DataItem.Uid;
            if (item.DataItem is CustomizationCharacter)
            {
                itemId = ((CustomizationCharacter)item.DataItem).ItemId;
            }
            // Owned when the saved state is marked paid or the store inventory holds the item.
            bool paid = false;
            if (settingsData.Items.ContainsKey(itemId))
            {
                paid = settingsData.Items[itemId].Paid;
            }
            if (!paid && DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.HasItemInInventoty(itemId))
            {
                paid = true;
            }

            // Credits win when priced above zero, otherwise gold is used: Credits 0 with Golds 500
            // picks gold.
            string currencyType = PlayerCurrencyType.Golds;
            if (item.DataItem.VirtualCurrencyPrices.ContainsKey(PlayerCurrencyType.Credits) && item.DataItem.VirtualCurrencyPrices[PlayerCurrencyType.Credits] > 0)
            {
                currencyType = PlayerCurrencyType.Credits;
            }

            if (!item.Locked)
            {
                View.btnLocked.SetActive(false);
                View.btnMoreInfo.SetActive(false);

                // A free or owned unlocked tile offers packs if it belongs to one and isn't owned,
                // else Ready or Choose by its ready state. Example: unowned with Golds 500 takes
                // the else branch and shows a gold Get Now at 500.
                if (paid || !item.DataItem.VirtualCurrencyPrices.ContainsKey(currencyType) || item.DataItem.VirtualCurrencyPrices[currencyType] == 0)
                {
                    View.btnGetNow.SetActive(false);
                    View.btnGetNowCredits.SetActive(false);
                    bool cratesActive = item.DataItem.InPack && !paid;
                    View.btnPacks.SetActive(cratesActive);
                    if (cratesActive)
                    {
                        View.btnReady.SetActive(false);
                        View.btnChoose.SetActive(false);
                    }
                    else
                    {
                        View.btnReady.SetActive(item.Ready);
                        View.btnChoose.SetActive(!item.Ready);
                    }
                }
                else
                {
                    View.GetNowPrice.text = item.DataItem.VirtualCurrencyPrices[currencyType].ToString();
                    View.GetNowCreditsPrice.text = View.GetNowPrice.text;
                    View.btnGetNow.SetActive(currencyType == PlayerCurrencyType.Golds);
                    View.btnGetNowCredits.SetActive(currencyType == PlayerCurrencyType.Credits);
                    View.btnReady.SetActive(false);
                    View.btnChoose.SetActive(false);
                    View.btnPacks.SetActive(false);
                }
            }
            else
            {
                // A locked tile offers, in this order of preference, packs, a purchase, or the
                // locked button, with more info in its place for universes; Ready and Choose stay
                // hidden.
                if (item.DataItem.InPack && !paid)
                {
                    View.btnPacks.SetActive(true);
                    View.btnLocked.SetActive(false);
                    View.btnMoreInfo.SetActive(false);
                    View.btnGetNow.SetActive(false);
                    View.btnGetNowCredits.SetActive(false);
                }
                else if (item.DataItem.VirtualCurrencyPrices.ContainsKey(currencyType) && item.DataItem.VirtualCurrencyPrices[currencyType] > 0 && !paid)
                {
                    View.btnPacks.SetActive(false);
                    View.btnLocked.SetActive(false);
                    View.btnMoreInfo.SetActive(false);
                    View.GetNowPrice.text = item.DataItem.VirtualCurrencyPrices[currencyType].ToString();
                    View.GetNowCreditsPrice.text = View.GetNowPrice.text;

                    View.btnGetNow.SetActive(currencyType == PlayerCurrencyType.Golds);
                    View.btnGetNowCredits.SetActive(currencyType == PlayerCurrencyType.Credits);
                }
                else
                {
                    View.btnPacks.SetActive(false);
                    View.btnLocked.SetActive(item.TypeOfItem != Type.Universe);
                    View.btnMoreInfo.SetActive(item.TypeOfItem == Type.Universe);
                    View.btnGetNow.SetActive(false);
                    View.btnGetNowCredits.SetActive(false);
                }

                View.btnReady.SetActive(false);
                View.btnChoose.SetActive(false);
            }

            // The crates button is hidden for every tile.
            View.btnCrates.SetActive(false);
        }

        /// <summary>
        /// Returns the first active uid containing key plus "::", adding defaultValue to the active
        /// list when none exists; returns null when nothing is found and no default is given.
        /// </summary>
        private string CheckArmorSetItem(string key, string defaultValue)
        {
            string setUid = prevewSet.ActiveItems.Find(s => s.Contains(key + "::"));
            if (string.IsNullOrEmpty(setUid) && !string.IsNullOrEmpty(defaultValue))
            {
                setUid = defaultValue;
                prevewSet.ActiveItems.Add(setUid);
            }
            return setUid;
        }

        /// <summary>
        /// Records the character's armor for key in the current loadout. PreviosArmorSet is
        /// overwritten only when its entry names an item this character lacks, and a first-seen uid
        /// gets a new ItemState that is sent, with all items, as JSON to user data.
        /// </summary>
        private void ApplyArmorSet(string key, List<CustomizationCharacter.BodyPart.BodyPartItem> items, string defaultValue)
        {
            string setUid = CheckArmorSetItem(key, defaultValue);
            if (!string.IsNullOrEmpty(setUid))
            {
                PlayerSettingsData loadoutData = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
                PlayerSettingsData.LoadoutData loadout = loadoutData.Loadouts[View.EquipmentLoadoutController.CurrentLoadout];
                if (loadout.PreviosArmorSet.ContainsKey(key))
                {
                    string prevUid = loadout.PreviosArmorSet[key];
                    CharacterItem prevItem = items.Find(x => x.Uid == prevUid);
                    if (prevItem == null)
                    {
                        loadout.PreviosArmorSet[key] = setUid;
                    }
                }
                loadout.ArmorSet[key] = setUid;
                if (!loadoutData.Items.ContainsKey(setUid))
                {
                    ItemState state = new ItemState(key);
                    loadoutData.Items.Add(setUid, state);
                    DontDestroyMonoSingleton<PlayFabManager>.Instance.SetUserData(nameof(PlayerSettingsData.Items), JsonConvert.SerializeObject(loadoutData.Items), false);
                }
            }
        }

        /// <summary>
        /// Commits the preview into the set stored under lastSetName, applies it, and caches the
        /// loadout weapons under the set's new name.
        /// </summary>
        private void ApplyChanges(CustomizationItem activeItem)
        {
            CustomizationSet set = Customization.Sets[lastSetName];

            PlayerSettingsData loadoutData = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
            PlayerSettingsData.LoadoutData loadout = loadoutData.Loadouts[View.EquipmentLoadoutController.CurrentLoadout];
            // On a character commit, the previously committed character's armor is reset to its
            // first body and legs items.
            if (activeItem.TypeOfItem == Type.Basics)
            {
                List<CustomizationCharacter> characters = Customization.CharacterData.Characters;
                foreach (CustomizationCharacter c in characters)
                {
                    if (set.Name == c.Uid)
                    {
                        c.ActiveItems.RemoveAll(x => x.Contains("BodyArmor::") || x.Contains("LegsArmor::"));
                        string btUid = c.BodyArmor.Items.Count > 0 ? c.BodyArmor.Items[0].Uid : string.Empty;
                        if (btUid != string.Empty)
                        {
                            c.ActiveItems.Add(btUid);
                        }
                        string blUid = c.LegsArmor.Items.Count > 0 ? c.LegsArmor.Items[0].Uid : string.Empty;
                        if (blUid != string.Empty)
                        {
                            c.ActiveItems.Add(blUid);
                        }
                        break;
                    }
                }
            }
            ApplyArmorSet("BodyArmor", prevewSet.BodyArmor.Items, prevewSet.BodyArmor.Items.Count > 0 ? prevewSet.BodyArmor.Items[0].Uid : string.Empty);
            ApplyArmorSet("LegsArmor", prevewSet.LegsArmor.Items, prevewSet.LegsArmor.Items.Count > 0 ? prevewSet.LegsArmor.Items[0].Uid : string.Empty);
            // After CloneSet, set is a fresh copy of the preview, while the cache holds the set
            // object it replaced.
            CloneSet(prevewSet, ref set);
            Customization.Sets[lastSetName] = set;
            Customization.ChangeSet(lastSetName, false);

            // Keyed by the cloned set's Name, which is what _OnDisable reads back.
            CacheForPrimaryGun[set.Name] = loadout.PrimaryWeaponID;
            CacheForMelee[set.Name] = loadout.Melee;

            if (activeItem.Locked)
            {
                activeItem.Locked = false;
            }
        }

        /// <summary>
        /// GetComponentsInChildren skips inactive objects by default, so hidden tiles are never
        /// returned; the first match in hierarchy order wins. FindActiveItem below works the same
        /// way.
        /// </summary>
        private CustomizationItem FindReadyItem(Transform content)
        {
            CustomizationItem[] items = content.GetComponentsInChildren<CustomizationItem>();
            foreach (CustomizationItem item in items)
            {
                if (item.Ready)
                {
                    return item;
                }
            }
            return null;
        }

        private CustomizationItem FindActiveItem(Transform content)
        {
            CustomizationItem[] items = content.GetComponentsInChildren<CustomizationItem>();
            foreach (CustomizationItem item in items)
            {
                if (item.IsActive)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Takes the active tile of the visible tab and that tab's ready delegate, checking hair,
        /// beard and accessories, then characters as the fallback; both are needed, otherwise only
        /// a warning is logged.
        /// </summary>
        private void OnChooseBtn()
        {
            CustomizationItem activeItem = null;
            Action<CustomizationItem> onReadyChanged = null;
            if (HairContent.gameObject.activeInHierarchy)
            {
                activeItem = FindActiveItem(HairContent);
                onReadyChanged = OnHairReadyChanged;
            }
            else if (BeardContent.gameObject.activeInHierarchy)
            {
                activeItem = FindActiveItem(BeardContent);
                onReadyChanged = OnBeardReadyChanged;
            }
            else if (AccessoriesContent.gameObject.activeInHierarchy)
            {
                activeItem = FindActiveItem(AccessoriesContent);
                onReadyChanged = OnAccessoriesReadyChanged;
            }
            else
            {
                activeItem = FindActiveItem(BasicsContent);
                onReadyChanged = OnBasicsReadyChanged;
                if (activeItem != null)
                {
                    // The chosen character becomes the ready one for later refills and universe
                    // tiles.
                    readyCharacterUid = activeItem.DataItem.Uid;
                }
            }
            if (activeItem != null && onReadyChanged != null)
            {
                // The delegate runs before ApplyChanges commits the preview and before the buttons
                // are refreshed.
                onReadyChanged(activeItem);
                ApplyChanges(activeItem);
                SwitchBottomButtons(activeItem);

                DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackCharacterChanged();
            }
            else
            {
                string log = "EquipmentCustomizationController.OnChooseBtn()";
                if (activeItem == null)
                {
                    log += " activeItem is null!";
                }
                if (onReadyChanged == null)
                {
                    log += " onReadyChanged is null!";
                }
                Debug.LogWarning(log);
            }
        }

        /// <summary>
        /// Same tab order as OnChooseBtn, without the delegate.
        /// </summary>
        private CustomizationItem GetActiveItem()
        {
            CustomizationItem activeItem = null;
            if (HairContent.gameObject.activeInHierarchy)
            {
                activeItem = FindActiveItem(HairContent);
            }
            else if (BeardContent.gameObject.activeInHierarchy)
            {
                activeItem = FindActiveItem(BeardContent);
            }
            else if (AccessoriesContent.gameObject.activeInHierarchy)
            {
                activeItem = FindActiveItem(AccessoriesContent);
            }
            else
            {
                activeItem = FindActiveItem(BasicsContent);
            }
            return activeItem;
        }

        /// <summary>
        /// Buys the visible tab's active tile in the currency SwitchBottomButtons showed, or opens
        /// the not-enough-currency popup with the shortfall.
        /// </summary>
        private void OnGetNowBtn()
        {
            CustomizationItem activeItem = GetActiveItem();
            if (activeItem != null)
            {
                PlayerSettingsData settings = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
                string currencyType = PlayerCurrencyType.Golds;
                if (activeItem.DataItem.VirtualCurrencyPrices.ContainsKey(PlayerCurrencyType.Credits) && activeItem.DataItem.VirtualCurrencyPrices[PlayerCurrencyType.Credits] > 0)
                {
                    currencyType = PlayerCurrencyType.Credits;
                }
                // The price is truncated to int and must exist for the chosen currency.
                int price = (int)activeItem.DataItem.VirtualCurrencyPrices[currencyType];
                if (settings.Currency[currencyType] < price)
                {
                    PopupNotEnoughCurrencyView notEnough = DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupNotEnoughCurrencyView>();
                    if (notEnough != null)
                    {
                        if (currencyType == PlayerCurrencyType.Credits)
                        {
                            notEnough.CurCurrencyType = CurrencyType.Credits;
                        }
                        else
                        {
                            notEnough.CurCurrencyType = CurrencyType.Gold;
                        }
                        // Example: a price of 500 with 320 owned shows 180.
                        notEnough.Show(price - (int)settings.Currency[currencyType]);
                    }
                    else
                    {
                        Debug.LogWarning("OnGetNowBtn() can't get PopupNotEnoughCurrencyView");
                    }
                }
                else
                {
                    string itemUid = activeItem.DataItem.Uid;
                    if (activeItem.DataItem is CustomizationCharacter)
                    {
                        itemUid = ((CustomizationCharacter)(activeItem.DataItem)).ItemId;
                    }
                    // The success callback refreshes the buttons and runs Choose, so a purchase
                    // also commits the item.
                    DontDestroyMonoSingleton<PlayFabManager>.Instance.BuyItem(itemUid, currencyType, price,
                    delegate ()
                    {
                        SwitchBottomButtons(activeItem);
                        OnChooseBtn();
                    }, null);
                }
            }
            else
            {
                Debug.LogWarning("EquipmentCustomizationController.OnGetNowBtn() activeItem is null");
            }
        }

        /// <summary>
        /// Toggling the object reruns _OnDisable and _OnEnable, rebuilding the screen from the
        /// committed set after a pack purchase.
        /// </summary>
        private void OnBuyPack()
        {
            gameObject.SetActive(false);
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Opens the pack info popup for the first pack whose items include the active tile's store
        /// id.
        /// </summary>
        private void OnPacksBtn()
        {
            CustomizationItem activeItem = GetActiveItem();
            MainSceneConnection sceneConnection = transform.root.GetComponent<MainSceneConnection>();
            if (sceneConnection != null && activeItem != null)
            {
                MainSaleController mainSaleController = sceneConnection._menuHUDController.View.ShopController.View.PacksController.View.MainSaleController;
                MainSaleView mainSaleView = mainSaleController.View;
                // Requests sale data when no pack controllers exist yet.
                if (mainSaleView.MainSaleItemControllers.Count == 0)
                {
                    mainSaleController.GetLoadedDataNoParamTrnament();
                }
                PopupPackInfoView popupPackInfo = mainSaleView.PopupPackInfo;
                if (popupPackInfo != null)
                {
                    string itemId = activeItem.DataItem.Uid;
                    if (activeItem.DataItem is CustomizationCharacter)
                    {
                        itemId = ((CustomizationCharacter)(activeItem.DataItem)).ItemId;
                    }
                    foreach (KeyValuePair<string, MainSaleItemController> mainSaleItemController in mainSaleView.MainSaleItemControllers)
                    {
                        var itemsType = mainSaleItemController.Value.View.ShopItemsData.itemsType;
                        if (itemsType != null && itemsType.Exists(x => x.itemId == itemId))
                        {
                            popupPackInfo.ShopItemsData = mainSaleItemController.Value.View.ShopItemsData;
                            popupPackInfo.BuyController = mainSaleItemController.Value.View.BuyController;
                            popupPackInfo.BuyController.View.Button = mainSaleView.Button;
                            popupPackInfo.gameObject.SetActive(true);
                            break;
                        }
                    }
                }
            }
        }

        private void OnCratesBtn()
        {
            PopupFindMoreConsumesView popup = DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupFindMoreConsumesView>();
            if (popup != null)
            {
                popup.OnCratesButtonClick(View.gameObject);
            }
        }

        private void OnUnlockBtn()
        {
            Debug.Log("TODO OnUnlockBtn");
        }

        private void OnMoreInfoBtn()
        {
            Debug.Log("TODO OnMoreInfoBtn");
        }

        /// <summary>
        /// Disabling runs _OnDisable at once, restoring weapons and the committed set, before
        /// ChangeSet and the switch back to the loadout screen.
        /// </summary>
        private void OnBackBtn()
        {
            gameObject.SetActive(false);
            Customization.ChangeSet(lastSetName, true);
            View.EquipmentLoadoutController.gameObject.SetActive(true);
        }
    }
}
