/*
 * A Unity menu entry for one character-customization item that binds a data item, decides whether
 * it is locked, and shows its status badges and countdowns from the player's saved item states.
 * UpdateView sets the item's data and lock flag, reads the matching ItemState from
 * PlayFabManager's PlayerSettings, and calls UpdateStates to pick at most one status badge. Update
 * then ticks the upgrade and trial countdowns against the store's UtcNow. When an upgrade timer
 * ends, the level is raised and the whole Items dictionary is saved as JSON. When a trial ends,
 * the armor controller is told. Instances share the static OnItemClick event and CurrentDataId,
 * which records the last clicked armor item so ToggleSelected can restore that selection; a
 * caller-owned onReady delegate lets the item that became ready clear the ready tick on all the
 * others.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;
using UnityEngine.UI;
using UnityEngine.Serialization;

using Newtonsoft.Json;

using EvmeTra.UI.Menu.Equipment.Armor;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;


namespace EvmeTra.UI.Menu.Equipment
{
    /// <summary>
    /// Script that create menu item to customize character
    /// </summary>
    [RequireComponent(typeof(ToggleButton))]
    public class CustomizationItem : MonoBehaviour
    {
        /// <summary>
        /// Item category. Universe items compare by UniverseIcon and show no title; BodyArmor and
        /// LegsArmor are the only types that record CurrentDataId on click.
        /// </summary>
        public enum Type
        {
            Basics = 0,
            Hair,
            Beard,
            Accessories,
            BodyArmor,
            LegsArmor,
            Universe
        }

        #region Member variables
        [SerializeField] Text titleText;
        [SerializeField] GameObject readyTick;
        [SerializeField] List<GameObject> notReadyTick;
        [SerializeField] List<GameObject> blueprintsTick;

        /// <summary>
        /// Status badges that UpdateStates switches. Among these and readyState, the if/else chain
        /// there turns on at most one.
        /// </summary>
        [SerializeField] GameObject uplockedState;
        [SerializeField] GameObject readyToCreateState;
        [SerializeField] GameObject trialState;
        [SerializeField] Text trialCountDownText;
        [HeaderAttribute("Upgrade statuses")]
        [SerializeField] GameObject readyState;
        [SerializeField] GameObject inProcessState;
        [SerializeField] Text countDownText;

        /// <summary>
        /// Last rendered seconds component (0 to 59, not total seconds), so the text is rewritten
        /// about once per second; -1 forces the first render.
        /// </summary>
        int lastSeconds = -1;

        int trialLastSeconds = -1;

        /// <summary>
        /// Set by UpdateView or the Locked setter; a locked item gets no upgrade badge and no
        /// blueprint icons.
        /// </summary>
        bool lockedItem;

        public bool WithNotification {
            get {
                return withNotification;
            }
        }

        ToggleButton toggleButton;
        bool initialized;
       
        /// <summary>
        /// Static, so every instance shares one event; raised on a click and, from UpdateView, in
        /// one fallback case.
        /// </summary>
        public static Action<CustomizationItem> OnItemClick = null;
        RarityView rarityView;

        public Type TypeOfItem;

        public int DataId;
        public CustomizationDataItem DataItem;

        /// <summary>
        /// Filled from itemState.Timestamp in UpdateStates; the countdown methods read it only
        /// while the matching timestamp is nonzero.
        /// </summary>
        DateTime countdownTime = new DateTime();
        DateTime trialCountdownTime = new DateTime();

        ItemState itemState;

        /// <summary>
        /// Static selection shared by all items: set to DataId by an armor click, cleared when a
        /// non-armor item is bound, and read by ToggleSelected.
        /// </summary>
        public static int? CurrentDataId;

        bool clickOnNotification;
        bool withNotification;

        public bool OtherCharacterItem;

        /// <summary>
        /// Needed for trial expiry; without it, a trial that hits zero only shows zero time and is
        /// re-checked every frame.
        /// </summary>
        EquipmentArmorController armorController;
        public EquipmentArmorController ArmorController { set { armorController = value; } }
        #endregion


        /// <summary>
        /// ToggleSelected does nothing here unless DataItem was already assigned, because it needs
        /// both the button and the data.
        /// </summary>
        void Awake()
        {
            toggleButton = gameObject.GetComponent<ToggleButton>();
            ToggleSelected();
            rarityView = GetComponentInChildren<RarityView>();
        }

        /// <summary>
        /// Acts only while an upgrade timestamp is pending. Zeroing Timestamp first turns repeat
        /// calls into no-ops, so the level cannot rise twice for one timer. itemState is the same
        /// object held in ps.Items, so the change is part of what gets saved.
        /// </summary>
        void LevelUpNow(bool sendAfter)
        {
            if (itemState != null && itemState.Timestamp > 0)
            {
                itemState.Timestamp = 0;

                if (countDownText != null)
                {
                    countDownText.text = bl_UtilityHelper.GetTimeFormat(0, 0, 0);
                }

                ++itemState.UpgradeLevel;

                var bpi = DataItem as CustomizationCharacter.BodyPart.BodyPartItem;
                if (bpi != null)
                {
                    // Caps the level at the number of upgrade steps: with 3 steps, level 3 would
                    // become 4 and is clamped back to 3.
                    itemState.UpgradeLevel = Mathf.Min(itemState.UpgradeLevel, bpi.Upgrade.Count);
                }
                

                itemState.CanAccelerateForFree = true;

                var ps = PlayFabManager.Instance.PlayerSettings;
                if (ps != null)
                {
                    // Saves every item state, not just this one, as one JSON value under "Items";
                    // sendAfter is passed through unchanged.
                    PlayFabManager.Instance.SetUserData(
                        "Items",
                        JsonConvert.SerializeObject(ps.Items),
                        sendAfter);
                }

                if (inProcessState != null)
                    inProcessState.SetActive(false);
            }
        }

        void LevelUp(bool sendAfter)
        {
            // Rechecks the remaining time inside the GetTime callback, and applies the level-up
            // only if it is still zero or less at that point.
            PlayFabManager.Instance.GetTime(() => {
                if (countdownTime.Subtract(PlayFabManager.Instance.PlayFabStore.UtcNow).TotalSeconds <= 0)
                {
                    LevelUpNow(sendAfter);
                }
            });
        }

        /// <summary>
        /// Runs every frame from Update. anyway forces a redraw, as UpdateStates does right after
        /// loading the timer.
        /// </summary>
        void UpdateCountDown(bool anyway = false)
        {
            if (!IsTournament)
            {
                if (itemState != null && itemState.Timestamp != 0)
                {
                    var diff = countdownTime.Subtract(PlayFabManager.Instance.PlayFabStore.UtcNow);
                    bool zero = diff.TotalSeconds <= 0;
                    // A finished timer skips the seconds check, so LevelUp is requested on each
                    // frame until LevelUpNow clears Timestamp.
                    if (diff.Seconds != lastSeconds || anyway || zero)
                    {
                        lastSeconds = diff.Seconds;
                        if (zero)
                        {
                            countDownText.text = bl_UtilityHelper.GetTimeFormat(0, 0, 0);
                            LevelUp(true);
                        }
                        else
                        {
                            // Example: about 1.6 s left gives diff.Seconds 1 and GetTimeFormat(0,
                            // 0, 1).
                            countDownText.text = bl_UtilityHelper.GetTimeFormat(diff.Hours, diff.Minutes, diff.Seconds);
                        }
                        
                    }
                }
            }
        }

        /// <summary>
        /// Same per-second redraw as the upgrade countdown, but with its own last-seconds field and
        /// the trial end time.
        /// </summary>
        void UpdateTrialCountDown(bool anyway = false)
        {
            if (!IsTournament)
            {
                if (itemState != null && itemState.TrialTimestamp != 0)
                {
                    var diff = trialCountdownTime.Subtract(PlayFabManager.Instance.PlayFabStore.UtcNow);
                    bool zero = diff.TotalSeconds <= 0;
                    if (diff.Seconds != trialLastSeconds || anyway || zero)
                    {
                        trialLastSeconds = diff.Seconds;
                        if (zero)
                        {
                            trialCountDownText.text = bl_UtilityHelper.GetTimeFormat(0, 0, 0);

                            if (armorController != null)
                            {
                                armorController.DisactivateTrial(this, itemState);
                                trialState.SetActive(false);

                                // Once the trial is over, blueprint icons return and the Ready
                                // tick is cleared.
                                UpdateIcons(true);
                            }
                        }
                        else
                        {
                            trialCountDownText.text = bl_UtilityHelper.GetTimeFormat(diff.Hours, diff.Minutes, diff.Seconds);
                        }
                        
                    }
                }
            }
        }

        void Update()
        {
            UpdateCountDown();
            UpdateTrialCountDown();
        }

        /// <summary>
        /// Clears IsOn, then calls Toggle in two cases: when no armor selection is stored and the
        /// data item is active, or when the stored CurrentDataId equals this DataId. For example,
        /// with CurrentDataId 5, only the item with DataId 5 gets Toggle, whatever its IsActive
        /// value. Returns false only when the button or data item is missing.
        /// </summary>
        public bool ToggleSelected()
        {
            if (toggleButton != null && DataItem != null)
            {
                toggleButton.IsOn = false;
                if (CurrentDataId != null || !DataItem.IsActive)
                {
                    if (CurrentDataId == DataId && CurrentDataId != null)
                    {
                        toggleButton.Toggle();
                    }
                }
                else
                {
                    toggleButton.Toggle();
                }

                return true;
            }

            return false;
        }
			
        /// <summary>
        /// Subscriptions are paired with OnDisable; toggleButton comes from Awake, which runs
        /// before OnEnable.
        /// </summary>
        void OnEnable()
        {
            toggleButton.OnToggleButtonClick += OnToggleButtonClick;
            toggleButton.OnToggleButtonChanged += OnToggleButtonChanged;
        }

        void OnDisable()
        {
            toggleButton.OnToggleButtonClick -= OnToggleButtonClick;
            toggleButton.OnToggleButtonChanged -= OnToggleButtonChanged;
        }

        /// <summary>
        /// Attached to the caller's onReady delegate by UpdateView and invoked with the item that
        /// became ready. Only items matching it keep the Ready tick. this.Equals(null) is true for
        /// a destroyed Unity object that is still subscribed, so it returns early.
        /// </summary>
        void OnReadyChanged(CustomizationItem item)
        {
            if (this.Equals(null))
                return;
            
            if (TypeOfItem == Type.Universe)
            {
                Ready = item.DataItem.UniverseIcon == DataItem.UniverseIcon;
            }
            else
            {
                Ready = item.DataItem.Uid == DataItem.Uid;

                var needAssembleImg = false;
                if (!IsTournament && !lockedItem && this.DataItem is CustomizationCharacter.BodyPart.BodyPartItem && ((CustomizationCharacter.BodyPart.BodyPartItem)this.DataItem).BlueprintsNeeded != 0)
                {
                    // Loads the saved state on demand if UpdateStates has not yet filled it.
                    if (this.itemState == null)
                    {
                        PlayerSettingsData ps = PlayFabManager.Instance.PlayerSettings;
                        ps.Items.TryGetValue(DataItem.Uid, out this.itemState);
                    }
                    if (this.itemState == null || !this.itemState.Assembled)
                    {
                        needAssembleImg = true;
                    }
                    // An active trial overrides the unassembled case, so no blueprint icon is
                    // shown during a trial.
                    if (this.itemState != null && this.itemState.TrialTimestamp > 0)
                    {
                        needAssembleImg = false;
                    }
                }

                UpdateIcons(needAssembleImg);
            }
          
        }

        public string Title {
            get {
                return titleText.text;
            }
        }

        public bool IsActive {
            get {
                return toggleButton != null ? toggleButton.IsOn : false;
            }
        }

        public bool Locked {
            get {
                return lockedItem;
            }

            // Only refreshes the locked and unlocked children of the active state; badges stay as
            // they are until UpdateStates runs again.
            set {
                lockedItem = value;
                if (toggleButton != null)
                {
                    SwitchLocked(toggleButton.ActiveState.transform);
                }
            }
        }

        /// <summary>
        /// true shows blueprint icons, hides not-ready ticks and clears Ready. false hides
        /// blueprint icons and shows not-ready ticks only when not Ready.
        /// </summary>
        public void UpdateIcons(bool blueprints)
        {
            if (blueprints)
            {
                blueprintsTick.ForEach(go => go.SetActive(true));
                notReadyTick.ForEach(go => go.SetActive(false));
                Ready = false;
            }
            else
            {
                blueprintsTick.ForEach(go => go.SetActive(false));
                notReadyTick.ForEach(go => go.SetActive(!Ready));
            }
        }

        /// <summary>
        /// Clears the flag only in memory, with nothing saved here; returns whether it was set.
        /// </summary>
        public bool ResetJustUnlocked() {
            if (itemState != null && itemState.JustUnlocked) {
                itemState.JustUnlocked = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Does nothing unless the in-process, ready, ready-to-create and unlocked badges all
        /// exist. Order of the checks: a running upgrade timer, then a trial, then just unlocked,
        /// then ready to create, then upgrade affordability. In tournament mode every badge is
        /// turned off.
        /// </summary>
        public void UpdateStates(bool updateTrialCountDown = true)
        {
            if (inProcessState == null || readyState == null || readyToCreateState == null || uplockedState == null)
                return;
			
            bool readyToCreate = false;
            bool justUnlocked = false;
            bool readyToUpgrade = false;

            bool isTime = false;
            bool isTrial = false;

            PlayerSettingsData ps = PlayFabManager.Instance.PlayerSettings;

            if (!ps.Items.TryGetValue(DataItem.Uid, out itemState))
                itemState = null;

            if (!ps.Tournament.TournamentMode)
            {
                if (itemState != null)
                {
                    if (itemState.Timestamp > 0)
                    {
                        countdownTime = bl_UtilityHelper.GetDateTime(itemState.Timestamp);

                        UpdateCountDown(true);

                        // The in-process badge is hidden while this item's toggle is on, though
                        // the countdown keeps running.
                        if (toggleButton != null && !toggleButton.IsOn)
                        {
                            isTime = itemState.Timestamp > 0;
                        }
                    }
                    else if (itemState.TrialTimestamp > 0)
                    {
                        trialCountdownTime = bl_UtilityHelper.GetDateTime(itemState.TrialTimestamp);

                        if (updateTrialCountDown)
                        {
                            UpdateTrialCountDown(true);
                        }

                        isTrial = itemState.TrialTimestamp > 0;
                    }
                    else
                    {
                        var bpi = this.DataItem as CustomizationCharacter.BodyPart.BodyPartItem;
                        if (itemState.JustUnlocked)
                        {
                            justUnlocked = true;
                        }
                        else if (bpi.BlueprintsNeeded > 0 && itemState.Blueprints >= bpi.BlueprintsNeeded && 
                            !itemState.Assembled)
                        {
                            readyToCreate = true;
                        }
                        else
                        {
                            // Example: UpgradeLevel 1 gives nextLevel 2 and reads Upgrade[1]; with
                            // only 2 steps, level 2 gives nextLevel 3, which is out of range, so
                            // no badge.
                            int nextLevel = itemState.UpgradeLevel + 1;

                            if (!lockedItem)
                            {
                                if ((itemState.Assembled || bpi.BlueprintsNeeded == 0) && itemState.Timestamp == 0 && !itemState.WaitingForUpgrade)
                                {
                                    if (nextLevel > 0 && nextLevel <= bpi.Upgrade.Count)
                                    {
                                        var currentUpgrade = bpi.Upgrade[nextLevel - 1];
                                        // Both the ArmorKits and Parts balances must cover the
                                        // next step's cost.
                                        readyToUpgrade = (ps.Progress.ArmorKits >= currentUpgrade.ArmorKits && ps.Progress.Parts >= currentUpgrade.Parts) ? true : false;
                                    }

                                }
                            }
                        }
                    }
                }
            }

            inProcessState.SetActive(isTime);
            if (trialState != null)
            {
                trialState.SetActive(isTrial);
            }
            uplockedState.SetActive(justUnlocked);
            readyToCreateState.SetActive(readyToCreate);
            readyState.SetActive(readyToUpgrade);

            // Keeps the value from before this refresh.
            clickOnNotification = withNotification;
            withNotification = justUnlocked || readyToCreate || readyToUpgrade;
        }

        /// <summary>
        /// The readyTick object's active flag is the stored value; the setter touches it only when
        /// it changes.
        /// </summary>
        public bool Ready {
            get {
                return readyTick.activeSelf;
            }
            private set {
                if (readyTick.activeSelf != value) {
                    readyTick.SetActive(value);
                }
            }
        }

        /// <summary>
        /// False while PlayerSettings is not loaded.
        /// </summary>
        bool IsTournament {
            get {
                PlayerSettingsData ps = PlayFabManager.Instance.PlayerSettings;
                if (ps != null)
                {
                    return ps.Tournament.TournamentMode;
                }

                return false;
            }
        }

        /// <summary>
        /// unlocked below 0 derives the lock from prices, inventory and level; 0 forces locked; any
        /// positive value forces unlocked.
        /// </summary>
        public void UpdateView(CustomizationDataItem dataItem, CustomizationItem.Type type,
            int dataId, ref Action <CustomizationItem> onReady, bool isReady, int unlocked = -1)
        {
            this.DataItem = dataItem;

            if (rarityView != null) {
                rarityView.UpdateView(dataItem.Rarity);
            }

            if (titleText != null) {
                titleText.text = (type == Type.Universe) ? string.Empty : MonoSingleton<CytaVan.Core.Localization>.Instance.GetValueByKey(DataItem.Name);
            }

            PlayerSettingsData ps = PlayFabManager.Instance.PlayerSettings;
            // Returning here leaves TypeOfItem and DataId as they were and leaves OnReadyChanged
            // unsubscribed.
            if (ps == null)
                return;
			
            bool tournamentMode = ps.Tournament.TournamentMode;

            if (unlocked < 0)
            {
                string itemId = dataItem.Uid;
                // Character entries are checked in the inventory by ItemId rather than Uid.
                if (dataItem is CustomizationCharacter)
                    itemId = ((CustomizationCharacter)dataItem).ItemId;

                var inventoryHasItem = PlayFabManager.Instance.PlayFabStore.HasItemInInventoty(itemId);

                //if it has a price and not in inventory or level < needed then it's locked
                bool hasBuyPrice = dataItem.VirtualCurrencyPrices.ContainsKey(PlayerCurrencyType.Golds) && dataItem.VirtualCurrencyPrices[PlayerCurrencyType.Golds] != 0;
                if (!hasBuyPrice)
                    hasBuyPrice = dataItem.VirtualCurrencyPrices.ContainsKey(PlayerCurrencyType.Credits) && dataItem.VirtualCurrencyPrices[PlayerCurrencyType.Credits] != 0;

                // Priced or pack items stay locked until owned; after that, and for free items,
                // the level rule applies. Example: level 4 with LevelToUnlock 5 is locked, unless
                // in tournament mode.
                if (dataItem.InPack || hasBuyPrice)
                {
                    if (!inventoryHasItem)
                    {
                        lockedItem = true;
                    }
                    else
                    {
                        lockedItem = !tournamentMode && ps.Progress.CurrentLevel < dataItem.LevelToUnlock;
                    }
                }
                else
                {
                    lockedItem = !tournamentMode && ps.Progress.CurrentLevel < dataItem.LevelToUnlock;
                }

            }
            else
            {
                lockedItem = unlocked == 0 ? true : false;
            }

            if (!ps.Items.TryGetValue(dataItem.Uid, out itemState))
                itemState = null;

            // false skips drawing the trial text now; Update draws it next frame, since
            // trialLastSeconds starts at -1.
            UpdateStates(false);

            bool needSetImg = false;
            if (!tournamentMode && !lockedItem && dataItem is CustomizationCharacter.BodyPart.BodyPartItem && ((CustomizationCharacter.BodyPart.BodyPartItem)dataItem).BlueprintsNeeded != 0)
            {
                if (itemState == null || !itemState.Assembled)
                {
                    needSetImg = true;
                }
                if (itemState != null && itemState.TrialTimestamp > 0)
                {
                    needSetImg = false;
                }
            }

            blueprintsTick.ForEach(go => go.SetActive(needSetImg));
            // Unlike UpdateIcons, not-ready ticks here follow the blueprint flag rather than
            // Ready.
            notReadyTick.ForEach(go => go.SetActive(!needSetImg));

            this.TypeOfItem = type;
            this.DataId = dataId;

            this.Ready = isReady;

            // Subscribes only on the first bind, so rebinding does not attach the handler twice;
            // ref lets this change the caller's delegate.
            if (!initialized)
            {
                onReady += OnReadyChanged;
            }

            PreviewIcon[] previewIcons = GetComponentsInChildren<PreviewIcon>(true);
            foreach (PreviewIcon icon in previewIcons)
            {
                icon.UpdateView((type == Type.Universe) ? DataItem.UniverseIcon : DataItem.PreviewIcon,
                    false);
            }

            // Binding a non-armor item drops the stored armor selection, so ToggleSelected falls
            // back to IsActive.
            if (TypeOfItem != Type.LegsArmor && TypeOfItem != Type.BodyArmor)
            {
                if (CurrentDataId != null)
                {
                    CurrentDataId = null;
                }
            }

            if (toggleButton == null)
                toggleButton = gameObject.GetComponent<ToggleButton>();

            // ToggleSelected returns false only when the button or data item is missing, so this
            // fires only then, and only for an active item.
            if (!ToggleSelected() && DataItem.IsActive)
            {
                if (OnItemClick != null)
                {
                    OnItemClick(this);
                }
            }

            if (toggleButton != null)
            {
                SwitchLocked(toggleButton.ActiveState.transform);
            }

            initialized = true;
        }

        /// <summary>
        /// Scans direct children only, matching "locked" and "unlocked" without regard to case;
        /// other children are left alone.
        /// </summary>
        void SwitchLocked(Transform parent)
        {
            foreach (Transform trans in parent)
            {
                if (trans.name.ToLower() == "locked")
                {
                    trans.gameObject.SetActive(lockedItem);
                }
                else if (trans.name.ToLower() == "unlocked")
                {
                    trans.gameObject.SetActive(!lockedItem);
                }
            }
        }

        void OnToggleButtonChanged(bool isOn, GameObject activeObject)
        {
            SwitchLocked(activeObject.transform);
            // isTime depends on IsOn, so the badges are re-evaluated after each toggle change.
            UpdateStates(false);
        }

        void OnToggleButtonClick(bool isOn, GameObject activeObject)
        {
            if (TypeOfItem == Type.LegsArmor || TypeOfItem == Type.BodyArmor)
            {
                // Stored before listeners are notified, so handlers and later ToggleSelected calls
                // see the new selection.
                CurrentDataId = DataId;
            }

            SwitchLocked(activeObject.transform);

            if (OnItemClick != null)
            {
                OnItemClick(this);
            }
        }

    }
}
