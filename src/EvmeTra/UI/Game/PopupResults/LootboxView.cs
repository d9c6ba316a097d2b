/*
 * Shows what a loot box contains. It exposes the closed, opened, locked and unlocked graphics that
 * LootboxController toggles, plus one reward panel per group of award types. UpdateView hides
 * every panel, then fills in only the one that matches the award type. Blueprint awards also show
 * the blueprint count after the reward against the required maximum, together with a progress bar
 * that is set through a short coroutine.
 */
using CytaVan.Common.UI;
using EvmeTra.UI.Menu.Equipment;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Common.Utils.PlayFab;

namespace EvmeTra.UI.Game.PopupResults {

    public class LootboxView : UIView {

        public GameObject BoxOpened;

        public GameObject BoxClosed;

        public GameObject BoxLocked;

        public GameObject BoxUnlocked;

        [Header("Rewards")]

        public GameObject RewardCurrency_01;
        public Text RewardCurrency_01_Value;

        public GameObject RewardCurrency_02;
        public Text RewardCurrency_02_Value;

        public GameObject RewardItem;
        public Text RewardItemCount;
        public PreviewIcon RewardItemIcon;

        public GameObject RewardItemGrenadesAndMedikits;
        public Text RewardItemGrenadesAndMedikitsCount;
        public PreviewIcon RewardItemGrenadesAndMedikitsIcon;

        public GameObject RewardBlueprint;
        public Text RewardBlueprintCount;
        public PreviewIcon RewardBlueprintIcon;
        public EvmeTra.UI.Menu.Equipment.RarityView RewardBlueprintRarity;
        public Text RewardBlueprintCurValue;
        public Text RewardBlueprintMaxValue;
        public Scrollbar RewardBlueprintProgress;

        /// <summary>
        /// Keeps exactly one reward panel visible, because UpdateView enables only the panel for
        /// the current type.
        /// </summary>
        private void HideAll() {
            this.RewardCurrency_01.SetActive(false);
            this.RewardCurrency_02.SetActive(false);
            this.RewardBlueprint.SetActive(false);
            this.RewardItem.SetActive(false);
            this.RewardItemGrenadesAndMedikits.SetActive(false);
        }

        /// <summary>
        /// Enables the scrollbar only while its size is set, then turns it off again after one
        /// frame. The bar shows progress without staying interactive.
        /// </summary>
        private IEnumerator UpdateProgressScrollValue(Scrollbar scroll, float value) {

            scroll.enabled = true;

            scroll.size = value;

            yield return null;

            scroll.enabled = false;

            yield break;
        }

        public void UpdateView(AwardBox.AwardItem awardItem, string previewIcon = "", bool weapon = false) {

            this.HideAll();

            switch (awardItem.Type) {
                case AwardBox.AwardType.Credits:
                    RewardCurrency_01.SetActive(true);
                    RewardCurrency_01_Value.text = awardItem.Amount.ToString();
                    break;
                case AwardBox.AwardType.Golds:
                    RewardCurrency_02.SetActive(true);
                    RewardCurrency_02_Value.text = awardItem.Amount.ToString();
                    break;
                case AwardBox.AwardType.Blueprint:
                    RewardBlueprint.SetActive(true);
                    RewardBlueprintCount.text = awardItem.Amount.ToString();
                    // An empty icon name leaves whatever icon was shown before.
                    if (!string.IsNullOrEmpty(previewIcon)) {
                        RewardBlueprintIcon.UpdateView(previewIcon, weapon);
                    }
                    var ps = CytaVan.Common.Utils.Singleton.DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;

                    // The weapon flag from the caller decides the lookup: by GunID in the owned
                    // weapons, or by ArmorID in the owned items. A missing entry counts as 0.
                    if (awardItem.BlueprintsData != null && ps != null) {
                        int cnt = 0;
                        if (weapon) {
                            var wstate = ps.Weapons.Find(g => { return g.GunID == awardItem.BlueprintsData.GunID; });
                            if (wstate != null) {
                                cnt = wstate.Blueprints;
                            }
                        } else {
                            ItemState state = null;
                            if (ps.Items.TryGetValue(awardItem.BlueprintsData.ArmorID, out state)) {
                                cnt = state.Blueprints;
                            }
                        }

                        // Shows the total after this reward. With 7 owned, Amount 3 and Max 10,
                        // the text reads 10 of 10 and the bar is full.
                        cnt += awardItem.Amount;

                        if (this.RewardBlueprintCurValue != null) {
                            this.RewardBlueprintCurValue.text = cnt.ToString();
                        }
                        if (this.RewardBlueprintMaxValue != null) {
                            this.RewardBlueprintMaxValue.text = awardItem.BlueprintsData.Max.ToString();
                        }
                        if (this.RewardBlueprintProgress != null) {
                            // A Max of 0 gives an empty bar instead of a division by zero.
                            var sizeScroll = awardItem.BlueprintsData.Max > 0 ? ((float)cnt / awardItem.BlueprintsData.Max) : 0f;
                            StartCoroutine(this.UpdateProgressScrollValue(this.RewardBlueprintProgress, sizeScroll));
                        }
                        this.RewardBlueprintRarity.UpdateView(awardItem.BlueprintsData.rariry);
                    } else {
                        // Without blueprint data, the maximum shows "?", the bar is emptied and
                        // the rarity is reset to 0.
                        if (this.RewardBlueprintMaxValue != null) {
                            this.RewardBlueprintMaxValue.text = "?";
                        }
                        if (this.RewardBlueprintProgress != null) {

                            StartCoroutine(this.UpdateProgressScrollValue(this.RewardBlueprintProgress, 0f));
                        }
                        this.RewardBlueprintRarity.UpdateView(0);
                    }
                    break;
                case AwardBox.AwardType.Grenade:
                case AwardBox.AwardType.MedKit:
                    RewardItemGrenadesAndMedikits.SetActive(true);
                    RewardItemGrenadesAndMedikitsCount.text = awardItem.Amount.ToString();
                    // Grenades and medkits share one panel. Only the icon name differs.
                    var previewItemName = awardItem.Type == AwardBox.AwardType.Grenade ? "image_grenade" : "image_medikit";
                    RewardItemGrenadesAndMedikitsIcon.UpdateView(previewItemName);
                    break;
                case AwardBox.AwardType.WeaponKit:
                    RewardItem.SetActive(true);
                    RewardItemCount.text = awardItem.Amount.ToString();
                    RewardItemIcon.UpdateView("image_weapon_kit");
                    break;
                case AwardBox.AwardType.Parts:
                    RewardItem.SetActive(true);
                    RewardItemCount.text = awardItem.Amount.ToString();
                    RewardItemIcon.UpdateView("image_parts");
                    break;
                case AwardBox.AwardType.ArmorKit:
                    RewardItem.SetActive(true);
                    RewardItemCount.text = awardItem.Amount.ToString();
                    RewardItemIcon.UpdateView("image_armor_kit");
                    break;
                default:
                    Debug.LogWarning("LootboxView.UpdateView() undefined type " + awardItem.Type.ToString());
                    break;
            }
        }
    }
}
