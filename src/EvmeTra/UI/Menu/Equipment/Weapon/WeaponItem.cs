/*
 * Represents one weapon entry in the equipment menu. UpdateView fills it from a gun's settings and
 * the player's saved weapon state, and UpdateStates turns that state into a single status badge.
 * Each frame, Update refreshes the upgrade and trial countdowns against the store's UTC clock.
 * When an upgrade timer ends, LevelUp fetches the time, checks again and saves the raised level;
 * when a trial ends, the work goes to the assigned EquipmentWeaponController. Clicks record the
 * item in the static CurrentDataId and raise the static OnItemClick, and the ready tick follows
 * the onReady action shared by all items.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using CytaVan.Common.Utils.PlayFab;
using System;
using CytaVan.Common.Utils.Singleton;
using Newtonsoft.Json;

namespace EvmeTra.UI.Menu.Equipment.Weapon
{
    /// <summary>
    /// Unity adds a ToggleButton alongside this component; Awake caches it and OnEnable subscribes
    /// to it without a null check.
    /// </summary>
    [RequireComponent(typeof(ToggleButton))]
    public class WeaponItem : MonoBehaviour 
    {
        [SerializeField]
        private Text titleText;
        [SerializeField]
        private GameObject readyTick;
        [SerializeField]
        private List<GameObject> notReadyTick;
        [SerializeField]
        private List<GameObject> blueprintsTick;

        [SerializeField]
        private GameObject uplockedState;

        [SerializeField]
        private GameObject readyToCreateState;

        [SerializeField]
        private GameObject trialState;

        [SerializeField]
        private Text trialCountDownText;

        [Header("Upgrade statuses")]

        [SerializeField]
        private GameObject readyState;
        [SerializeField]
        private GameObject inProcessState;
        [SerializeField]
        private Text countDownText;

        /// <summary>
        /// Shared by every WeaponItem. It is raised on a toggle click, and from UpdateView when the
        /// item is selected but ToggleSelected could not act.
        /// </summary>
        public static Action<WeaponItem> OnItemClick = null;

		private bool selectedItem   =   false;
		private bool lockedItem     =   false;
		private ToggleButton toggleButton;

        private RarityView rarityView;

        /// <summary>
        /// Stays -1 until UpdateView assigns it. ToggleSelected compares it with CurrentDataId to
        /// restore the selection.
        /// </summary>
        [NonSerialized]
        public int DataId = -1;

		public GunInitSettings GunSettings;
        private WeaponState weaponState;

		/// <summary>
		/// Static across all items: the DataId of the last clicked item. Null means nothing has
		/// been clicked yet, and the selected flag passed to UpdateView decides instead.
		/// </summary>
		public static int? CurrentDataId;

        /// <summary>
        /// Set from weaponState.Timestamp in UpdateStates and read only while that timestamp is
        /// non-zero, so its default value is never shown.
        /// </summary>
        private DateTime countdownTime = new DateTime();
        private DateTime trialCountdownTime = new DateTime();

        /// <summary>
        /// Holds the seconds component last written to the label, so the text is rewritten at most
        /// once per second change. -1 makes the first check pass.
        /// </summary>
        private int lastSeconds = -1;
        private int trialLastSeconds = -1;

        private bool withNotification;
        public bool WithNotification
        {
            get
            {
                return withNotification;
            }
        }

        public bool OtherCharacterItem;

        public string CharacterUid = string.Empty;

        private EquipmentWeaponController weaponController;
        public EquipmentWeaponController WeaponController
        {
            set
            {
                weaponController = value;
            }
        }

		private void Awake()
		{
			toggleButton    =   GetComponent<ToggleButton> ();
            ToggleSelected();
            rarityView = GetComponentInChildren<RarityView>();
		}

        /// <summary>
        /// Acts only while an upgrade timer is pending. Timestamp is zeroed first, so a repeated
        /// call finds 0 and does nothing. The player's whole Weapons list is then serialized and
        /// stored under "Weapons".
        /// </summary>
        private void LevelUpNow(bool sendAfter)
        {
            PlayerSettingsData ps = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
            if (ps != null)
            {
                if (weaponState != null)
                {
                    if (weaponState.Timestamp > 0)
                    {
                        weaponState.Timestamp = 0;
                        countDownText.text = bl_UtilityHelper.GetTimeFormat(0, 0, 0);

                        weaponState.UpgradeLevel++;
                        // Caps the level at the number of upgrade steps. With 3 steps, a level of
                        // 3 becomes 4 and is clamped back to 3.
                        weaponState.UpgradeLevel = Mathf.Min(weaponState.UpgradeLevel, GunSettings.Upgrade.Count);

                        weaponState.CanAccelerateForFree = true;
                        weaponState.MasteryScore = 0;

                        DontDestroyMonoSingleton<PlayFabManager>.Instance.SetUserData("Weapons", JsonConvert.SerializeObject(ps.Weapons), sendAfter);

                        inProcessState.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// Waits for GetTime to complete, then compares countdownTime with the store's UtcNow
        /// again. The level is raised only if that later reading is also at or past the end.
        /// </summary>
        private void LevelUp(bool sendAfter)
        {
            DontDestroyMonoSingleton<PlayFabManager>.Instance.GetTime(() => 
            {
                if (DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore != null)
                {
                    var timeSpan = countdownTime.Subtract(DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.UtcNow);
                    if (timeSpan.TotalSeconds <= 0)
                    {
                        LevelUpNow(sendAfter);
                    }
                }
            });
        }

        /// <summary>
        /// Returns early in tournament mode, when there is no saved state, or when no upgrade timer
        /// is running. Passing true forces a redraw.
        /// </summary>
        private void UpdateCountDown(bool anyway = false)
        {
            if (IsTournament)
            {
                return;
            }

            if (weaponState == null)
            {
                return;
            }

            if (weaponState.Timestamp == 0)
            {
                return;
            }

            var timeSpan = countdownTime.Subtract(DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.UtcNow);
            // Once the timer has expired, every frame takes the level-up branch until LevelUpNow
            // sets Timestamp to 0.
            var needLevelUp = timeSpan.TotalSeconds <= 0;

            // Only the seconds component is compared. For example, going from 00:01:07 to 00:01:06
            // rewrites the label, while further frames within the same second do not.
            if (timeSpan.Seconds != lastSeconds || anyway || needLevelUp)
            {
                lastSeconds = timeSpan.Seconds;

                if (needLevelUp)
                {
                    countDownText.text = bl_UtilityHelper.GetTimeFormat(0, 0, 0);
                    LevelUp(true);
                }
                else
                {
                    countDownText.text = bl_UtilityHelper.GetTimeFormat(timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
                }
            }
        }

        /// <summary>
        /// Works like UpdateCountDown, but for the trial timer. On expiry, the trial ends only when
        /// a WeaponController has been assigned; otherwise the label stays at zero.
        /// </summary>
        private void UpdateTrialCountDown(bool anyway = false)
        {
            if (IsTournament)
            {
                return;
            }

            if (weaponState == null)
            {
                return;
            }

            if (weaponState.TrialTimestamp == 0)
            {
                return;
            }

            var timeSpan = trialCountdownTime.Subtract(DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.UtcNow);
            var needLevelUp = timeSpan.TotalSeconds <= 0;

            if (timeSpan.Seconds != trialLastSeconds || anyway || needLevelUp)
            {
                trialLastSeconds = timeSpan.Seconds;

                if (needLevelUp)
                {
                    trialCountDownText.text = bl_UtilityHelper.GetTimeFormat(0, 0, 0);

                    if (weaponController != null)
                    {
                        // The controller receives this item and its state. Afterwards the trial
                        // badge is hidden and the blueprint icons are shown, which also clears
                        // Ready.
                        weaponController.DisactivateTrial(this, weaponState);
                        trialState.SetActive(false);
                        UpdateIcons(true);
                    }

                }
                else
                {
                    trialCountDownText.text = bl_UtilityHelper.GetTimeFormat(timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
                }
            }
        }

        private void Update()
        {
            UpdateCountDown();
            UpdateTrialCountDown();
        }

        /// <summary>
        /// Switches the toggle off, then toggles it back on if this is the current item: its DataId
        /// matches CurrentDataId, or nothing has been clicked yet and selectedItem is set. It
        /// returns false only when there is no ToggleButton, which lets UpdateView raise
        /// OnItemClick itself.
        /// </summary>
        private bool ToggleSelected()
        {
			if (toggleButton != null) {
				toggleButton.IsOn = false;
				if ((CurrentDataId == null && selectedItem) || CurrentDataId == DataId) {
					toggleButton.Toggle ();
				}
				return true;
			}
            return false;
        }

		private void OnEnable()
		{
            toggleButton.OnToggleButtonClick    +=  OnToggleButtonClick;
			toggleButton.OnToggleButtonChanged  +=  OnToggleButtonChanged;

		}

		private void OnDisable()
		{
            toggleButton.OnToggleButtonClick    -=  OnToggleButtonClick;
			toggleButton.OnToggleButtonChanged  -=  OnToggleButtonChanged;
		}

        /// <summary>
        /// Called through the onReady action with the item that became ready. Only the item with
        /// the same GunID keeps its ready tick; for example, readying gun 5 clears the tick on
        /// every other item. The blueprint tick returns for weapons that need blueprints, are not
        /// assembled and are not on trial.
        /// </summary>
        private void OnReadyChanged(WeaponItem item)
        {
            Ready = item.GunSettings.GunID == this.GunSettings.GunID;

            var showBlueprintsTick = false;
            if (!IsTournament && !lockedItem && GunSettings.BlueprintsNeeded != 0 && (weaponState == null || weaponState.TrialTimestamp == 0))
            {
                if (weaponState == null || !weaponState.Assembled)
                {
                    showBlueprintsTick = true;
                }
            }

            UpdateIcons(showBlueprintsTick);
        }

        public string Title
        {
            get
            {
                return titleText.text;
            }
        }

        public bool Locked
        {
            get
            {
                return lockedItem;
            }

            // Changing the lock state at once re-applies the locked and unlocked children under
            // the toggle's active state.
            set
            {
                lockedItem = value;
                if (toggleButton != null)
                {
                    SwitchLocked(toggleButton.ActiveState.transform);
                }
            }
        }

        /// <summary>
        /// Passing true shows the blueprint icons, hides the not-ready ones and forces Ready to
        /// false. Passing false hides the blueprint icons and makes the not-ready icons mirror
        /// !Ready.
        /// </summary>
        public void UpdateIcons(bool blueprints)
        {
            if (blueprints)
            {
                blueprintsTick.ForEach(go =>
                    {
                        go.SetActive(true);
                    });

                notReadyTick.ForEach(go =>
                    {
                        go.SetActive(false);
                    });

                Ready = false;
            }
            else
            {
                blueprintsTick.ForEach(go =>
                    {
                        go.SetActive(false);
                    });

                notReadyTick.ForEach(go =>
                    {
                        go.SetActive(!Ready);
                    });
            }
        }

        /// <summary>
        /// Looks up this gun's saved state and checks the cases in priority order: running upgrade
        /// timer, running trial, just unlocked, ready to forge, then ready to upgrade. The first
        /// match wins. The timer badges appear only while the toggle is off. In tournament mode
        /// every badge is hidden.
        /// </summary>
        public void UpdateStates(bool updateTrialCountDown = true)
        {
            if (GunSettings == null)
            {
                return;
            }

            var readyToUpgradeState = false;
            var readyToForgeState = false;
            var justUnlockedState = false;
            var upgradeState = false;
            var trialUpgrade = false;

            var ps = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
            // Find returns null when the player has no saved state for this gun, and the branches
            // below then leave every badge off.
            weaponState = ps.Weapons.Find(x => x.GunID == GunSettings.GunID);

            if (!ps.Tournament.TournamentMode)
            {
                if (weaponState != null)
                {
                    if (weaponState.Timestamp > 0)
                    {
                        countdownTime = bl_UtilityHelper.GetDateTime(weaponState.Timestamp);
                        UpdateCountDown(true);

                        if (toggleButton != null)
                        {
                            if (!toggleButton.IsOn)
                            {
                                upgradeState = weaponState.Timestamp > 0;
                            }
                        }
                    }

                    else if (weaponState.TrialTimestamp > 0)
                    {
                        trialCountdownTime = bl_UtilityHelper.GetDateTime(weaponState.TrialTimestamp);

                        if (updateTrialCountDown)
                        {
                            UpdateTrialCountDown(true);
                        }

                        if (toggleButton != null)
                        {
                            if (!toggleButton.IsOn)
                            {
                                trialUpgrade = weaponState.TrialTimestamp > 0;
                            }
                        }
                    }

                    else if (weaponState.JustUnlocked)
                    {
                        justUnlockedState = true;
                    }

                    else if (GunSettings.BlueprintsNeeded > 0 && weaponState.Blueprints >= GunSettings.BlueprintsNeeded && !weaponState.Assembled)
                    {
                        readyToForgeState = true;
                    }

                    else
                    {
                        // UpgradeLevel counts the upgrades already done, so the next step is
                        // Upgrade[nextLevel - 1]. At level 0 that is Upgrade[0]; at a level equal
                        // to Upgrade.Count, no further upgrade exists.
                        var nextLevel = weaponState.UpgradeLevel + 1;
                        if (!lockedItem)
                        {
                            if (weaponState.Assembled || GunSettings.BlueprintsNeeded == 0)
                            {

                                if (weaponState.Timestamp == 0 && !weaponState.WaitingForUpgrade)
                                {
                                    if (nextLevel > 0 && nextLevel <= GunSettings.Upgrade.Count)
                                    {
                                        var nextUpgrade = GunSettings.Upgrade[nextLevel - 1];

                                        // Weapon kits and parts come from the player's shared
                                        // progress, while mastery is tracked for each weapon.
                                        if (nextUpgrade.WeaponKits <= ps.Progress.WeaponKits && nextUpgrade.Parts <= ps.Progress.Parts &&
                                            nextUpgrade.MasteryScore <= weaponState.MasteryScore)
                                        {
                                            readyToUpgradeState = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            inProcessState.SetActive(upgradeState);
            trialState.SetActive(trialUpgrade);
            uplockedState.SetActive(justUnlockedState);
            readyToCreateState.SetActive(readyToForgeState);
            readyState.SetActive(readyToUpgradeState);

            // Only the three states that ask the player to act raise a notification; running
            // timers do not.
            withNotification = justUnlockedState || readyToForgeState || readyToUpgradeState;
        }

        /// <summary>
        /// Ready is stored as the active flag of readyTick, and it reads false when there is no
        /// tick object.
        /// </summary>
        private bool Ready
        {
            get
            {
                return readyTick != null ? readyTick.activeSelf : false;
            }
            set
            {
                if (readyTick != null && readyTick.activeSelf != value)
                {
                    readyTick.SetActive(value);
                }
            }
        }

        /// <summary>
        /// Clears the in-memory flag and returns true only if it was set. Nothing is saved here.
        /// </summary>
        public bool ResetJustUnlocked()
        {
            if (weaponState != null)
            {
                if (weaponState.JustUnlocked)
                {
                    weaponState.JustUnlocked = false;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns false when no player settings have loaded yet.
        /// </summary>
        private bool IsTournament
        {
            get
            {
                var ps = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
                if (ps != null)
                {
                    return ps.Tournament.TournamentMode;
                }

                return false;
            }
        }

        /// <summary>
        /// The state, GunSettings and DataId are set before UpdateStates(false) runs, because
        /// UpdateStates reads GunSettings. Passing false skips the trial countdown redraw.
        /// </summary>
        public void UpdateView(GunInitSettings sett, bool selected, bool ready, bool locked, ref Action<WeaponItem> onReady, int gId)
        {
            if (titleText != null)
            {
                titleText.text = MonoSingleton<CytaVan.Core.Localization>.Instance.GetValueByKey(sett.GunName);
            }

            if (rarityView != null)
            {
                rarityView.UpdateView(sett.Rarity);
            }

            var ps = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
            var isTournament = ps.Tournament.TournamentMode;
            weaponState = sett != null ?  ps.Weapons.Find(x => x.GunID == sett.GunID) : null; 
            
            GunSettings = sett;
            
            DataId = gId;
            UpdateStates(false);

            var showBlueprintsTick = false;
            // The blueprint tick is shown outside tournaments for unlocked guns that need
            // blueprints and are not assembled, and it is suppressed while a trial is running.
            if (!isTournament && !locked && sett.BlueprintsNeeded != 0)
            {
                if (weaponState == null || !weaponState.Assembled)
                {
                    showBlueprintsTick = true;
                }

                if (weaponState != null)
                {
                    if (weaponState.TrialTimestamp > 0)
                    {
                        showBlueprintsTick = false;
                    }
                }
            }

            blueprintsTick.ForEach(go =>
                {
                    go.SetActive(showBlueprintsTick);
                });

            notReadyTick.ForEach(go =>
                    {
                        go.SetActive(!showBlueprintsTick);
                    });
            
			lockedItem		= locked;
			selectedItem	= selected;

            Ready = ready;
            // Because onReady is passed by ref, this subscribes to the caller's own delegate
            // field. Each call adds another subscription.
            onReady += OnReadyChanged;

            // Passing true also updates preview icons on inactive children.
            var previews = GetComponentsInChildren<PreviewIcon>(true);
            foreach (var p in previews)
            {
                p.UpdateView(sett.PreviewIcon, true);
            }

			// Without a ToggleButton, a selected item announces itself directly through
			// OnItemClick.
			if (!ToggleSelected ()) {
				if (selectedItem) {
					if (OnItemClick != null) {
						OnItemClick (this);
					}
				}
			}

			if (toggleButton != null) {
				SwitchLocked (toggleButton.ActiveState.transform);
			}
        }

        /// <summary>
        /// Visits only the direct children of the parent, matching "locked" and "unlocked" in any
        /// case. Children with other names are left as they are.
        /// </summary>
        private void SwitchLocked(Transform parent)
        {
            foreach (Transform t in parent)
            {
                if (t.name.ToLower() == "locked")
                {
                    t.gameObject.SetActive(lockedItem);
                }
                else if (t.name.ToLower() == "unlocked")
                {
                    t.gameObject.SetActive(!lockedItem);
                }
            }
        }

        /// <summary>
        /// Re-evaluates the badges, because the in-process and trial badges depend on whether the
        /// toggle is on.
        /// </summary>
        void OnToggleButtonChanged (bool isOn, GameObject activeObject)
		{
			SwitchLocked (activeObject.transform);
            UpdateStates(false);
		}

        /// <summary>
        /// Records this item as the current selection for every WeaponItem before raising
        /// OnItemClick.
        /// </summary>
        void OnToggleButtonClick(bool isOn, GameObject activeObject)
        {
            CurrentDataId = DataId;
            selectedItem = isOn;
            SwitchLocked(activeObject.transform);

            if (OnItemClick != null)
            {
                OnItemClick(this);
            }
        }
    }
}
