using CytaVan.Common.Utils.Singleton;
using CytaVan.Common.UI;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EvmeTra.Game.Player;
using CytaVan.UI.Menu.Shop;
using CytaVan.Plugins.Analytics;
using CytaVan.Core;
using EvmeTra.UI.Common;
using CytaVan.Common.Utils.PlayFab;
using UnityEngine.Events;
using EvmeTra.App;
using EvmeTra.UI.Menu.Shop;
using UnityEngine.Serialization;
using EvmeTra.UI.Popups;

namespace EvmeTra.UI.Menu.Equipment.Armor
{
    public class EquipmentArmorController : UIController<EquipmentArmorView>
    {
        /// <summary>
        /// Passed to PreviewCharacterPositionSwitcher.Switch on enable; the transform it returns
        /// becomes the target of characterSwipeForRotation.
        /// </summary>
        [SerializeField]
        private string previewContainerName = "CharacterBodyArmor";
        /// <summary>
        /// Prefab cloned once per listed item by FillContentWithItems.
        /// </summary>
        [SerializeField]
        private CustomizationItem CustomizationItem;
        /// <summary>
        /// Holds Sets and CharacterData; this controller writes the "preview" set while browsing
        /// and the set named by lastSetName when equipping.
        /// </summary>
        [SerializeField]
        private Customization Customization;
        [HeaderAttribute("Scroll Content")]
        [SerializeField]
        private Transform ArmorContent;

        /// <summary>
        /// Chooses the body part (BodyArmor or LegsArmor), the "::BodyArmor::"/"::LegsArmor::" and
        /// skin markers stripped from active item lists, and, as a string, the key into the
        /// loadout's ArmorSet and PreviosArmorSet. Any other value makes GetBodyPart return null,
        /// so _OnEnable lists nothing.
        /// </summary>
        [SerializeField]
        private CustomizationItem.Type type;
        [SerializeField]
        private CharacterSwipeForRotation characterSwipeForRotation;

        [SerializeField]
        private CurrentArmorInfoPanel currentArmorInfoPanel;
        /// <summary>
        /// Optional; placed between the current character's items and other characters' items only
        /// when the second list is not empty.
        /// </summary>
        [SerializeField]
        private GameObject itemSeparator;

        /// <summary>
        /// Name of the customization set in use when the screen was enabled; skins are written into
        /// it and it is set up again on disable.
        /// </summary>
        private string lastSetName;
        /// <summary>
        /// Body part of the cloned current character; its items are the main list and
        /// FindOtherItems excludes their uids from the extra list.
        /// </summary>
        private CustomizationCharacter.BodyPart bodyPart;
        /// <summary>
        /// Last clicked icon; most handlers read it without a null check, so they depend on an item
        /// having been clicked first.
        /// </summary>
        private CustomizationItem activeItem;
        /// <summary>
        /// Working copy shown on the preview model; it is replaced by a fresh clone whenever an
        /// item of a different character is clicked.
        /// </summary>
        private CustomizationCharacter prevewSet = new CustomizationCharacter();
        /// <summary>
        /// Passed by ref into every icon's UpdateView so icons can attach to it; invoked with the
        /// newly equipped icon and cleared on disable because the icons are rebuilt on the next
        /// enable.
        /// </summary>
        private Action<CustomizationItem> OnReadyChanged;
        /// <summary>
        /// Data of the item equipped in this slot; seeded from the IsActive item while filling the
        /// list and replaced by ApplyChanges.
        /// </summary>
        private CustomizationDataItem readyDataItem;
        /// <summary>
        /// Set when a click clears an item's just-unlocked flag outside tournament mode; OnBackBtn
        /// then saves Items, and ApplyChanges clears it because it saves Items itself.
        /// </summary>
        private bool saveStatesNeeded;
        /// <summary>
        /// Loadout primary weapon and melee IDs captured on enable; ApplyPreviewSet may swap them
        /// to fit the previewed character, and _OnDisable puts these values back.
        /// </summary>
        private int lastGunID = 0;
        private int lastMelee = 0;
        /// <summary>
        /// Other-character items from the last fill, kept so OnItemClick can toggle their active
        /// flags too.
        /// </summary>
        private List<CustomizationDataItem> otherItemsList = null;
        /// <summary>
        /// Seconds component last written to the countdown text, so the label is rewritten only
        /// when that component changes.
        /// </summary>
        private int trialLastSeconds = -1;
        /// <summary>
        /// Expiry moment of the shown item's trial, converted from its TrialTimestamp in
        /// SwitchBottomButtons.
        /// </summary>
        private DateTime trialCountdownTime = new DateTime();

        private MainSceneConnection photonConnection;
        private GameOnManager gameOnManager;

        protected override void OnCreate()
        {
            base.OnCreate();

            // The connection and the tournament manager are both taken from the root object of
            // this hierarchy; the tournament manager may be absent, and later code checks it for
            // null.
            photonConnection = transform.root.GetComponent<MainSceneConnection>();
            gameOnManager = photonConnection.GetComponent<GameOnManager>();
        }

        /// <summary>
        /// Ticks once a second after OnTournamentInfoUpdated starts it. Before dateStart it shows
        /// the upcoming badge and time to start; from dateStart up to and including dateEnd it
        /// shows the live badge and time left; after dateEnd it hands over to
        /// OnTournamentInfoUpdated(null). Badges are flipped only when the upcoming badge's state
        /// disagrees, so each tick just rewrites the text. Example: start at 10:00 and now 09:59:30
        /// gives the upcoming badge with a 30-second countdown.
        /// </summary>
        private void GameModeActiveTimer()
        {
            if (gameOnManager != null && gameOnManager.currentTournamentInfo != null)
            {
                var tournInfo = gameOnManager.currentTournamentInfo;
                var curDate = DateTime.Now;

                if (curDate < tournInfo.dateStart)
                {
                    if (!View.gameModeBadgeUpcoming.activeSelf)
                    {
                        View.gameModeBadgeUpcoming.SetActive(true);
                        View.gameModeBadgeLive.SetActive(false);
                    }

                    View.nextEventInTimeText.text = bl_UtilityHelper.GetTimeFormatD(tournInfo.dateStart - curDate);
                }
                else if (curDate <= tournInfo.dateEnd)
                {
                    if (View.gameModeBadgeUpcoming.activeSelf)
                    {
                        View.gameModeBadgeUpcoming.SetActive(false);
                        View.gameModeBadgeLive.SetActive(true);
                    }

                    View.currentEventTimeText.text = bl_UtilityHelper.GetTimeFormatD(tournInfo.dateEnd - curDate);
                }
                else
                {
                    // A null argument cancels this repeating call and switches the button's
                    // children to their inactive state.
                    OnTournamentInfoUpdated(null);
                }
            }
        }

        /// <summary>
        /// Event handler that is also called directly on enable with the current info. Any running
        /// timer is cancelled first so repeated calls never stack invocations. The tournament
        /// counts as active while now is not past dateEnd, which includes the upcoming period; a
        /// null info counts as inactive.
        /// </summary>
        private void OnTournamentInfoUpdated(GameOnManager.TournamentInfo info)
        {
            bool tournActive = false;
            if (IsInvoking(nameof(GameModeActiveTimer)))
            {
                CancelInvoke(nameof(GameModeActiveTimer));
            }

            if (info != null)
            {
                var curDate = DateTime.Now;
                tournActive = curDate <= info.dateEnd;

                if (tournActive)
                {
                    bool upcoming = curDate < info.dateStart;
                    View.gameModeBadgeUpcoming.SetActive(upcoming);
                    View.gameModeBadgeLive.SetActive(!upcoming);

                    // First tick runs immediately, then once per second until cancelled here or in
                    // _OnDisable.
                    InvokeRepeating(nameof(GameModeActiveTimer), 0.0f, 1.0f);
                }
            }
            else
            {
                tournActive = false;
            }

            // Only direct children named "active" or "inactive", compared in lower case, are
            // switched; other children are left as they are.
            for (int i = 0; i < View.btnTournament.transform.childCount; i++)
            {
                var childTransform = View.btnTournament.transform.GetChild(i);
                if (childTransform.name.ToLower() == "inactive")
                {
                    childTransform.gameObject.SetActive(!tournActive);
                }
                else if (childTransform.name.ToLower() == "active")
                {
                    childTransform.gameObject.SetActive(tournActive);
                }
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
        }

        private void DestroyContentChildren(Transform content)
        {
            // Destroy is deferred to the end of the frame, so removing while iterating works, but
            // the old children still exist until that frame ends.
            foreach (Transform child in content)
                Destroy(child.gameObject);
        }

        /// <summary>
        /// Publishes prevewSet as the "preview" set and shows it. If the loadout's primary or melee
        /// weapon is not among the previewed character's items, the loadout is pointed at that
        /// list's first item and the loadout controller re-takes the weapon; _OnDisable undoes
        /// these changes through lastGunID and lastMelee. The [0] lookups require at least one item
        /// in each list.
        /// </summary>
        private void ApplyPreviewSet()
        {
            // Skips work until prevewSet has a character uid.
            if (prevewSet.Uid == string.Empty)
                return;

            var playerSettings = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
            if (playerSettings == null)
                return;

            if (!Customization.Sets.ContainsKey("preview"))
                Customization.Sets.Add("preview", prevewSet);
            else
                Customization.Sets["preview"] = prevewSet;

            var loadout = playerSettings.Loadouts[View.EquipmentLoadoutController.CurrentLoadout];
            var prewWeaponItem = prevewSet.PrimaryWeapon.Items.Find(i => i.GunID == loadout.PrimaryWeaponID);
            bool mustTakeWeapon = false;
            if (prewWeaponItem == null)
            {
                loadout.PrimaryWeaponID = prevewSet.PrimaryWeapon.Items[0].GunID;
                mustTakeWeapon = true;
            }
            var prewMeleeItem = prevewSet.Melee.Items.Find(i => i.GunID == loadout.Melee);
            if (prewMeleeItem == null)
            {
                loadout.Melee = prevewSet.Melee.Items[0].GunID;
                mustTakeWeapon = true;
            }

            // Must follow the dictionary write above so Setup finds the current preview contents.
            Customization.Setup("preview", true);
            if (mustTakeWeapon)
            {
                View.EquipmentLoadoutController.TakeWeapon(Customization);
            }
        }

        /// <summary>
        /// False whenever player settings are not loaded.
        /// </summary>
        private bool IsTournament
        {
            get
            {
                var playerSettings = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
                if (playerSettings != null)
                {
                    return playerSettings.Tournament.TournamentMode;
                }

                return false;
            }
        }

        /// <summary>
        /// Rebuilds the scroll list: own items first, then an optional separator, then other
        /// characters' items marked OtherCharacterItem and never shown active. The index passed to
        /// UpdateView keeps counting across both lists, so with 5 own items the first other item
        /// gets 5; skipped items still use up their index. If settings or store are missing the
        /// list stays empty and readyDataItem stays null.
        /// </summary>
        private void FillContentWithItems(Transform content, CustomizationItem.Type type, List<CustomizationDataItem> items, List<CustomizationDataItem> otherItems)
        {
            DestroyContentChildren(content);

            RectTransform selectedRect = null;

            readyDataItem = null;

            var playerSettings = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
            if (playerSettings == null)
                return;

            var store = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore;
            if (store == null)
                return;

            bool tournMode = playerSettings.Tournament.TournamentMode;

            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];

                bool hasItem = store.HasItemInInventoty(item.Uid);
                // Hidden only when the player does not own it, it is TournamentOnly, and either
                // tournament mode is on or it is VisibleForInventoryOnly. Example: an unowned
                // TournamentOnly item without VisibleForInventoryOnly is listed outside
                // tournaments and hidden inside them.
                if (!hasItem && item.TournamentOnly && (tournMode || item.VisibleForInventoryOnly))
                {
                    continue;
                }

                var newItemIcon = Instantiate(CustomizationItem, content);
                newItemIcon.ArmorController = this;

                // Tournament mode bypasses the level requirement; otherwise the player's level
                // must reach LevelToUnlock. An unowned pack item is never unlockable here, and the
                // flag reaches the icon as 1 or 0.
                var upgradeLevelOK = tournMode || playerSettings.Progress.CurrentLevel >= item.LevelToUnlock;
                if (item.InPack && !hasItem) // Can't buy pack_only item in tournament too because "tournament mode => !hasItem"
                    upgradeLevelOK = false;

                newItemIcon.UpdateView(item, type, i, ref OnReadyChanged, item.IsActive, upgradeLevelOK ? 1 : 0);
                // If several items are active, the last one decides the scroll target and
                // readyDataItem.
                if (item.IsActive)
                {
                    selectedRect = newItemIcon.GetComponent<RectTransform>();
                    readyDataItem = newItemIcon.DataItem;
                }
            }

            // SEP
            otherItemsList = otherItems;
            // The separator depends only on the list size, so it appears even if every other item
            // is then skipped.
            if (otherItems.Count > 0 && itemSeparator != null)
            {
                Instantiate(itemSeparator, content);
            }

            for (int i = 0; i < otherItems.Count; i++)
            {
                var item = otherItems[i];
                bool hasItem = store.HasItemInInventoty(item.Uid);
                if (!hasItem && item.TournamentOnly && (tournMode || item.VisibleForInventoryOnly))
                {
                    continue;
                }

                var newItemIcon = Instantiate(CustomizationItem, content);
                newItemIcon.ArmorController = this;
                newItemIcon.OtherCharacterItem = true;

                var upgradeLevelOK = tournMode || playerSettings.Progress.CurrentLevel >= item.LevelToUnlock;
                if (item.InPack && !hasItem) // Can't buy pack_only item in tournament too because "tournament mode => !hasItem"
                    upgradeLevelOK = false;

                newItemIcon.UpdateView(item, type, items.Count + i, ref OnReadyChanged, false, upgradeLevelOK ? 1 : 0);
            }

            // Scrolls to the equipped item once the icons exist.
            if (selectedRect != null)
                StartCoroutine(View.ScrollTo(selectedRect));
        }

        /// <summary>
        /// Makes the clicked item the only armor entry of this slot in prevewSet: every active uid
        /// containing the slot marker is removed, the clicked uid is added once, and each item in
        /// the list gets IsActive from Equals against the clicked data. Example: a list holding a
        /// hair uid and an old "::BodyArmor::" uid keeps the hair uid and gains the clicked armor
        /// uid.
        /// </summary>
        private void ToggleActive(List<CustomizationDataItem> items)
        {
            var cachedPreview = activeItem.DataItem;
            if (type == CustomizationItem.Type.BodyArmor)
            {
                prevewSet.ActiveItems.RemoveAll(x => x.Contains("::BodyArmor::"));
            }
            else if (type == CustomizationItem.Type.LegsArmor)
            {
                prevewSet.ActiveItems.RemoveAll(x => x.Contains("::LegsArmor::"));
            }

            if (!prevewSet.ActiveItems.Contains(cachedPreview.Uid))
            {
                prevewSet.ActiveItems.Add(cachedPreview.Uid);
            }

            items.ForEach(x =>
            {
                x.IsActive = x.Equals(cachedPreview);
            });
        }

        /// <summary>
        /// Returns null for any type other than BodyArmor or LegsArmor.
        /// </summary>
        private CustomizationCharacter.BodyPart GetBodyPart(CustomizationCharacter character)
        {
            CustomizationCharacter.BodyPart bodyPart = null;
            if (type == CustomizationItem.Type.BodyArmor)
            {
                bodyPart = character.BodyArmor;
            }
            else if (type == CustomizationItem.Type.LegsArmor)
            {
                bodyPart = character.LegsArmor;
            }
            return bodyPart;
        }

        /// <summary>
        /// Shows the "available only for" panel when the clicked item belongs to another character
        /// that has a preview icon. If the label's localization key already equals that character's
        /// DisplayName the image is left as is; otherwise the sprite is loaded from Resources under
        /// the Images_Items folder and the panel appears only if loading succeeds. In every other
        /// case an open panel is hidden.
        /// </summary>
        private void SwitchAvailableOnlyFor()
        {
            bool shown = false;
            if (activeItem.OtherCharacterItem && !string.IsNullOrEmpty(activeItem.DataItem.CharacterUid))
            {
                var characterList = Customization.CharacterData.Characters;
                var otherChar = characterList.Find(x => x.Uid == activeItem.DataItem.CharacterUid);

                if (otherChar != null && !string.IsNullOrEmpty(otherChar.PreviewIcon))
                {
                    var locTextUI = View.AvailableOnlyFor_Text.GetComponent<LocalizationTextUI>();
                    if (locTextUI.LocalizationKey == otherChar.DisplayName)
                    {
                        View.AvailableOnlyFor.SetActive(true);
                        shown = true;
                    }
                    else
                    {
                        var otherCharSprite = Resources.Load<Sprite>("Textures/GUI/Images_Items/" + otherChar.PreviewIcon);
                        if (otherCharSprite != null)
                        {
                            View.AvailableOnlyFor_Image.sprite = otherCharSprite;
                            View.AvailableOnlyFor.SetActive(true);
                            locTextUI.LocalizationKey = otherChar.DisplayName;
                            shown = true;
                        }
                    }
                }
            }

            if (!shown && View.AvailableOnlyFor.activeSelf) View.AvailableOnlyFor.SetActive(false);
        }

        /// <summary>
        /// Handles a click on any icon. Outside tournament mode it clears the icon's just-unlocked
        /// flag and marks Items for saving. Clicking an item of another character replaces
        /// prevewSet with a clone of that character, dropping earlier preview edits. It then marks
        /// the active item in both lists, merges the item's objects into the preview, updates the
        /// info panel and applies the panel's current skin to the preview.
        /// </summary>
        private void OnItemClick(CustomizationItem sender)
        {
            activeItem = sender;

            var tournamentMode = IsTournament;
            if (!tournamentMode && activeItem.ResetJustUnlocked())
            {
                saveStatesNeeded = true;
            }

            if (activeItem.DataItem.CharacterUid != prevewSet.Uid)
            {
                var characterList = Customization.CharacterData.Characters;
                var selChar = characterList.Find(x => x.Uid == activeItem.DataItem.CharacterUid);
                if (selChar != null)
                {
                    prevewSet = CloneCharacter(selChar);
                    // Keeps the character's own uid among its active items, as the clone built on
                    // enable does through the copied set list.
                    if (!prevewSet.ActiveItems.Contains(prevewSet.Uid))
                        prevewSet.ActiveItems.Add(prevewSet.Uid);
                }
            }
            SwitchAvailableOnlyFor();

            // bodyPart still belongs to the character chosen on enable even after prevewSet has
            // switched to another character.
            ToggleActive(bodyPart.ToBaseItems());
            if (otherItemsList != null && otherItemsList.Count > 0)
                ToggleActive(otherItemsList);

            // Merges after the toggles, so the preview carries the clicked item's objects.
            prevewSet.Objects.Merge(activeItem.DataItem.Objects);

            if (View.InfoToggleButton != null)
            {
                View.InfoToggleButton.onClick.Invoke();
            }

            currentArmorInfoPanel.UpdateView(type, (CustomizationCharacter.BodyPart.BodyPartItem)activeItem.DataItem, (CustomizationCharacter.BodyPart.BodyPartItem)readyDataItem);
            // Read after UpdateView so the skin comes from the state the panel has just shown.
            OnSkinPreviewChanged(currentArmorInfoPanel.CurrentState.SkinUid);
        }

        /// <summary>
        /// Reacts to the info panel's refresh: copies its lock and trial availability onto the
        /// clicked icon, refreshes that icon's states and the bottom buttons, and, when asked,
        /// refreshes the trial state of every icon in the list.
        /// </summary>
        private void OnCurrentArmorInfoPanelUpdated(bool updateItems)
        {
            activeItem.Locked = currentArmorInfoPanel.Locked;
            activeItem.UpdateIcons(currentArmorInfoPanel.CanUseTrial);

            // Update current active ready icon
            activeItem.UpdateStates(updateTrialCountDown: true);

            SwitchBottomButtons();

            if (updateItems)
            {
                // Update trial icons for all items in store
                var items = ArmorContent.GetComponentsInChildren<CustomizationItem>();
                foreach (var item in items) item.UpdateStates(updateTrialCountDown: true);
            }
        }

        /// <summary>
        /// Marks each item active when its uid is in the saved set's active list; if none matches,
        /// the first item becomes active, and an empty list is left alone.
        /// </summary>
        private void FindAndSetActiveItem(CustomizationCharacter.BodyPart bodyPart, CustomizationSet lastSet)
        {
            bool activeItemFound = false;

            foreach (var item in bodyPart.Items)
            {
                item.IsActive = lastSet.ActiveItems.Contains(item.Uid);

                if (item.IsActive)
                    activeItemFound = true;
            }

            if (!activeItemFound && bodyPart.Items.Count > 0)
            {
                bodyPart.Items[0].IsActive = true;
            }
        }

        /// <summary>
        /// Deep copy through a Newtonsoft JSON round trip, so edits to the clone never reach the
        /// entries in CharacterData; only members Newtonsoft serializes are carried over.
        /// </summary>
        private CustomizationCharacter CloneCharacter(CustomizationCharacter set)
        {
            // Create a deep clone of our current set
            var sset = JsonConvert.SerializeObject(set);
            var currentSet = JsonConvert.DeserializeObject<CustomizationCharacter>(sset);
            return currentSet;
        }

        /// <summary>
        /// Order matters here: events and tournament state first, then the preview model, then
        /// lastSetName and the weapon IDs are captured before anything can change them, and only
        /// then is the list built from the matching character.
        /// </summary>
        protected override void _OnEnable()
        {
            base._OnEnable();

            DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackArmorItemMenu();

            Customization.OnSkinPreviewChanged += OnSkinPreviewChanged;
            Customization.OnSkinChanged += OnSkinChanged;

            View.OnBtnPacksClickEvent += OnGetInPackBtn;

            View.OnBtnTournamentClickEvent += OnBtnTournamentClick;
            View.OnBtnTournamentInactiveClickEvent += OnBtnTournamentInactiveClick;

            GameOnManager.TournamentInfo tournInfo = null;
            if (gameOnManager != null)
            {
                gameOnManager.OnTournamentInfoUpdated += OnTournamentInfoUpdated;
                tournInfo = gameOnManager.currentTournamentInfo;
            }
            // Called directly so the tournament button reflects the current state even before any
            // update event arrives.
            OnTournamentInfoUpdated(tournInfo);

            View.OnBtnBackClickEvent += OnBackBtn;
            View.OnBtnEquipClickEvent += OnEquipBtn;
            View.OnBtnTrialClickEvent += OnTrialBtn;
            View.OnBtnUnlockClickEvent += OnUnlockBtn;
            View.OnBtnSwitchCharacterClickEvent += OnSwitchCharacterBtn;

            CustomizationItem.OnItemClick += OnItemClick;

            DontDestroyMonoSingleton<AppController>.Instance.Model.Wallet.OnBuyEvent += OnBuyPack;

            currentArmorInfoPanel.OnViewUpdated += OnCurrentArmorInfoPanelUpdated;

            View.NotificationPanel.gameObject.SetActive(false);

            var character = View.EquipmentLoadoutController.View.HomeController.View.CharacterMain;
            if (character != null)
            {
                // Activates the two ancestors of the main character, which _OnDisable deactivates
                // again at the grandparent level.
                character.transform.parent.parent.gameObject.SetActive(true);
                character.transform.parent.gameObject.SetActive(true);
                var switcher = character.transform.root.GetComponent<PreviewCharacterPositionSwitcher>();
                characterSwipeForRotation.Character = switcher.Switch(previewContainerName).transform;
            }

            lastSetName = Customization.CurrentSetName;

            var playerSettings = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
            if (playerSettings != null)
            {
                var loadout = playerSettings.Loadouts[View.EquipmentLoadoutController.CurrentLoadout];
                lastGunID = loadout.PrimaryWeaponID;
                lastMelee = loadout.Melee;
            }

            if (Customization.CharacterData != null)
            {
                var characterList = Customization.CharacterData.Characters;

                CustomizationCharacter curCharacter = null;

                // The indexer throws if Customization has no set named CurrentSetName, so that set
                // must exist.
                var lastSet = Customization.Sets[lastSetName];

                // A character matches when its Uid equals the saved set's Name; every entry's
                // IsActive flag is rewritten, and the match is cloned with the set's active items,
                // colors, gender and animation group. If several match, the last one wins.
                foreach (var characterEntry in characterList)
                {
                    characterEntry.IsActive = lastSet.Name == characterEntry.Uid;
                    if (characterEntry.IsActive)
                    {
                        curCharacter = CloneCharacter(characterEntry);
                        curCharacter.ActiveItems = new List<string>(lastSet.ActiveItems);
                        curCharacter.HairColorFactor = lastSet.HairColorFactor;
                        curCharacter.BeardColorFactor = lastSet.BeardColorFactor;
                        curCharacter.IsFemaleGender = lastSet.IsFemaleGender;
                        curCharacter.AnimControllerGroup = lastSet.AnimControllerGroup;
                    }
                }

                // Falls back to the first character, which does not receive the saved set's
                // colors, gender or animation group, though its objects and tattoos are still
                // merged below.
                if (curCharacter == null && characterList.Count > 0)
                {
                    curCharacter = CloneCharacter(characterList[0]);
                    curCharacter.IsActive = true;
                }

                if (curCharacter != null)
                {
                    bodyPart = GetBodyPart(curCharacter);
                    if (bodyPart != null)
                    {
                        // Works on the clone's body part, so the IsActive flags change only on
                        // cloned items.
                        FindAndSetActiveItem(bodyPart, lastSet);

                        curCharacter.Objects.Merge(lastSet.Objects);
                        curCharacter.Tattoos.Merge(lastSet.Tattoos);

                        prevewSet = curCharacter;


                        // Must run after bodyPart is assigned, since FindOtherItems reads that
                        // field to drop duplicates.
                        var otherItems = FindOtherItems(curCharacter);

                        // Tags own items with the character uid so clicking them matches
                        // prevewSet.Uid and does not replace the preview.
                        bodyPart.Items.ForEach(x => x.CharacterUid = curCharacter.Uid);

                        FillContentWithItems(ArmorContent, type, bodyPart.Items.ConvertAll(x => (CustomizationDataItem)x), otherItems);
                    }
                }
            }
        }

        /// <summary>
        /// Collects this slot's items from every other character in the same universe, skipping
        /// uids already in the current body part or already collected. Example: current items A, B;
        /// second character B, C; third C, D gives C then D.
        /// </summary>
        private List<CustomizationDataItem> FindOtherItems(CustomizationCharacter curCharacter)
        {
            var characterList = Customization.CharacterData.Characters;
            List<CustomizationCharacter.BodyPart.BodyPartItem> otherItems = new List<CustomizationCharacter.BodyPart.BodyPartItem>();
            for (int i = 0; i < characterList.Count; i++)
            {
                var charItem = characterList[i];
                if (charItem.Uid != curCharacter.Uid && charItem.UniverseName == curCharacter.UniverseName)
                {
                    var bp = GetBodyPart(charItem);
                    var bodyPartList = bp.Items.FindAll(x =>
                        bodyPart.Items.Find(y => y.Uid == x.Uid) == null &&
                        otherItems.Find(y => y.Uid == x.Uid) == null
                        );

                    otherItems.AddRange(bodyPartList);
                }
            }
            return otherItems.ConvertAll(x => (CustomizationDataItem)x);
        }

        /// <summary>
        /// Mirrors _OnEnable's subscriptions; the wallet event is removed only while AppController
        /// is still alive. If browsing changed the loadout's weapons, the gun set now is hidden and
        /// the captured ID restored, then the saved set is set up again so the character stops
        /// showing the preview.
        /// </summary>
        protected override void _OnDisable()
        {
            base._OnDisable();

            Customization.OnSkinPreviewChanged -= OnSkinPreviewChanged;
            Customization.OnSkinChanged -= OnSkinChanged;

            View.OnBtnPacksClickEvent -= OnGetInPackBtn;

            View.OnBtnTournamentClickEvent -= OnBtnTournamentClick;
            View.OnBtnTournamentInactiveClickEvent -= OnBtnTournamentInactiveClick;

            if (gameOnManager != null)
            {
                gameOnManager.OnTournamentInfoUpdated -= OnTournamentInfoUpdated;
            }

            if (IsInvoking(nameof(GameModeActiveTimer)))
            {
                CancelInvoke(nameof(GameModeActiveTimer));
            }

            View.OnBtnBackClickEvent -= OnBackBtn;
            View.OnBtnEquipClickEvent -= OnEquipBtn;
            View.OnBtnTrialClickEvent -= OnTrialBtn;
            View.OnBtnUnlockClickEvent -= OnUnlockBtn;
            View.OnBtnSwitchCharacterClickEvent -= OnSwitchCharacterBtn;

            CustomizationItem.OnItemClick -= OnItemClick;

            if (DontDestroyMonoSingleton<AppController>.IsAlive)
                DontDestroyMonoSingleton<AppController>.Instance.Model.Wallet.OnBuyEvent -= OnBuyPack;

            currentArmorInfoPanel.OnViewUpdated -= OnCurrentArmorInfoPanelUpdated;

            // Drops every icon subscriber, since the icons are rebuilt on the next enable.
            OnReadyChanged = null;

            // The notification panel is hidden while this screen is open and shown again here.
            View.NotificationPanel.gameObject.SetActive(true);
            if (DontDestroyMonoSingleton<PlayFabManager>.IsAlive && Customization != null)
            {
                var playerSettings = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
                if (playerSettings != null)
                {
                    var loadout = playerSettings.Loadouts[View.EquipmentLoadoutController.CurrentLoadout];
                    var gunManager = Customization.GetComponent<bl_GunManager>();
                    if (loadout.PrimaryWeaponID != lastGunID)
                    {
                        if (gunManager != null)
                            gunManager.HideGun(loadout.PrimaryWeaponID);
                        loadout.PrimaryWeaponID = lastGunID;
                    }
                    if (loadout.Melee != lastMelee)
                    {
                        if (gunManager != null)
                            gunManager.HideGun(loadout.Melee);
                        loadout.Melee = lastMelee;
                    }

                    Customization.Setup(lastSetName, false);
                }
            }

            var character = View.EquipmentLoadoutController.View.HomeController.View.CharacterMain;
            if (character != null)
            {
                character.transform.parent.parent.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Replaces this slot's skin entry in prevewSet; an empty uid leaves the slot without a
        /// skin. The result is pushed to the model through ApplyPreviewSet.
        /// </summary>
        private void OnSkinPreviewChanged(string skinUid)
        {
            if (type == CustomizationItem.Type.BodyArmor)
            {
                prevewSet.ActiveItems.RemoveAll(x => x.Contains("::BodySkin::"));
            }
            else if (type == CustomizationItem.Type.LegsArmor)
            {
                prevewSet.ActiveItems.RemoveAll(x => x.Contains("::LegsSkin::"));
            }

            if (skinUid != string.Empty)
            {
                prevewSet.ActiveItems.Add(skinUid);
            }

            ApplyPreviewSet();
        }

        /// <summary>
        /// Writes the panel's chosen skin into the saved set and re-applies that set, as
        /// ApplyChanges does on equip.
        /// </summary>
        private void OnSkinChanged()
        {
            var itemState = currentArmorInfoPanel.CurrentState;
            if (itemState != null)
            {
                ApplySkin(itemState.SkinUid);
                Customization.ChangeSet(lastSetName, true);
            }
        }

        /// <summary>
        /// Picks the bottom buttons. Items of another character show only the switch-character
        /// button. Unlocked items show Ready when already equipped, otherwise Equip or Trial
        /// depending on CanUseTrial. Locked items show Trial when a trial is allowed; otherwise
        /// Packs if locked in a pack, else Tournament if TournamentOnly, else Locked. Example:
        /// locked, no trial, not in a pack, TournamentOnly gives only the Tournament button.
        /// </summary>
        private void SwitchBottomButtons()
        {
            if (activeItem.OtherCharacterItem)
            {
                View.btnTournament.SetActive(false);
                View.btnLocked.SetActive(false);
                View.btnTrial.SetActive(false);
                View.btnReady.SetActive(false);
                View.btnEquip.SetActive(false);
                View.btnPacks.SetActive(false);
                View.btnSwitchCharacter.SetActive(true);

                return;
            }

            var tournamentMode = IsTournament;
            View.btnSwitchCharacter.SetActive(false);
            if (!activeItem.Locked)
            {
                View.btnTournament.SetActive(false);
                View.btnLocked.SetActive(false);
                View.btnPacks.SetActive(false);
                if (activeItem.Ready)
                {
                    View.btnReady.SetActive(true);
                    View.btnEquip.SetActive(false);
                    View.btnTrial.SetActive(false);
                }
                else
                {
                    View.btnReady.SetActive(false);
                    View.btnEquip.SetActive(!currentArmorInfoPanel.CanUseTrial);
                    View.btnTrial.SetActive(currentArmorInfoPanel.CanUseTrial);
                }
            }
            else
            {
                View.btnTournament.SetActive(!currentArmorInfoPanel.CanUseTrial && !currentArmorInfoPanel.LockedInPack && currentArmorInfoPanel.TournamentOnly);
                View.btnLocked.SetActive(!currentArmorInfoPanel.CanUseTrial && !currentArmorInfoPanel.LockedInPack && !currentArmorInfoPanel.TournamentOnly);
                View.btnPacks.SetActive(!currentArmorInfoPanel.CanUseTrial && currentArmorInfoPanel.LockedInPack);
                View.btnTrial.SetActive(currentArmorInfoPanel.CanUseTrial);
                View.btnReady.SetActive(false);
                View.btnEquip.SetActive(false);
            }

            if (View.btnTrial.activeSelf)
            {
                View.TrialButtonPrice.text = currentArmorInfoPanel.BodyPartItem.TrialPrice.ToString();
            }

            // A trial counts as running only outside tournament mode and with a positive
            // timestamp; it swaps the normal hint for the countdown hint.
            bool trialActive = !tournamentMode && currentArmorInfoPanel.CurrentState.TrialTimestamp > 0;
            View.hint.SetActive(!trialActive);
            View.trialHint.SetActive(trialActive);

            if (trialActive)
            {
                trialCountdownTime = bl_UtilityHelper.GetDateTime(currentArmorInfoPanel.CurrentState.TrialTimestamp);
                // Forces an immediate redraw instead of waiting for the seconds component to
                // change.
                UpdateTrialCountDown(true);
            }
        }

        /// <summary>
        /// Runs every frame from Update. Remaining time is the stored expiry minus the store's
        /// UtcNow. The label is rewritten when the seconds component changes, when forced, or once
        /// time is up. On expiry it shows zero and calls DisactivateTrial, which zeroes
        /// TrialTimestamp so later frames skip the block. The label is built from the Hours,
        /// Minutes and Seconds components.
        /// </summary>
        private void UpdateTrialCountDown(bool anyway = false)
        {
            // No countdown runs in tournament mode.
            if (IsTournament)
                return;

            var curItemState = currentArmorInfoPanel.CurrentState;
            if (curItemState != null && curItemState.TrialTimestamp != 0)
            {
                var ts = trialCountdownTime.Subtract(DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.UtcNow);
                bool outOfTime = ts.TotalSeconds <= 0;
                if (ts.Seconds != trialLastSeconds || anyway || outOfTime)
                {
                    trialLastSeconds = ts.Seconds;

                    if (outOfTime)
                    {
                        View.trialHintCountdown.text = bl_UtilityHelper.GetTimeFormat(0, 0, 0);
                        DisactivateTrial(activeItem, currentArmorInfoPanel.CurrentState);
                    }
                    else
                    {
                        View.trialHintCountdown.text = bl_UtilityHelper.GetTimeFormat(ts.Hours, ts.Minutes, ts.Seconds);
                    }
                }
            }
        }

        private void Update()
        {
            UpdateTrialCountDown();
        }

        /// <summary>
        /// Equips the clicked item: icons are notified first, then ApplyChanges records it. The
        /// previous-armor backup is skipped in tournament mode or while the item has a running
        /// trial, so the item a trial reverts to is not overwritten. The analytics call relies on
        /// ApplyChanges having set readyDataItem.
        /// </summary>
        private void OnEquipBtn()
        {
            OnReadyChanged?.Invoke(activeItem);

            bool updatePrevios = true;
            if (currentArmorInfoPanel.CurrentState.TrialTimestamp != 0)
                updatePrevios = false;

            var tournamentMode = IsTournament;
            ApplyChanges(activeItem, (!tournamentMode && updatePrevios));

            SwitchBottomButtons();
            currentArmorInfoPanel.UpdateView(type, (CustomizationCharacter.BodyPart.BodyPartItem)activeItem.DataItem, (CustomizationCharacter.BodyPart.BodyPartItem)readyDataItem);
            DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackArmor(readyDataItem.Uid);

            View.EquipmentLoadoutController.UpdateCharacter();
        }

        /// <summary>
        /// Acts only while the Trial button is visible and disables it until either the
        /// not-enough-gold branch or ActivateTrial enables it again. The backup is skipped when the
        /// equipped item is itself on trial, so the backup keeps the last item used before any
        /// trial. Example: wearing X, trial Y saves X; trial Z while Y still runs keeps X.
        /// </summary>
        private void OnTrialBtn()
        {
            if (View.btnTrial.activeSelf)
            {
                View.btnTrial.GetComponent<Button>().interactable = false;

                var playerSettings = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;

                bool updatePrevios = true;
                if (readyDataItem != null)
                {
                    ItemState curState = null;
                    if (playerSettings.Items.TryGetValue(readyDataItem.Uid, out curState))
                    {
                        updatePrevios = curState.TrialTimestamp == 0;
                    }
                }

                var price = currentArmorInfoPanel.BodyPartItem.TrialPrice;
                // Captured before the store call so the callback updates the state of the item
                // shown at click time.
                var state = currentArmorInfoPanel.CurrentState;
                if (playerSettings.Currency[PlayerCurrencyType.Golds] < price)
                {
                    View.btnTrial.GetComponent<Button>().interactable = true;

                    var popup = DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupNotEnoughCurrencyView>();
                    if (popup != null)
                    {
                        popup.CurCurrencyType = CurrencyType.Gold;
                        // Shows the shortfall, e.g. price 50 with 30 gold asks for 20.
                        popup.Show(price - playerSettings.Currency[PlayerCurrencyType.Golds]);
                    }
                    else
                    {
                        Debug.LogWarning("OnTrialBtn() can't get PopupNotEnoughCurrencyView");
                    }
                    return;
                }

                var store = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore;
                // The callback's value is used as minutes by ActivateTrial.
                store.GetTrial(currentArmorInfoPanel.BodyPartItem.Uid, delegate (int trialTime)
                {
                    ActivateTrial(trialTime, state, updatePrevios);
                });
            }
        }

        /// <summary>
        /// Ends a trial: zeroes its timestamp and drops the cached item. If the expired item is the
        /// loadout's current armor for this slot and a previous uid is stored whose icon is in the
        /// list, that icon is briefly made active, re-equipped without a new backup or setup, and
        /// shown in the panel before the clicked icon is restored and shown again. Otherwise Items
        /// are saved and the panel refreshed.
        /// </summary>
        public void DisactivateTrial(CustomizationItem customizationItem, ItemState state)
        {
            state.TrialTimestamp = 0;

            EquipmentCustomizationController.RemoveCachedItemById(customizationItem.DataItem.Uid);

            var activeItemBackup = activeItem;
            var playerData = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
            bool previousItemFound = false;
            string previousItemUid = string.Empty;

            var loadout = playerData.Loadouts[View.EquipmentLoadoutController.CurrentLoadout];
            // The ArmorSet indexer requires an entry for this slot.
            if (customizationItem.DataItem.Uid == loadout.ArmorSet[type.ToString()])
            {
                if (loadout.PreviosArmorSet.TryGetValue(type.ToString(), out previousItemUid) && !string.IsNullOrEmpty(previousItemUid))
                {
                    var customItems = ArmorContent.GetComponentsInChildren<CustomizationItem>();
                    foreach (var item in customItems)
                    {
                        if (item.DataItem.Uid == previousItemUid)
                        {
                            activeItem = item;
                            DontDestroyMonoSingleton<PlayFabManager>.Instance.SetUserData("Items", JsonConvert.SerializeObject(playerData.Items), false);

                            OnReadyChanged?.Invoke(activeItem);
                            ApplyChanges(activeItem, false, false);
                            currentArmorInfoPanel.UpdateView(type, (CustomizationCharacter.BodyPart.BodyPartItem)activeItem.DataItem, (CustomizationCharacter.BodyPart.BodyPartItem)readyDataItem);

                            activeItem = activeItemBackup;
                            currentArmorInfoPanel.UpdateView(type, (CustomizationCharacter.BodyPart.BodyPartItem)activeItem.DataItem, (CustomizationCharacter.BodyPart.BodyPartItem)readyDataItem);

                            previousItemFound = true;
                            break;
                        }
                    }
                }
            }

            if (!previousItemFound)
            {
                DontDestroyMonoSingleton<PlayFabManager>.Instance.SetUserData("Items", JsonConvert.SerializeObject(playerData.Items), true);
                currentArmorInfoPanel.UpdateView(type, (CustomizationCharacter.BodyPart.BodyPartItem)activeItem.DataItem, (CustomizationCharacter.BodyPart.BodyPartItem)readyDataItem);
            }
        }

        /// <summary>
        /// A zero duration is logged and ignored. Expiry is the store's UtcNow plus trialTime
        /// minutes, stored as a Unix timestamp on the captured state, e.g. 12:00 plus 30 gives the
        /// timestamp of 12:30. Items are saved, the Trial button re-enabled, and the item equipped
        /// without a model setup.
        /// </summary>
        private void ActivateTrial(int trialTime, ItemState state, bool updatePrevios)
        {
            if (trialTime == 0)
            {
                Debug.LogWarning("ActivateTrial() trialTime can't be null");
                return;
            }

            var trialOverTime = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.UtcNow.AddMinutes(trialTime);
            state.TrialTimestamp = bl_UtilityHelper.GetUnixTimestamp(trialOverTime);

            var playerData = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
            DontDestroyMonoSingleton<PlayFabManager>.Instance.SetUserData("Items", JsonConvert.SerializeObject(playerData.Items), false);

            if (View.btnTrial != null)
            {
                var btnTrialComponent = View.btnTrial.GetComponent<Button>();
                if (btnTrialComponent != null)
                {
                    btnTrialComponent.interactable = true;
                }
            }

            OnReadyChanged?.Invoke(activeItem);
            ApplyChanges(activeItem, updatePrevios, false);

            if (currentArmorInfoPanel != null)
            {
                currentArmorInfoPanel.UpdateView(type, (CustomizationCharacter.BodyPart.BodyPartItem)activeItem.DataItem, (CustomizationCharacter.BodyPart.BodyPartItem)readyDataItem);
            }

            DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackArmor(readyDataItem.Uid);
            DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackTrialArmor();
        }

        /// <summary>
        /// Leaves this screen through OnBackBtn, which also saves pending states, before opening
        /// the customization screen.
        /// </summary>
        private void OnSwitchCharacterBtn()
        {
            OnBackBtn();
            View.EquipmentLoadoutController.View.OnEquipmentBtnCustomizationClick();
        }

        private void OnUnlockBtn()
        {
            var popup = DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupGetMoreExperienceView>();
            if (popup != null)
                popup.gameObject.SetActive(true);
        }

        /// <summary>
        /// Same skin replacement as OnSkinPreviewChanged, but on the saved set named by lastSetName
        /// instead of the preview.
        /// </summary>
        private void ApplySkin(string skinUid)
        {
            var set = Customization.Sets[lastSetName];
            if (type == CustomizationItem.Type.BodyArmor)
            {
                set.ActiveItems.RemoveAll(x => x.Contains("::BodySkin::"));
            }
            else if (type == CustomizationItem.Type.LegsArmor)
            {
                set.ActiveItems.RemoveAll(x => x.Contains("::LegsSkin::"));
            }

            if (skinUid != string.Empty)
            {
                set.ActiveItems.Add(skinUid);
            }
        }

        /// <summary>
        /// Records readyItem as equipped. With updatePrevios the current ArmorSet value is copied
        /// into PreviosArmorSet, so ArmorSet must already hold the key. Example:
        /// ArmorSet["BodyArmor"] = "A", equipping "B" gives PreviosArmorSet["BodyArmor"] = "A" and
        /// ArmorSet["BodyArmor"] = "B". A missing ItemState is created at upgrade level 0, Items
        /// are saved, the item's skin goes into the saved set, and Setup runs only when setup is
        /// true.
        /// </summary>
        private void ApplyChanges(CustomizationItem readyItem, bool updatePrevios, bool setup = true)
        {
            readyDataItem = readyItem.DataItem;
            var playerSettings = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
            var loadout = playerSettings.Loadouts[View.EquipmentLoadoutController.CurrentLoadout];
            var key = type.ToString();

            if (updatePrevios)
            {
                if (loadout.PreviosArmorSet.ContainsKey(key))
                {
                    loadout.PreviosArmorSet[key] = loadout.ArmorSet[key];
                }
                else
                {
                    loadout.PreviosArmorSet.Add(key, loadout.ArmorSet[key]);
                }
            }
            loadout.ArmorSet[key] = readyItem.DataItem.Uid;

            ItemState state;
            if (!playerSettings.Items.TryGetValue(readyItem.DataItem.Uid, out state))
            {
                state = new ItemState(key);
                state.UpgradeLevel = 0;
                playerSettings.Items.Add(readyItem.DataItem.Uid, state);
            }

            DontDestroyMonoSingleton<PlayFabManager>.Instance.SetUserData("Items", JsonConvert.SerializeObject(playerSettings.Items), false);

            ApplySkin(state.SkinUid);
            Customization.ChangeSet(lastSetName, true);

            if (setup)
                Customization.Setup(loadout.CustomizationSet);

            // Items were just saved, including any cleared just-unlocked flags, so OnBackBtn need
            // not save again.
            saveStatesNeeded = false;
        }

        /// <summary>
        /// Runs after a wallet purchase. Toggling the object off and on reruns _OnDisable and
        /// _OnEnable, which restores weapons and set and rebuilds the list with the new ownership.
        /// If the skins toggle was on for an item with skins, it is clicked once more so skins are
        /// shown again.
        /// </summary>
        private void OnBuyPack()
        {
            bool resetSkinsToggle = false;
            if (activeItem != null && ((CustomizationCharacter.BodyPart.BodyPartItem)activeItem.DataItem).Skins.Count > 0)
            {
                resetSkinsToggle = View.SkinsToggleButton != null && View.SkinsToggleButton.GetComponent<ToggleButton>().IsOn;
            }

            gameObject.SetActive(false);
            gameObject.SetActive(true);

            if (resetSkinsToggle)
            {
                View.SkinsToggleButton.onClick.Invoke();
            }
        }

        /// <summary>
        /// Counts the player as level 0 when settings are not loaded.
        /// </summary>
        private bool CanEnterTournamentByPlayerLevel
        {
            get
            {
                var playerSettings = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
                int currentLevel = playerSettings != null ? playerSettings.Progress.CurrentLevel : 0;
                return currentLevel >= GameOnManager.requiredLevel;
            }
        }

        private void ShowPopupTournamentLocked()
        {
            var popup = DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupTournamentLockedView>();
            if (popup != null)
            {
                popup.gameOnManager = gameOnManager;
                popup.photonConnection = photonConnection;
                popup.gameObject.SetActive(true);
            }
        }

        private void OnBtnTournamentInactiveClick()
        {
            if (CanEnterTournamentByPlayerLevel)
            {
                var popup = DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupNextTournamentSoonView>();
                if (popup != null)
                {
                    popup.gameOnManager = gameOnManager;
                    popup.photonConnection = photonConnection;
                    popup.gameObject.SetActive(true);
                }
            }
            else
            {
                ShowPopupTournamentLocked();
            }
        }

        /// <summary>
        /// Three outcomes: already in tournament mode opens the game mode popup on its career path;
        /// a live tournament (start ≤ now ≤ end, local time) opens it on the tournament path if the
        /// level allows; otherwise the next-tournament popup opens. A level too low shows the
        /// locked popup in the last two cases.
        /// </summary>
        private void OnBtnTournamentClick()
        {
            if (gameOnManager != null)
            {
                bool tournamentMode = IsTournament;
                bool tournamentAvailable = false;
                if (!tournamentMode && gameOnManager.currentTournamentInfo != null)
                {
                    var tournInfo = gameOnManager.currentTournamentInfo;
                    var curDate = DateTime.Now;
                    tournamentAvailable = curDate >= tournInfo.dateStart && curDate <= tournInfo.dateEnd;
                }

                if (tournamentMode)
                {
                    var popup = DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupGameModeView>();
                    if (popup != null)
                    {
                        popup.tournamentMode = true;
                        popup.gameOnManager = gameOnManager;
                        popup.photonConnection = photonConnection;
                        popup.OnCareerButtonClick();
                    }
                }
                else if (tournamentAvailable)
                {
                    if (CanEnterTournamentByPlayerLevel)
                    {
                        var popup = DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupGameModeView>();
                        if (popup != null)
                        {
                            popup.tournamentMode = false;
                            popup.gameOnManager = gameOnManager;
                            popup.photonConnection = photonConnection;
                            popup.OnTournamentButtonClick();
                        }
                    }
                    else
                    {
                        ShowPopupTournamentLocked();
                    }
                }
                else
                {
                    if (CanEnterTournamentByPlayerLevel)
                    {
                        var popup = DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupNextTournamentSoonView>();
                        if (popup != null)
                        {
                            popup.gameOnManager = gameOnManager;
                            popup.photonConnection = photonConnection;
                            popup.gameObject.SetActive(true);
                        }
                    }
                    else
                    {
                        ShowPopupTournamentLocked();
                    }
                }
            }
        }

        /// <summary>
        /// Opens the pack info popup for the first sale item whose item types include the clicked
        /// item's uid. When no sale controllers exist a load is started, and the loop then runs
        /// over whatever the collection holds at that moment.
        /// </summary>
        private void OnGetInPackBtn()
        {

            var hud = transform.root.GetComponent<MainSceneConnection>();
            if (hud != null)
            {
                if (activeItem != null)
                {
                    var mainSaleController = hud._menuHUDController.View.ShopController.View.PacksController.View.MainSaleController;
                    var mainSaleView = mainSaleController.View;

                    if (mainSaleView.MainSaleItemControllers.Count == 0)
                    {
                        mainSaleController.GetLoadedDataNoParamTrnament();
                    }

                    var popup = mainSaleView.PopupPackInfo;
                    if (popup != null)
                    {
                        foreach (var item in mainSaleView.MainSaleItemControllers)
                        {
                            var itemTypes = item.Value.View.ShopItemsData.itemsType;
                            if (itemTypes != null && itemTypes.Exists(x => x.itemId == activeItem.DataItem.Uid))
                            {
                                popup.ShopItemsData = item.Value.View.ShopItemsData;
                                popup.BuyController = item.Value.View.BuyController;
                                popup.BuyController.View.Button = mainSaleView.Button;

                                popup.gameObject.SetActive(true);

                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Disabling first runs _OnDisable, restoring weapons and the saved set before the loadout
        /// screen returns. Items are saved only when a click cleared a just-unlocked flag and
        /// nothing saved since.
        /// </summary>
        private void OnBackBtn()
        {
            gameObject.SetActive(false);
            View.EquipmentLoadoutController.gameObject.SetActive(true);

            if (DontDestroyMonoSingleton<PlayFabManager>.IsAlive && saveStatesNeeded)
            {
                var playerSettings = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
                DontDestroyMonoSingleton<PlayFabManager>.Instance.SetUserData("Items", JsonConvert.SerializeObject(playerSettings.Items), true);
            }
        }
    }
}
