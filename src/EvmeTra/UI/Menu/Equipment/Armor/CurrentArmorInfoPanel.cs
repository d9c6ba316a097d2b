/*
 * Shows the details of one armor item and how it compares with a second item. The three-argument
 * UpdateView stores that comparison item, sets rarity and description, and then calls the
 * two-argument UpdateView. That method runs the header, parameters, general info panel and upgrade
 * states in order. The steps share the fields locked and state, and the upgrade states read which
 * info panels the previous step turned on, so the order must stay as it is. The method then
 * scrolls to the top, refreshes the scroll arrows on the next frame and raises OnViewUpdated.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using CytaVan.Common.Utils;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Core;
using UnityEngine;
using UnityEngine.UI;
using BodyPart = EvmeTra.UI.Menu.Equipment.CustomizationCharacter.BodyPart;

namespace EvmeTra.UI.Menu.Equipment.Armor
{
    public class CurrentArmorInfoPanel : MonoBehaviour
    {
        [Header("Header")]
        [SerializeField]
        private Text itemName;
        [SerializeField]
        private List<Text> upgradeLevelText;

        [Header("Upgrade States")]
        [SerializeField]
        private GameObject states;
        [SerializeField]
        private GameObject defaultState;
        [SerializeField]
        private GameObject trialState;
        [SerializeField]
        private GameObject readyState;
        [SerializeField]
        private GameObject inProgressState;
        [SerializeField]
        private GameObject lockedState;

        [Header("General Info Panels")]
        [SerializeField]
        private ArmorGeneralInfoLockedPanel infoLocked;
        [SerializeField]
        private ArmorGeneralInfoBlueprintsPanel infoBlueprints;
        [SerializeField]
        private ArmorGeneralInfoUpgradePanel infoUpgrade;

        [Header("Parameters")]
        [SerializeField]
        private CurrentArmorParameter defenceParameter;
        [SerializeField]
        private ItemRatioView defenceRatioView;

        [SerializeField]
        private GameObject upArrow;

        [SerializeField]
        private GameObject downArrow;



        [SerializeField]
        private ScrollRect scrollRect;

        [SerializeField]
        private RarityView rarityView;

        [SerializeField]
        private RarityView rarityNameView;

        [SerializeField]
        private Text description;

        [SerializeField]
        private GameObject tournamentHint;

        [Header("Skins")]
        [SerializeField]
        private EquipmentSkinsController skinsController;
        [SerializeField]
        private GameObject skinsAvailableState;
        [SerializeField]
        private GameObject skinsUnavailableState;
        [SerializeField]
        private GameObject skinsBadgeNew;

        /// <summary>
        /// Raised at the end of the two-argument UpdateView and passed its updateItems flag, which
        /// defaults to false.
        /// </summary>
        public Action<bool> OnViewUpdated;

        /// <summary>
        /// If no RarityView is assigned in the Inspector, the first one found in the children is
        /// used and made visible.
        /// </summary>
        private void Awake()
        {
            if (rarityView == null)
            {
                rarityView = GetComponentInChildren<RarityView>();
                rarityView.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Keeps the rarity view's visibility in step with the panel's enabled state.
        /// </summary>
        private void OnEnable()
        {
            if (rarityView != null)
                rarityView.gameObject.SetActive(true);
        }

        private void OnDisable()
        {
            if (rarityView != null)
                rarityView.gameObject.SetActive(false);
        }

        public ItemState CurrentState { get { return state; } }
        public BodyPart.BodyPartItem BodyPartItem { get { return bodyPartItem; } }

        /// <summary>
        /// Content shorter than one unit hides both arrows. Otherwise a normalized position of 1 is
        /// the top, so the up arrow hides only near the top and the down arrow only near the
        /// bottom; at 0.5 both show.
        /// </summary>
        public void OnScrollChanged(ScrollRect scroll)
        {
            if (upArrow != null && downArrow != null)
            {
                if (scroll.content.sizeDelta.y < 1.0f)
                {
                    upArrow.SetActive(false);
                    downArrow.SetActive(false);
                }
                else
                {
                    upArrow.SetActive(scroll.verticalNormalizedPosition < 0.99f);
                    downArrow.SetActive(scroll.verticalNormalizedPosition > 0.01f);
                }
            }
        }

        #region UpdateView
        /// <summary>
        /// Recomputed by each UpdateHeaderView, then read by the parameter, info panel and state
        /// steps.
        /// </summary>
        private bool locked = false;
        private bool lockedInPack = false;
        private bool tournamentOnly = false;
        private ItemState state;
        private BodyPart.BodyPartItem bodyPartItem;

        /// <summary>
        /// State of the comparison item. readyItem persists across calls to the two-argument
        /// UpdateView, and readySt is reset on each header update.
        /// </summary>
        private ItemState readySt;
        private BodyPart.BodyPartItem readyItem;

        /// <summary>
        /// Locked when the player level is below LevelToUnlock. Pack and tournament-only items that
        /// are not in the inventory are always locked. In tournament mode the level lock is lifted,
        /// unless the item is locked in a pack or is tournament-only and not owned.
        /// </summary>
        private void UpdateHeaderView(string type)
        {
            itemName.GetComponent<LocalizationTextUI>().LocalizationKey = bodyPartItem.Name;

            PlayerSettingsData data = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
            locked = data.Progress.CurrentLevel < bodyPartItem.LevelToUnlock;

            lockedInPack = false;
            tournamentOnly = false;
            if (bodyPartItem.InPack &&
                !DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.HasItemInInventoty(bodyPartItem.Uid))
            {
                locked = true;
                lockedInPack = true;
            }

            if (bodyPartItem.TournamentOnly &&
                !DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.HasItemInInventoty(bodyPartItem.Uid))
            {
                locked = true;
                tournamentOnly = true;
            }
            else if (!lockedInPack && data.Tournament.TournamentMode)
            {
                locked = false;
            }

            // A missing state is created and stored in player data, so the later steps and the
            // skins controller all share that same instance.
            if (!data.Items.TryGetValue(bodyPartItem.Uid, out state))
            {
                state = new ItemState(type);
                data.Items.Add(bodyPartItem.Uid, state);
            }

            readySt = null;
            // readySt stays null when there is no comparison item; otherwise it is fetched or
            // created in the same way as state.
            if (readyItem != null && !data.Items.TryGetValue(readyItem.Uid, out readySt))
            {
                readySt = new ItemState(type);
                data.Items.Add(readyItem.Uid, readySt);
            }

            // During a trial the header shows the maximum level: with 5 upgrades and an active
            // trial it shows "5".
            int upgradeLevel = state.TrialTimestamp == 0 ? state.UpgradeLevel : bodyPartItem.Upgrade.Count;
            foreach (var item in upgradeLevelText)
            {
                item.text = upgradeLevel.ToString();
            }
        }

        /// <summary>
        /// Relies on the activeSelf of infoBlueprints and infoUpgrade as set by
        /// UpdateGeneralInfoPanel, so it must run after that method.
        /// </summary>
        private void UpdateUpgradeStates()
        {
            if (bodyPartItem.Upgrade.Count == 0)
            {
                states.SetActive(false);
                return;
            }

            bool tournamentMode = IsTournament;

            // Equivalent to !tournamentMode || locked; in tournament mode the state badges appear
            // only for locked items.
            if (tournamentMode == false || (tournamentMode && locked == true))
            {
                states.SetActive(true);

                PlayerSettingsData data = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;

                // The locked badge also shows while the blueprints panel is visible and no trial
                // has started, and it hides all the other badges.
                lockedState.SetActive(locked || (infoBlueprints.gameObject.activeSelf && state.TrialTimestamp <= 0));
                if (lockedState.activeSelf)
                {
                    defaultState.SetActive(false);
                    inProgressState.SetActive(false);
                    readyState.SetActive(false);
                    trialState.SetActive(false);
                    return;
                }

                // Priority is: upgrade in progress, then trial, then ready or default depending on
                // whether an upgrade is affordable.
                inProgressState.SetActive(infoUpgrade.InProgress);
                if (infoUpgrade.InProgress)
                {
                    readyState.SetActive(false);
                    defaultState.SetActive(false);
                    trialState.SetActive(false);
                }
                else if (state.TrialTimestamp > 0)
                {
                    readyState.SetActive(false);
                    defaultState.SetActive(false);
                    trialState.SetActive(true);
                }
                else
                {
                    defaultState.SetActive(!infoUpgrade.CanUpgrade);
                    readyState.SetActive(infoUpgrade.CanUpgrade);
                    trialState.SetActive(false);
                }
            }
            else
            {
                states.SetActive(false);
            }
        }

        private bool IsTournament
        {
            get
            {
                PlayerSettingsData data = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
                if (data != null)
                {
                    return data.Tournament.TournamentMode;
                }

                return false;
            }
        }

        /// <summary>
        /// defenseValue belongs to the shown item and realDefenseValue to the comparison item. An
        /// upgrade level L uses Upgrade[L-1]. Level 0 or an out-of-range level keeps a newly
        /// constructed upgrade. A trial uses the last upgrade. Example: Amount 10 at level 2 with
        /// Upgrade[1].Amount 4.6 gives RoundToInt(14.6) = 15. In tournament mode the fixed
        /// Tournament.Amount is used instead.
        /// </summary>
        private void UpdateParams()
        {
            int realDefenseValue = -1;
            int defenseValue = -1;

            if (readyItem != null && readySt != null)
            {
                if (IsTournament)
                {
                    realDefenseValue = Mathf.RoundToInt(readyItem.Tournament.Amount);
                }
                else
                {
                    var upgrade = new BodyPart.BodyPartItem.BodyPartItemUpgrade();
                    if (readySt.UpgradeLevel > 0 && readySt.UpgradeLevel <= readyItem.Upgrade.Count)
                        upgrade = readyItem.Upgrade[readySt.UpgradeLevel - 1];

                    if (readySt.TrialTimestamp > 0)
                        upgrade = readyItem.Upgrade[readyItem.Upgrade.Count - 1];

                    realDefenseValue = Mathf.RoundToInt(readyItem.Amount + upgrade.Amount);
                }
            }

            if (IsTournament)
            {
                defenseValue = Mathf.RoundToInt(bodyPartItem.Tournament.Amount);
            }
            else
            {
                BodyPart.BodyPartItem.BodyPartItemUpgrade upgradePart = new BodyPart.BodyPartItem.BodyPartItemUpgrade();
                if (state.UpgradeLevel > 0 && state.UpgradeLevel <= bodyPartItem.Upgrade.Count)
                    upgradePart = bodyPartItem.Upgrade[state.UpgradeLevel - 1];

                if (state.TrialTimestamp > 0)
                    upgradePart = bodyPartItem.Upgrade[bodyPartItem.Upgrade.Count - 1];

                defenseValue = Mathf.RoundToInt(bodyPartItem.Amount + upgradePart.Amount);
            }

            // With no comparison item, both values are equal, so no plus or minus bar is drawn.
            if (realDefenseValue < 0)
                realDefenseValue = defenseValue;

            defenceParameter.UpdateView(defenseValue, realDefenseValue);

            // 1 when the shown item is stronger, -1 when weaker and 0 when equal; for example 15
            // against 12 gives 1.
            int sign = defenseValue > realDefenseValue ? 1 : (defenseValue < realDefenseValue ? -1 : 0);
            defenceRatioView.UpdateView(defenseValue, sign, locked);
        }

        /// <summary>
        /// True only outside tournaments, while the blueprints panel is showing and no trial has
        /// ever started (TrialTimestamp exactly 0).
        /// </summary>
        public bool CanUseTrial
        {
            get
            {
                return IsTournament == false && infoBlueprints.gameObject.activeSelf && state.TrialTimestamp == 0;
            }
        }

        public bool Locked { get { return locked; } }
        public bool LockedInPack { get { return lockedInPack; } }

        public bool TournamentOnly { get { return tournamentOnly; } }

        /// <summary>
        /// Branches are checked in order: tournament mode, then locked, then blueprints still
        /// missing, then enough blueprints but not assembled, and otherwise the upgrade panel. Only
        /// the first match runs.
        /// </summary>
        private void UpdateGeneralInfoPanel()
        {
            string icon = bl_UtilityHelper.CheckIconFormat(bodyPartItem.PreviewIcon);
            Sprite previewIcon =
                    Resources.Load<Sprite>("Textures/GUI/Images_Items/" + icon);

            infoLocked.gameObject.SetActive(locked);

            bool tournamentMode = IsTournament;
            // The tournament hint is hidden outside tournaments; inside them it shows only for
            // unlocked items.
            if (tournamentMode == false)
            {
                tournamentHint.SetActive(false);
            }

            if (tournamentMode)
            {
                infoUpgrade.gameObject.SetActive(locked == false);
                infoBlueprints.gameObject.SetActive(false);
                tournamentHint.SetActive(locked == false);

                if (locked == false)
                {
                    var upgradePanelInfo = new ArmorGeneralInfoUpgradePanel.UpgradePanelInfo();
                    // In tournaments the upgrade panel gets empty upgrade info with level 0 of 1.
                    infoUpgrade.UpdateView(previewIcon, 0, 1, upgradePanelInfo, this);
                }
                else
                {
                    infoLocked.UpdateView(previewIcon, 0, 0, bodyPartItem.InPack, bodyPartItem.TournamentOnly);
                }
            }
            else if (locked)
            {
                infoBlueprints.gameObject.SetActive(false);
                infoUpgrade.gameObject.SetActive(false);
                int playerLvl = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings.Progress.CurrentLevel;
                infoLocked.UpdateView(previewIcon, playerLvl, bodyPartItem.LevelToUnlock, bodyPartItem.InPack, bodyPartItem.TournamentOnly);
            }
            else if (state.Blueprints < bodyPartItem.BlueprintsNeeded)
            {
                infoBlueprints.gameObject.SetActive(true);
                infoUpgrade.gameObject.SetActive(false);
                infoBlueprints.UpdateView(previewIcon, state.Blueprints, bodyPartItem.BlueprintsNeeded, false, bodyPartItem, state, this);
            }
            else if (state.Blueprints >= bodyPartItem.BlueprintsNeeded &&
                     state.Assembled == false &&
                     bodyPartItem.BlueprintsNeeded != 0)
            {
                infoBlueprints.gameObject.SetActive(true);
                infoUpgrade.gameObject.SetActive(false);
                infoBlueprints.UpdateView(previewIcon, state.Blueprints, bodyPartItem.BlueprintsNeeded, true, bodyPartItem, state, this);
            }
            else
            {
                // The item is usable and either needs no blueprints or is assembled, so the
                // upgrade panel shows the countdown, prices and the next upgrade step.
                infoUpgrade.gameObject.SetActive(true);
                infoBlueprints.gameObject.SetActive(false);
                var upgradePanelInfo = new ArmorGeneralInfoUpgradePanel.UpgradePanelInfo();
                upgradePanelInfo.countdownTime = bl_UtilityHelper.GetDateTime(state.Timestamp);

                // Level L's next upgrade sits at index L, so its price is read there. A level
                // above the maximum is clamped back and written into the shared state.
                if (state.UpgradeLevel < bodyPartItem.Upgrade.Count)
                    upgradePanelInfo.upgradeNowPrice = bodyPartItem.Upgrade[state.UpgradeLevel].UpgradeNowPrice;
                else if (state.UpgradeLevel > bodyPartItem.Upgrade.Count)
                {
                    state.UpgradeLevel = bodyPartItem.Upgrade.Count;
                    Debug.LogWarning("state.UpgradeLevel > bodyPartItem.Upgrade.Count");
                }

                upgradePanelInfo.currentUpgradeLevel = state.UpgradeLevel;
                upgradePanelInfo.maxUpgradeLevel = bodyPartItem.Upgrade.Count;
                upgradePanelInfo.ready = false;

                // Capped at the maximum: with 3 upgrades and level 3 the next level is 3, so the
                // increase is 0. A trial sets both current and next to the maximum.
                int nextUpgradeLevel = Mathf.Min(state.UpgradeLevel + 1, bodyPartItem.Upgrade.Count);
                if (state.TrialTimestamp > 0)
                {
                    upgradePanelInfo.currentUpgradeLevel = upgradePanelInfo.maxUpgradeLevel;
                    nextUpgradeLevel = upgradePanelInfo.maxUpgradeLevel;
                }

                // nextUpgradeLevel is 0 only when there are no upgrades, and then no next-upgrade
                // info is filled in.
                if (nextUpgradeLevel > 0 && nextUpgradeLevel <= bodyPartItem.Upgrade.Count)
                {
                    float current = upgradePanelInfo.currentUpgradeLevel > 0 ?
                        bodyPartItem.Upgrade[upgradePanelInfo.currentUpgradeLevel - 1].Amount : 0.0f;
                    upgradePanelInfo.nextUpgrade = bodyPartItem.Upgrade[nextUpgradeLevel - 1];
                    float next = upgradePanelInfo.nextUpgrade.Amount;

                    // Increase between the current and next amounts. For example, a current level
                    // 1 amount of 2 and a level 2 amount of 5 gives 3.
                    upgradePanelInfo.nextUpgradeLevelValue = Mathf.RoundToInt(next - current);

                    var data = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
                    // Ready only when the player has at least the kits and parts that the next
                    // upgrade requires.
                    upgradePanelInfo.ready = data.Progress.ArmorKits >= upgradePanelInfo.nextUpgrade.ArmorKits && data.Progress.Parts >= upgradePanelInfo.nextUpgrade.Parts;
                }
                else if (state.UpgradeLevel < bodyPartItem.Upgrade.Count)
                {
                    Debug.LogWarning("CurrentArmorInfoPanel.UpdateGeneralInfoPanel() incorrect nextUpgradeLevel value!");
                }

                infoUpgrade.UpdateView(previewIcon, 0, 1, upgradePanelInfo, this);
            }

        }

        /// <summary>
        /// Waits one frame so the layout can resize the content before the arrows are evaluated.
        /// </summary>
        private IEnumerator SendScrollChanged()
        {
            yield return null;
            OnScrollChanged(scrollRect);
        }

        /// <summary>
        /// The header must run first because it sets locked, state and readySt, which the later
        /// steps read.
        /// </summary>
        public void UpdateView(string type, BodyPart.BodyPartItem item, bool updateItems = false)
        {
            bodyPartItem = item;

            UpdateHeaderView(type);
            UpdateParams();
            UpdateGeneralInfoPanel();
            UpdateUpgradeStates();

            // update scroll rect
            scrollRect.verticalNormalizedPosition = 1;
            // StartCoroutine cannot run on an inactive object, so the arrow refresh is skipped
            // while the object is hidden.
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(SendScrollChanged());
            }

            if (OnViewUpdated != null)
                OnViewUpdated(updateItems);
        }

        #endregion UpdateView

        /// <summary>
        /// Refreshes only the "new" badge, without a full view update.
        /// </summary>
        public void CheckBadgeNew()
        {
            if (skinsController != null && skinsBadgeNew != null)
                skinsBadgeNew.SetActive(skinsController.HasNewSkins);
        }

        /// <summary>
        /// readyItem is set before the two-argument UpdateView so that the header and parameter
        /// steps see the comparison item.
        /// </summary>
        public void UpdateView(CustomizationItem.Type type, BodyPart.BodyPartItem item, BodyPart.BodyPartItem ready)
        {
            readyItem = ready;

            if (rarityView != null)
            {
                rarityView.UpdateView(item.Rarity);
            }

            if (rarityNameView != null)
            {
                rarityNameView.UpdateView(item.Rarity);
            }

            if (description != null)
            {
                description.GetComponent<LocalizationTextUI>().LocalizationKey = item.Description;
            }

            UpdateView(type.ToString(), item);

            // The skins controller receives the item state that UpdateHeaderView found or created.
            if (skinsController != null)
            {
                skinsAvailableState.SetActive(item.Skins.Count > 0);
                skinsUnavailableState.SetActive(item.Skins.Count <= 0);

                skinsController.UpdateView(state, item.Skins, null);

                if (skinsBadgeNew != null)
                    skinsBadgeNew.SetActive(skinsController.HasNewSkins);
            }
        }
    }
}
