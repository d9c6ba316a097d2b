/*
 * Runs an equipment screen that lists the weapons for one slot kind of the current character,
 * shows a preview and an info panel for the clicked row, and picks which bottom buttons to show:
 * equip, trial, packs, tournament or switch character. _OnEnable subscribes to the view's buttons,
 * the row click event, the wallet purchase event and the info panel's OnViewUpdated event, then
 * rebuilds the list from the character's weapons plus those of other characters in the same
 * universe. _OnDisable removes each of these subscriptions. Equipping or starting a trial writes
 * the gun ID into the current loadout in PlayerSettings and saves "Loadouts" through SetUserData.
 * A trial end time is kept as a Unix timestamp in WeaponState and counted down every frame, while
 * the tournament badges are refreshed once a second by a repeating Invoke.
 */
using UnityEngine;
using System.Collections.Generic;
using CytaVan.Plugins.Analytics;
using System.Linq;
using CytaVan.Common.UI;
using CytaVan.UI.Menu.Shop;
using EvmeTra.UI.Popups;
using EvmeTra.UI.Menu.Shop;
using EvmeTra.Game.Player;
using CytaVan.Common.Utils;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Plugins.PromoIAP;
using EvmeTra.App;
using Newtonsoft.Json;
using System;
using CytaVan.Core;
using UnityEngine.UI;
using EvmeTra.Game;

namespace EvmeTra.UI.Menu.Equipment.Weapon
{
    /// <summary>
    /// The generic base supplies View, typed as EquipmentWeaponView, and every widget and button
    /// event here is reached through it.
    /// </summary>
    public class EquipmentWeaponController : CytaVan.Common.UI.UIController<EquipmentWeaponView>
    {
        /// <summary>
        /// Chooses which of a character's weapon lists GetWeaponData returns and which loadout
        /// field the ID getters and the setter use. Ammo has a list, but the loadout members only
        /// log a warning for it and use 0.
        /// </summary>
        public  enum Type
        {
            PrimaryWeapon,
            Melee,
            Ammo,
        }

        /// <summary>
        /// Prefab cloned once per listed weapon. Its OnItemClick event and CurrentDataId are also
        /// reached through this same reference.
        /// </summary>
        [SerializeField] WeaponItem           WeaponItem;
        /// <summary>
        /// Supplies CharacterData, Sets and CurrentSetName, from which the current character and
        /// its universe are found.
        /// </summary>
        [SerializeField] Customization        Customization;
        [Header("Scroll Content")]
        [SerializeField] Transform            WeaponContent;
        /// <summary>
        /// Holds a single preview instance. DestroyContentChildren clears it before a new one is
        /// added and again on disable.
        /// </summary>
        [SerializeField] Transform            WeaponPreviewContainer;
        [SerializeField] DragWeaponPreview    dragWeaponPreview;
        [SerializeField] CurrentWeaponInfoPanel currentWeaponInfoPanel;
        /// <summary>
        /// Optional divider. It is placed between the current character's rows and other
        /// characters' rows only when other rows exist.
        /// </summary>
        [SerializeField] GameObject itemSeparator;
        [SerializeField] Type type = Type.PrimaryWeapon;
		
        /// <summary>
        /// The current character's list for this slot. FindOtherItems reads it to skip guns already
        /// shown, so it must be set before that call.
        /// </summary>
        CustomizationCharacter.Weapon weaponData;
        /// <summary>
        /// The last clicked row, null until the first click. Most handlers dereference it without a
        /// check, so they rely on a row having been clicked.
        /// </summary>
        WeaponItem          activeWeaponItem;

        /// <summary>
        /// Settings of the equipped gun, passed to the info panel as its second argument.
        /// FillContentWithItems resets it, and ApplyChanges sets it.
        /// </summary>
        GunInitSettings     readySett;
        /// <summary>
        /// Set when a click clears a row's just-unlocked flag. OnBackBtn then saves the "Weapons"
        /// states once, instead of saving on every click.
        /// </summary>
        bool                saveStatesNeeded;

        /// <summary>
        /// Passed by ref into each row's UpdateView so that rows can attach handlers. It is raised
        /// with the newly ready row on equip, trial start and trial fallback, and cleared on
        /// disable.
        /// </summary>
        System.Action<WeaponItem> OnReadyChanged = null;

        private MainSceneConnection photonConnection;
        private GameOnManager gameOnManager;
        
        /// <summary>
        /// Seconds component last written to the countdown text, so the text changes only when the
        /// second changes. The value -1 does not match any later value, so the first update is
        /// written.
        /// </summary>
        int trialLastSeconds = -1;
        /// <summary>
        /// Trial end time, built in SwitchBottomButtons from the state's TrialTimestamp.
        /// </summary>
        DateTime trialCountdownTime = new DateTime();

        /// <summary>
        /// Caches the connection from the root object and the GameOnManager on it. gameOnManager
        /// may be null, and the tournament code checks for that before using it.
        /// </summary>
        protected override void OnCreate()
        {
            base.OnCreate();
            
            photonConnection = this.transform.root.GetComponent<MainSceneConnection>();
            gameOnManager = photonConnection.GetComponent<GameOnManager>();
        }

        /// <summary>
        /// Runs once a second through InvokeRepeating. Example: start 10:00, end 12:00. At 9:59:30
        /// the upcoming badge shows 30 seconds to go; at 11:00 the live badge shows 1 hour left;
        /// after 12:00 OnTournamentInfoUpdated(null) cancels this timer and shows the inactive
        /// button.
        /// </summary>
        void GameModeActiveTimer()
        {
            if (gameOnManager != null && gameOnManager.currentTournamentInfo != null)
            {
                GameOnManager.TournamentInfo curInfo = gameOnManager.currentTournamentInfo;
                DateTime now = DateTime.Now;
                bool comingEvent = now < curInfo.dateStart;
                if (comingEvent)
                {
                    // The badges are only toggled when they are not yet in the upcoming state, so
                    // they are not set active again every second.
                    if (!View.gameModeBadgeUpcoming.activeSelf)
                    {
                        View.gameModeBadgeUpcoming.SetActive(true);
                        View.gameModeBadgeLive.SetActive(false);
                    }
                    View.nextEventInTimeText.text = bl_UtilityHelper.GetTimeFormatD(curInfo.dateStart - now);
                }
                else if (now <= curInfo.dateEnd)
                {
                    // The badges flip to live once, on the first tick after the start time passes.
                    // Later ticks only update the text.
                    if (View.gameModeBadgeUpcoming.activeSelf)
                    {
                        View.gameModeBadgeUpcoming.SetActive(false);
                        View.gameModeBadgeLive.SetActive(true);
                    }
                    View.currentEventTimeText.text = bl_UtilityHelper.GetTimeFormatD(curInfo.dateEnd - now);
                }
                else
                {
                    OnTournamentInfoUpdated(null);
                }
            }
        }

        /// <summary>
        /// Used both as the manager's event handler and as a direct call. It cancels any running
        /// timer first, so at most one repeating call exists, and restarts it only while the event
        /// has not ended.
        /// </summary>
        void OnTournamentInfoUpdated(GameOnManager.TournamentInfo info)
        {
            bool hasTournamentInfo = false;
            if (IsInvoking("GameModeActiveTimer"))
            {
                CancelInvoke("GameModeActiveTimer");
            }
            if (info != null)
            {
                DateTime now = DateTime.Now;
                hasTournamentInfo = now <= info.dateEnd;
                if (hasTournamentInfo)
                {
                    bool comingEvent = now < info.dateStart;
                    View.gameModeBadgeUpcoming.SetActive(comingEvent);
                    View.gameModeBadgeLive.SetActive(!comingEvent);
                    // A first delay of 0 makes the first tick, and so the first text update,
                    // happen immediately.
                    InvokeRepeating("GameModeActiveTimer", 0f, 1f);
                }
            }
            else
            {
                hasTournamentInfo = false;
            }
            // Only children named "active" or "inactive", compared without case, are toggled so
            // that exactly one shows. Other children keep their state.
            for (int i = 0; i < View.btnTournament.transform.childCount; ++i)
            {
                Transform ch = View.btnTournament.transform.GetChild(i);
                if (ch.name.ToLower() == "inactive")
                {
                    ch.gameObject.SetActive(!hasTournamentInfo);
                }
                else if (ch.name.ToLower() == "active")
                {
                    ch.gameObject.SetActive(hasTournamentInfo);
                }
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
        }

        /// <summary>
        /// Unity defers Destroy to the end of the frame, so the old children still exist, and are
        /// still found by searches, for the rest of the current frame.
        /// </summary>
        void DestroyContentChildren(Transform content)
        {
            foreach (Transform child in content)
            {
                Destroy(child.gameObject);
            }
        }

        /// <summary>
        /// Treated as false when PlayerSettings is not loaded.
        /// </summary>
        bool IsTournament
        {
            get
            {
                PlayerSettingsData psd = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
                if (psd != null)
                {
                    return psd.Tournament.TournamentMode;
                }
                return false;
            }
        }

        /// <summary>
        /// Rebuilds the list: the current character's items first, then an optional separator, then
        /// other characters' items. Rows without settings, rows not Visible and unowned
        /// tournament-only rows hidden by the filter below are skipped. The equipped row is
        /// scrolled into view.
        /// </summary>
        void FillContentWithItems(Transform content, List<CustomizationCharacter.Weapon.WeaponItem> items,
            List<CustomizationCharacter.Weapon.WeaponItem> otherItems)
        {
            DestroyContentChildren(content);

            List<GunInitSettings> itemInitSettings = new List<GunInitSettings>();
            // A failure here is only logged, and the list build continues.
            if (!DontDestroyMonoSingleton<PlayFabManager>.Instance.TryGetItemInitSettings("Weapon", out itemInitSettings))
            {
                Debug.LogWarning("EquipmentWeaponController::FillContentWithItems can't load gunData");
            }

            RectTransform equippedItemrect = null;
            readySett = null;

            // The equipped gun ID from the current loadout. It marks the matching row as ready.
            int readyGun = PlayerWeaponID;
            var psd = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
            bool tournamentMode = psd.Tournament.TournamentMode;

            for (int i = 0; i < items.Count; i++)
            {
                int gid = items[i].GunID;
                
                // Matches a list entry to its settings by GunID. The first match wins if IDs
                // repeat.
                GunInitSettings igs = itemInitSettings.Find(g => g.GunID == gid);
                
                if (igs == null || !igs.Visible)
                {
                    continue;
                }
                
                bool itemInInventoty = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.HasItemInInventoty(igs.ItemID);
                // An unowned tournament-only gun is hidden in tournament mode, or at any time when
                // it is flagged VisibleForInventoryOnly. Outside tournament mode, without that
                // flag, it is listed.
                if (!itemInInventoty && igs.TournamentOnly && (tournamentMode || igs.VisibleForInventoryOnly))
                {
                    continue;
                }
                
                WeaponItem item = Instantiate(WeaponItem, content);
                item.WeaponController = this;
                
                // Example: level 5 and LevelToUnlock 8 make the row locked outside tournament mode
                // but not in it. An unowned pack gun is locked in either mode.
                bool itemLocked = !tournamentMode && psd.Progress.CurrentLevel < igs.LevelToUnlock;
                if (igs.InPack && !itemInInventoty)
                {
                    itemLocked = true;
                }
                // Both flags given as gid == readyGun are true only for the equipped gun.
                item.UpdateView(igs, gid == readyGun, gid == readyGun, itemLocked, ref OnReadyChanged, gid);

                // The row matching CurrentDataId becomes the scroll target, and its settings
                // become readySett.
                if (gid == WeaponItem.CurrentDataId)
                {
                    equippedItemrect = item.GetComponent<RectTransform>();
                    readySett = item.GunSettings;
                }
            }
            
            if (otherItems.Count > 0 && itemSeparator != null)
            {
                Instantiate(itemSeparator, content);
            }
            
            for (int i = 0; i < otherItems.Count; i++)
            {
                int gid = otherItems[i].GunID;

                GunInitSettings igs = itemInitSettings.Find(g => g.GunID == gid);

                if (igs == null || !igs.Visible)
                {
                    continue;
                }

                bool itemInInventoty = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.HasItemInInventoty(igs.ItemID);
                if (!itemInInventoty && igs.TournamentOnly && (tournamentMode || igs.VisibleForInventoryOnly))
                {
                    continue;
                }
                
                WeaponItem item = Instantiate(WeaponItem, content);
                item.WeaponController = this;
                // Marks the row as another character's. SwitchBottomButtons then shows only the
                // switch-character button, and SwitchAvailableOnlyFor shows that character.
                item.OtherCharacterItem = true;
                item.CharacterUid = otherItems[i].CharacterUid;
                
                bool itemLocked = !tournamentMode && psd.Progress.CurrentLevel < igs.LevelToUnlock;
                if (igs.InPack && !itemInInventoty)
                {
                    itemLocked = true;
                }
                // Rows from other characters are never passed as ready, even if their GunID
                // matches the loadout.
                item.UpdateView(igs, false, false, itemLocked, ref OnReadyChanged, gid);
            }
            
            // Scrolling starts only when a row matched CurrentDataId.
            if (equippedItemrect != null)
            {
                StartCoroutine(View.ScrollTo(equippedItemrect));
            }
        }

        /// <summary>
        /// Returns the list for this controller's slot kind. The result is null only if type holds
        /// a value outside the three cases.
        /// </summary>
        CustomizationCharacter.Weapon GetWeaponData(CustomizationCharacter character)
        {
            CustomizationCharacter.Weapon data = null;
            if (type == Type.PrimaryWeapon)
            {
                data = character.PrimaryWeapon;
            }
            else if (type == Type.Melee)
            {
                data = character.Melee;
            }
            else if (type == Type.Ammo)
            {
                data = character.Ammo;
            }

            return data;
        }

        /// <summary>
        /// Shows the "available only for" panel with the owning character's icon and name for
        /// other-character rows, and hides it otherwise. If the localization key already equals
        /// that character's DisplayName, the panel is shown again without reloading the sprite. A
        /// missing sprite or preview icon leaves the panel hidden.
        /// </summary>
        void SwitchAvailableOnlyFor()
        {
            bool shown = false;
            if (activeWeaponItem.OtherCharacterItem && !string.IsNullOrEmpty(activeWeaponItem.CharacterUid))
            {
                List<CustomizationCharacter> characters = Customization.CharacterData.Characters;
                CustomizationCharacter character = characters.Find(x => x.Uid == activeWeaponItem.CharacterUid);
                if (character != null && !string.IsNullOrEmpty(character.PreviewIcon))
                {
                    var localization = View.AvailableOnlyFor_Text.GetComponent<LocalizationTextUI>();
                    
                    if (localization.LocalizationKey == character.DisplayName)
                    {
                        View.AvailableOnlyFor.SetActive(true);
                        shown = true;
                    }
                    else
                    {
                        // Loads the icon from Resources by the character's PreviewIcon name. A
                        // null result means no sprite of that name was found there.
                        Sprite spr = Resources.Load<Sprite>("Textures/GUI/Images_Items/" + character.PreviewIcon);
                        if (spr != null)
                        {
                            View.AvailableOnlyFor_Image.sprite = spr;
							View.AvailableOnlyFor.SetActive(true);
                            localization.LocalizationKey = character.DisplayName;
                            shown = true;
                        }
                    }
                }
            }

            if (!shown && View.AvailableOnlyFor.activeSelf)
            {
                View.AvailableOnlyFor.SetActive(false);
            }
        }

        /// <summary>
        /// Order: remember the row, clear its just-unlocked flag outside tournament mode, replace
        /// the preview, open the info tab, update the owner panel, then refresh the info panel with
        /// the clicked gun and the equipped gun's settings.
        /// </summary>
        void OnItemClick(WeaponItem sender)
        {
            activeWeaponItem = sender;

            bool isTournamentMode = IsTournament;
            if (!isTournamentMode && activeWeaponItem.ResetJustUnlocked())
            {
                saveStatesNeeded = true;
            }

            // The old preview is destroyed before the new one is instantiated into the same
            // container.
            DestroyContentChildren(WeaponPreviewContainer);
            GameObject prefab = WeaponFactory.GetPreviewGun(sender.GunSettings.GunID);
            if (prefab != null)
            {
                // The preview is only created when the factory has a prefab for this GunID.
                // Otherwise the container stays empty.
                dragWeaponPreview.SetPreview(Instantiate<GameObject>(prefab, WeaponPreviewContainer, false));

                GunPreview preview = dragWeaponPreview.GetPreview();
                if (preview != null)
                {
                    preview.UpdateView(sender.GunSettings.GunID);
                }
            }
            
            if (View.InfoToggleButton != null)
            {
                // Invoking onClick runs the tab button's listeners as if it had been clicked.
                View.InfoToggleButton.onClick.Invoke();
            }

            SwitchAvailableOnlyFor();
            currentWeaponInfoPanel.UpdateView(sender.GunSettings, readySett, false);
        }

        /// <summary>
        /// Copies the panel's lock and trial state back onto the active row and re-evaluates the
        /// buttons. With updateItems set, every row under WeaponContent refreshes its states too.
        /// It needs activeWeaponItem to be set.
        /// </summary>
        void OnCurrentWeaponInfoPanelUpdated(bool updateItems)
        {
            activeWeaponItem.Locked = currentWeaponInfoPanel.Locked;
            activeWeaponItem.UpdateIcons(currentWeaponInfoPanel.CanUseTrial);
            activeWeaponItem.UpdateStates(true);
            SwitchBottomButtons();

            if (updateItems)
            {
                WeaponItem[] weaponItems = WeaponContent.GetComponentsInChildren<WeaponItem>();
                foreach (WeaponItem wi in weaponItems)
                {
                    wi.UpdateStates(true);
                }
            }
        }

        /// <summary>
        /// Each subscription here has a matching removal in _OnDisable. The list is rebuilt on
        /// every enable, so the rows reflect the current loadout and character.
        /// </summary>
        protected override void _OnEnable()
        {
            base._OnEnable();

            DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackWeaponItemMenu();

            View.OnBtnPacksClickEvent += OnPacksBtn;
            
            View.OnBtnTournamentClickEvent              += OnBtnTournamentClick;
            View.OnBtnTournamentInactiveClickEvent       += OnBtnTournamentInactiveClick;
            
            GameOnManager.TournamentInfo curTournamentInfo = null;
            if (gameOnManager != null)
            {
                gameOnManager.OnTournamentInfoUpdated += OnTournamentInfoUpdated;
                curTournamentInfo = gameOnManager.currentTournamentInfo;
            }
            // Called directly with the current info, or null, so the tournament button and badges
            // are correct before any update event arrives.
            OnTournamentInfoUpdated(curTournamentInfo);
            
            View.OnBtnBackClickEvent    += OnBackBtn;
            View.OnBtnEquipClickEvent   += OnEquipBtn;
            View.OnBtnTrialClickEvent   += OnTrialBtn;
            View.OnBtnUnlockClickEvent  += OnUnlockBtn;
            View.OnBtnSwitchCharacterClickEvent += OnSwitchCharacterBtn;

            WeaponItem.OnItemClick += OnItemClick;

            DontDestroyMonoSingleton<AppController>.Instance.Model.Wallet.OnBuyEvent += OnBuyPack;
            currentWeaponInfoPanel.OnViewUpdated += OnCurrentWeaponInfoPanelUpdated;

            // When the home screen's character exists, its parent is hidden and the preview
            // switcher on the root is moved to the "CharacterCustomization" position.
            GameObject character = View.EquipmentLoadoutController.View.HomeController.View.CharacterMain;
            if (character != null)
            {
                PreviewCharacterPositionSwitcher pcps = character.transform.root.GetComponent<PreviewCharacterPositionSwitcher>();
                character.transform.parent.gameObject.SetActive(false);
                pcps.Switch("CharacterCustomization");
            }

            if (Customization.CharacterData != null)
            {
                List<CustomizationCharacter> characters = Customization.CharacterData.Characters;
                CustomizationCharacter curCharacter = null;
                CustomizationSet curSet = Customization.Sets[Customization.CurrentSetName];
                // The current character is the first one whose Uid is among the active set's
                // items. If none matches, the first character is used.
                curCharacter = characters.Find(c => curSet.ActiveItems.Contains(c.Uid));
                if (curCharacter == null && characters.Count > 0)
                {
                    curCharacter = characters[0];
                }

                if (curCharacter != null)
                {
                    weaponData = GetWeaponData(curCharacter);
                    if (weaponData != null)
                    {
                        // Other characters' items are gathered only after weaponData is set,
                        // because FindOtherItems excludes guns already in it.
                        List<CustomizationCharacter.Weapon.WeaponItem> otherItems = FindOtherItems(curCharacter);
                        FillContentWithItems(WeaponContent, weaponData.Items, otherItems);
                    }
                }
            }
        }

        /// <summary>
        /// Example: current A has guns 1 and 2. B, in the same universe, has 2 and 3; C has 3 and
        /// 4. The result is 3 tagged with B and 4 tagged with C, because guns already listed are
        /// skipped and the first owner wins. CharacterUid is written onto the item objects taken
        /// from those characters' lists.
        /// </summary>
        private List<CustomizationCharacter.Weapon.WeaponItem> FindOtherItems(CustomizationCharacter curCharacter)
        {
            List<CustomizationCharacter> characters = Customization.CharacterData.Characters;
            List<CustomizationCharacter.Weapon.WeaponItem> otherItems = new List<CustomizationCharacter.Weapon.WeaponItem>();
            for (int i = 0; i < characters.Count; i++)
            {
                CustomizationCharacter cc = characters[i];
                if (cc.Uid != curCharacter.Uid && cc.UniverseName == curCharacter.UniverseName)
                {
                    CustomizationCharacter.Weapon data = GetWeaponData(cc);
                    List<CustomizationCharacter.Weapon.WeaponItem> newItems = data.Items.FindAll(x => weaponData.Items.Find(y => y.GunID == x.GunID) == null 
                                                && otherItems.Find(y => y.GunID == x.GunID) == null);
                    newItems.ForEach(x => x.CharacterUid = cc.Uid);
                    
                    otherItems.AddRange(newItems);
                }
            }
            return otherItems;
        }

        /// <summary>
        /// Mirrors _OnDisable's counterpart, removing each subscription and stopping the tournament
        /// timer.
        /// </summary>
        protected override void _OnDisable()
        {
            base._OnDisable();

            View.OnBtnPacksClickEvent -= OnPacksBtn;
            
            View.OnBtnTournamentClickEvent              -= OnBtnTournamentClick;
            View.OnBtnTournamentInactiveClickEvent       -= OnBtnTournamentInactiveClick;
            if (gameOnManager != null)
            {
                gameOnManager.OnTournamentInfoUpdated   -= OnTournamentInfoUpdated;
            }
            if (IsInvoking("GameModeActiveTimer"))
            {
                CancelInvoke("GameModeActiveTimer");
            }
			
            View.OnBtnBackClickEvent    -= OnBackBtn;
            View.OnBtnEquipClickEvent   -= OnEquipBtn;
            View.OnBtnTrialClickEvent   -= OnTrialBtn;
            View.OnBtnUnlockClickEvent  -= OnUnlockBtn;
            View.OnBtnSwitchCharacterClickEvent             -= OnSwitchCharacterBtn;

            WeaponItem.OnItemClick -= OnItemClick;

            // The AppController singleton is only touched while IsAlive reports true.
            if (DontDestroyMonoSingleton<AppController>.IsAlive)
            {
                DontDestroyMonoSingleton<AppController>.Instance.Model.Wallet.OnBuyEvent -= OnBuyPack;
            }

            currentWeaponInfoPanel.OnViewUpdated -= OnCurrentWeaponInfoPanelUpdated;

            // Drops the handlers the rows attached through UpdateView. New rows attach again on
            // the next enable.
            OnReadyChanged = null;

            if (this.WeaponPreviewContainer != null)
            {
                this.DestroyContentChildren(this.WeaponPreviewContainer);
            }
        }

        /// <summary>
        /// The gun to fall back to when a trial on the equipped gun ends. It is read from the
        /// current loadout's previous fields.
        /// </summary>
        int PreviosWeaponID
        {
            get
            {
                var psd = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
                PlayerSettingsData.LoadoutData loadout = psd.Loadouts[View.EquipmentLoadoutController.CurrentLoadout];
                if (type == Type.PrimaryWeapon)
                {
                    return loadout.PreviosPrimaryWeaponID;
                }
                if (type == Type.Melee)
                {
                    return loadout.PreviosMelee;
                }
                Debug.LogWarning("WeaponItem.Type.Ammo (get) is not supported yet");
                return 0;
            }
        }

        /// <summary>
        /// The equipped gun for this slot in the currently selected loadout.
        /// </summary>
        int PlayerWeaponID
        {
            get
            {
                var psd = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
                PlayerSettingsData.LoadoutData loadout = psd.Loadouts[View.EquipmentLoadoutController.CurrentLoadout];
                if (type == Type.PrimaryWeapon)
                {
                    return loadout.PrimaryWeaponID;
                }
                if (type == Type.Melee)
                {
                    return loadout.Melee;
                }
                Debug.LogWarning("WeaponItem.Type.Ammo (get) is not supported yet");
                return 0;
            }
        }

        /// <summary>
        /// Changes only the in-memory loadout; ApplyChanges saves it. The previous ID moves only
        /// when the gun being replaced has no active trial. Example: owned 5 is equipped, then
        /// trial 9 is equipped, so previous becomes 5. Equipping trial 11 while 9's trial runs
        /// keeps previous at 5.
        /// </summary>
        void SetPlayerWeaponID(int value, bool updatePrevios)
        {
            PlayerSettingsData psd = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
            PlayerSettingsData.LoadoutData loadout = psd.Loadouts[View.EquipmentLoadoutController.CurrentLoadout];

            if (type == Type.PrimaryWeapon)
            {
                if (updatePrevios)
                {
                    WeaponState state = psd.Weapons.Find(g => g.GunID == loadout.PrimaryWeaponID);
                    updatePrevios = state == null || state.TrialTimestamp == 0;

                    if (updatePrevios)
                    {
                        loadout.PreviosPrimaryWeaponID = loadout.PrimaryWeaponID;
                    }
                }
                loadout.PrimaryWeaponID = value;
            }
            else if (type == Type.Melee)
            {
                if (updatePrevios)
                {
                    WeaponState state = psd.Weapons.Find(g => g.GunID == loadout.Melee);
                    updatePrevios = state == null || state.TrialTimestamp == 0;
                    
                    Debug.Log("loadout.Melee " + loadout.Melee + " updatePrevios " + updatePrevios);

                    if (updatePrevios)
                    {
                        loadout.PreviosMelee = loadout.Melee;
                    }
                }
                loadout.Melee = value;
            }
            else
            {
                Debug.LogWarning("WeaponItem.Type.Ammo (set) is not supported yet");
            }
        }

        /// <summary>
        /// Picks which bottom buttons show. It returns without changes until a row with settings is
        /// active and the panel has a state. Each branch sets every button in the group, so no
        /// button keeps its state from a previous row.
        /// </summary>
        void SwitchBottomButtons()
        {
            if (activeWeaponItem == null || activeWeaponItem.GunSettings == null || currentWeaponInfoPanel.CurrentState == null)
            {
                return;
            }

            if (activeWeaponItem.OtherCharacterItem)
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

            bool isTournamentMode = IsTournament;

            View.btnSwitchCharacter.SetActive(false);
            if (!activeWeaponItem.Locked)
            {
                View.btnTournament.SetActive(false);
                View.btnLocked.SetActive(false);
                View.btnPacks.SetActive(false);
                // The equipped gun shows only the ready button.
                if (activeWeaponItem.GunSettings.GunID == PlayerWeaponID)
                {
                    View.btnReady.SetActive(true);
                    
                    View.btnEquip.SetActive(false);

                    View.btnTrial.SetActive(false);
                    
                }
                else
                {
                    View.btnReady.SetActive(false);

	                // An unlocked, unequipped gun shows either equip or trial, never both,
	                // depending on CanUseTrial.
	                View.btnEquip.SetActive(!currentWeaponInfoPanel.CanUseTrial);

                    View.btnTrial.SetActive(currentWeaponInfoPanel.CanUseTrial);
                }
            }
            else
            {
                // A locked gun shows trial if allowed. Otherwise it shows packs if locked in a
                // pack, tournament if tournament-only, and the locked button if neither. Example:
                // CanUseTrial false, LockedInPack false, TournamentOnly true shows only the
                // tournament button.
                View.btnTournament.SetActive(!currentWeaponInfoPanel.CanUseTrial 
                                                        && !currentWeaponInfoPanel.LockedInPack
                                                        && currentWeaponInfoPanel.TournamentOnly);
                
                View.btnLocked.SetActive(!currentWeaponInfoPanel.CanUseTrial 
                                                        && !currentWeaponInfoPanel.LockedInPack
                                                        && !currentWeaponInfoPanel.TournamentOnly);
                
                View.btnPacks.SetActive(!currentWeaponInfoPanel.CanUseTrial && currentWeaponInfoPanel.LockedInPack);
                
                View.btnTrial.SetActive(currentWeaponInfoPanel.CanUseTrial);

                View.btnReady.SetActive(false);
                View.btnEquip.SetActive(false);
            }

            if (View.btnTrial.activeSelf)
            {
                View.TrialButtonPrice.text = activeWeaponItem.GunSettings.TrialPrice.ToString();
            }

            // A running trial swaps the normal hint for the countdown hint. Tournament mode never
            // shows it.
            bool activeTrial = !isTournamentMode && currentWeaponInfoPanel.CurrentState.TrialTimestamp > 0;
            View.hint.SetActive(!activeTrial);
            View.trialHint.SetActive(activeTrial);
            if (activeTrial)
            {
                trialCountdownTime = bl_UtilityHelper.GetDateTime(currentWeaponInfoPanel.CurrentState.TrialTimestamp);
                // anyway forces the text to be written now, even if the seconds value matches the
                // last one written.
                UpdateTrialCountDown(anyway: true);
            }
        }

        /// <summary>
        /// Runs every frame from Update. It measures the time left against the store's UtcNow. On
        /// expiry it writes zero and ends the trial, which sets TrialTimestamp to 0, so later
        /// frames skip the body. ts.Hours is only the hours component, so whole days are not shown.
        /// </summary>
        void UpdateTrialCountDown(bool anyway = false)
        {
            if (IsTournament) return;
            
            WeaponState state = currentWeaponInfoPanel.CurrentState;
            if (state != null && state.TrialTimestamp != 0.0)
            {
                TimeSpan ts = trialCountdownTime.Subtract(DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.UtcNow);
                bool trialEnded = ts.TotalSeconds <= 0.0;
                // Example: a TimeSpan of 1:02:03 writes GetTimeFormat(1, 2, 3). The text is not
                // written again until ts.Seconds changes.
                if (ts.Seconds != trialLastSeconds || anyway || trialEnded)
                {
                    trialLastSeconds = ts.Seconds;

                    if (trialEnded)
                    {
                        View.trialHintCountdown.text = bl_UtilityHelper.GetTimeFormat(0, 0, 0);
                        DisactivateTrial(activeWeaponItem, currentWeaponInfoPanel.CurrentState);
                    }
                    else
                    {
                        View.trialHintCountdown.text = bl_UtilityHelper.GetTimeFormat(ts.Hours, ts.Minutes, ts.Seconds);
                    }
                }
            }
        }

        void Update()
        {
            UpdateTrialCountDown();
        }

        /// <summary>
        /// Needs activeWeaponItem to be set. It makes that gun the ready one, updates the loadout,
        /// and saves every loadout as JSON under "Loadouts".
        /// </summary>
        public void ApplyChanges(bool updatePrevios)
        {
            readySett = activeWeaponItem.GunSettings;

            SetPlayerWeaponID(activeWeaponItem.GunSettings.GunID, updatePrevios);

            PlayerSettingsData psd = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
            DontDestroyMonoSingleton<PlayFabManager>.Instance.SetUserData("Loadouts", JsonConvert.SerializeObject(psd.Loadouts), true);
        }

        /// <summary>
        /// Order: notify the rows, update and save the loadout, refresh the panel, track analytics,
        /// maybe show the skin banner, then refresh the character. The previous ID is kept in
        /// tournament mode or while this gun's trial is running.
        /// </summary>
        void OnEquipBtn()
        {
            if (OnReadyChanged != null)
            {
                OnReadyChanged(activeWeaponItem);
            }

            bool isTournamentMode = IsTournament;
            
            ApplyChanges(updatePrevios: !isTournamentMode && currentWeaponInfoPanel.CurrentState.TrialTimestamp == 0);
            currentWeaponInfoPanel.UpdateView(activeWeaponItem.GunSettings, readySett, false);
            DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackGuns(readySett.ItemID);

            int? skinWeaponGunId = currentWeaponInfoPanel.infoBlueprints.LastAssembledWeaponGunId;
            // The banner shows when the gun needs no blueprints, or when the last assembled
            // blueprint gun is this gun and CurrentLoadout is not 2.
            if (currentWeaponInfoPanel.GunSettings.BlueprintsNeeded == 0 || 
                ((skinWeaponGunId != null) && (skinWeaponGunId == readySett.GunID) && 
                (skinWeaponGunId != null) && DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings.CurrentLoadout != 2))
            {
                DontDestroyMonoSingleton<PromoIapManager>.Instance.ShowBannerSkinWeapon(readySett.GunID, false);
            }
            
            View.EquipmentLoadoutController.UpdateCharacter();
        }

        /// <summary>
        /// Clears the trial and drops the cached gun. If the expired gun is equipped, the previous
        /// ID is at least 0 and a row with that ID is listed, that gun is equipped again without
        /// moving the previous ID, and activeWeaponItem is restored afterward. Otherwise only the
        /// weapon states are saved, with true as the last argument. trialIsActive records whether
        /// the fallback ran.
        /// </summary>
        public void DisactivateTrial(WeaponItem weaponItem, WeaponState state)
        {
            state.TrialTimestamp = 0;

            EquipmentCustomizationController.RemoveCachedGunById(weaponItem.GunSettings.GunID,
                primary: type == Type.PrimaryWeapon);

            WeaponItem curWeaponItem = activeWeaponItem;

            var psd = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;

            bool trialIsActive = false;
            if (weaponItem.GunSettings.GunID == PlayerWeaponID)
            {
                // The fallback only runs when the previous gun has a row under WeaponContent.
                int previos = PreviosWeaponID;
                if (previos >= 0)
                {
                    WeaponItem[] weaponItems = WeaponContent.GetComponentsInChildren<WeaponItem>();
                    foreach (WeaponItem wi in weaponItems)
                    {
                        if (wi.GunSettings.GunID == previos)
                        {
                            activeWeaponItem = wi;
                            DontDestroyMonoSingleton<PlayFabManager>.Instance.SetUserData("Weapons", JsonConvert.SerializeObject(psd.Weapons), false);
                            if (OnReadyChanged != null)
                            {
                                OnReadyChanged(activeWeaponItem);
                            }
                            ApplyChanges(false);
                            currentWeaponInfoPanel.UpdateView(activeWeaponItem.GunSettings, readySett, false);
                            activeWeaponItem = curWeaponItem;
                            currentWeaponInfoPanel.UpdateView(activeWeaponItem.GunSettings, readySett, false);
                            trialIsActive = true;
                            break;
                        }
                    }
                }
            }

            if (!trialIsActive)
            {
                DontDestroyMonoSingleton<PlayFabManager>.Instance.SetUserData("Weapons", JsonConvert.SerializeObject(psd.Weapons), true);
                currentWeaponInfoPanel.UpdateView(activeWeaponItem.GunSettings, readySett, false);
            }
        }

        /// <summary>
        /// trialTime is in minutes, and 0 is treated as a refusal. Example: UtcNow 12:00 and
        /// trialTime 30 give an end at 12:30, stored as a Unix timestamp. The trial button disabled
        /// in OnTrialBtn is re-enabled, then the same equip path as OnEquipBtn runs.
        /// </summary>
        void ActivateTrial(int trialTime, WeaponState state, bool updatePrevios)
        {
            if (trialTime == 0)
            {
                Debug.LogWarning("ActivateTrial() trialTime can't be null");
                return;
            }

            DateTime date = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.UtcNow.AddMinutes(trialTime);
            state.TrialTimestamp = bl_UtilityHelper.GetUnixTimestamp(date);

            PlayerSettingsData psd = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
            DontDestroyMonoSingleton<PlayFabManager>.Instance.SetUserData("Weapons", JsonConvert.SerializeObject(psd.Weapons), false);

            if (this.View.btnTrial != null)
            {
                Button button = this.View.btnTrial.GetComponent<Button>();
                if (button != null)
                {
                    button.interactable = true;
                }
            }

            if (OnReadyChanged != null)
            {
                OnReadyChanged(activeWeaponItem);
            }

            ApplyChanges(updatePrevios);

            if (currentWeaponInfoPanel != null)
            {
                currentWeaponInfoPanel.UpdateView(activeWeaponItem.GunSettings, readySett, false);
            }

            DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackGuns(readySett.ItemID);
            DontDestroyMonoSingleton<AnalyticsManager>.Instance.TrackTrialWeapon();
        }

        /// <summary>
        /// Disables the trial button so repeated clicks cannot start more requests. It is
        /// re-enabled on a gold shortfall or in ActivateTrial.
        /// </summary>
        void OnTrialBtn()
        {
            if (View.btnTrial.activeSelf)
            {
                View.btnTrial.GetComponent<Button>().interactable = false;

                PlayerSettingsData psd = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
                
                bool updatePrevios = true;

                int trialPrice = activeWeaponItem.GunSettings.TrialPrice;
                // The state is captured now, but ActivateTrial reads activeWeaponItem only when
                // the callback runs.
                WeaponState state = currentWeaponInfoPanel.CurrentState;
                if (psd.Currency[PlayerCurrencyType.Golds] < trialPrice)
                {
                    View.btnTrial.GetComponent<Button>().interactable = true;

                    PopupNotEnoughCurrencyView popup =
                        DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupNotEnoughCurrencyView>();
                    if (popup != null)
                    {
                        popup.CurCurrencyType = CurrencyType.Gold;
                        // The popup is given the shortfall. Example: price 50 with 20 gold shows
                        // 30.
                        popup.Show(trialPrice - psd.Currency[PlayerCurrencyType.Golds]);
                    }
                    else
                    {
                        Debug.LogWarning("OnTrialBtn() can't get PopupNotEnoughCurrencyView");
                    }
                }
                else
                {
                    DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.GetTrial(activeWeaponItem.GunSettings.ItemID, (trialTime) =>
                    {
                        ActivateTrial(trialTime, state, updatePrevios);
                    });                    
                }
            }
        }

        /// <summary>
        /// Closes this screen first, then opens the customization screen through the loadout view.
        /// </summary>
        void OnSwitchCharacterBtn()
        {
            OnBackBtn();
            
            View.EquipmentLoadoutController.View.OnEquipmentBtnCustomizationClick();
        }

        void OnUnlockBtn()
        {
            PopupGetMoreExperienceView popup = DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupGetMoreExperienceView>();
            if (popup != null)
            {
                popup.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// If the gun has skins and the skins tab is on, that choice is saved before the screen is
        /// turned off and on, then restored by invoking the tab's click.
        /// </summary>
        void OnBuyPack()
        {
            bool rememberSkinsTab = (activeWeaponItem.GunSettings.Skins.Count > 0 && View.SkinsToggleButton != null
                                     && View.SkinsToggleButton.GetComponent<ToggleButton>().IsOn);

            // for "repairing" items iteractions after purchase
            this.gameObject.SetActive(false);
            this.gameObject.SetActive(true);
            
            if (rememberSkinsTab)
        {
           View.SkinsToggleButton.onClick.Invoke();
        }
        }
        
        /// <summary>
        /// A player with no loaded settings counts as level 0 and fails the requiredLevel check.
        /// </summary>
        bool CanEnterTournamentByPlayerLevel
        {
            get
            {
                var psData = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
                int currentLevel = psData != null ? psData.Progress.CurrentLevel : 0;
                return currentLevel >= GameOnManager.requiredLevel;
            }
        }
        
        /// <summary>
        /// Passes the manager and connection to the popup before showing it.
        /// </summary>
        void ShowPopupTournamentLocked()
        {
            PopupTournamentLockedView popupTourn =
                DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupTournamentLockedView>();
            if (popupTourn != null)
            {
                popupTourn.gameOnManager = gameOnManager;
                popupTourn.photonConnection = photonConnection;
                popupTourn.gameObject.SetActive(true);
            }
        }
        
        /// <summary>
        /// A player at the required level sees the next-tournament popup; anyone else sees the
        /// locked popup.
        /// </summary>
        void OnBtnTournamentInactiveClick()
        {
            if (CanEnterTournamentByPlayerLevel)
            {
                PopupNextTournamentSoonView popupNext =
                    DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupNextTournamentSoonView>();
                if (popupNext != null)
                {
                    popupNext.gameOnManager = gameOnManager;
                    popupNext.photonConnection = photonConnection;
                    popupNext.gameObject.SetActive(true);
                }
            }
            else
            {
                ShowPopupTournamentLocked();
            }
        }
        
        /// <summary>
        /// Does nothing without a manager. In tournament mode the career path opens. During a
        /// running event an eligible player opens the tournament path. Otherwise the
        /// next-tournament popup shows, and under-level players see the locked popup in both of the
        /// latter cases.
        /// </summary>
        void OnBtnTournamentClick()
        {
            if (gameOnManager != null)
            {
                bool tournamentMode = IsTournament;
                bool tournamentPeriod = false;
                if (!tournamentMode)
                {
                    if (gameOnManager.currentTournamentInfo != null)
                    {
                        GameOnManager.TournamentInfo curInfo = gameOnManager.currentTournamentInfo;
                        DateTime now = DateTime.Now;
                        // The window is checked against local DateTime.Now, the same clock the
                        // badge timer uses.
                        tournamentPeriod = now >= curInfo.dateStart && now <= curInfo.dateEnd;
                    }
                }

                if (tournamentMode)
                {
                    PopupGameModeView popupGameMode = DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupGameModeView>();
                    if (popupGameMode != null)
                    {
                        popupGameMode.tournamentMode = true;
                        popupGameMode.gameOnManager = gameOnManager;
                        popupGameMode.photonConnection = photonConnection;
                        popupGameMode.OnCareerButtonClick();
                    }
                }
                else if (tournamentPeriod)
                {
                    if (CanEnterTournamentByPlayerLevel)
                    {
                        PopupGameModeView popupGameMode = DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupGameModeView>();
                        if (popupGameMode != null)
                        {
                            popupGameMode.tournamentMode = false;
                            popupGameMode.gameOnManager = gameOnManager;
                            popupGameMode.photonConnection = photonConnection;
                            popupGameMode.OnTournamentButtonClick();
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
                        PopupNextTournamentSoonView popupNext =
                            DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupNextTournamentSoonView>();
                        if (popupNext != null)
                        {
                            popupNext.gameOnManager = gameOnManager;
                            popupNext.photonConnection = photonConnection;
                            popupNext.gameObject.SetActive(true);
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
        /// Opens the pack info popup for the first pack whose items include the active gun. Pack
        /// data is requested when no pack controllers exist yet. Nothing opens if no pack matches.
        /// </summary>
        void OnPacksBtn()
        {
            MainSceneConnection photonConnection = this.transform.root.GetComponent<MainSceneConnection>();
            if (photonConnection != null && activeWeaponItem != null)
            {
                MainSaleController packsController = photonConnection._menuHUDController.View.ShopController.View.PacksController.View.MainSaleController;
			    MainSaleView packsView = packsController.View;
                if (packsView.MainSaleItemControllers.Count == 0)
                {
				    packsController.GetLoadedDataNoParamTrnament();
                }
                PopupPackInfoView ppi = packsView.PopupPackInfo;
                if (ppi != null)
                {
                    foreach (var KP in packsView.MainSaleItemControllers)
                    {
                        var itemsType = KP.Value.View.ShopItemsData.itemsType;
                        if (itemsType != null && itemsType.Exists(x => x.itemId == activeWeaponItem.GunSettings.ItemID))
                        {
                            ppi.ShopItemsData = KP.Value.View.ShopItemsData;
                            ppi.BuyController = KP.Value.View.BuyController;
                            ppi.BuyController.View.Button = packsView.Button;
                            ppi.gameObject.SetActive(true);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hides this screen, shows the loadout screen, then saves the weapon states if a click
        /// marked them dirty.
        /// </summary>
        void OnBackBtn()
        {
            gameObject.SetActive(false);
            View.EquipmentLoadoutController.gameObject.SetActive(true);
            
            if (DontDestroyMonoSingleton<PlayFabManager>.IsAlive && saveStatesNeeded)
            {
                PlayerSettingsData psd = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
                DontDestroyMonoSingleton<PlayFabManager>.Instance.SetUserData("Weapons", JsonConvert.SerializeObject(psd.Weapons), true);
            }
        }
    }
}
