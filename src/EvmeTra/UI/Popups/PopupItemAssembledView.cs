/*
 * Shows an upgraded item's details and animates its preview between its place in the menu and the
 * popup. UpdateForWeapon or UpdateForArmor fills the texts, picks which preview container moves
 * and where, resets the fade state and applies the first frame at once. Update then runs the
 * opening fade each frame. Close switches the same fields into a reverse fade, and when that ends
 * Update deactivates the popup and releases the container. All the animation state lives in the
 * private fields shared by these methods.
 */
using UnityEngine;
using UnityEngine.UI;
using EvmeTra.UI.Menu.Equipment;
using System;
using CytaVan.Core;
using EvmeTra.UI.Menu.Equipment.Weapon;
using static EvmeTra.UI.Menu.Equipment.CustomizationCharacter;
using static EvmeTra.UI.Menu.Equipment.CustomizationCharacter.BodyPart;
using CytaVan.Common.UI;
using CytaVan.Common.Utils.PlayFab;

namespace EvmeTra.UI.Popups
{
    public class PopupItemAssembledView : PopupView
    {
        [SerializeField]
        private Text itemName;

        [SerializeField]
        private RarityView rarityView;

        [Header("Attack Defense Ratio")]
        [SerializeField]
        private GameObject attackTitle;
        [SerializeField]
        private GameObject defenseTitle;
        [SerializeField]
        private Text currentRatio;
        [SerializeField]
        private Text maxRatio;

        [Space(10f)]
        [SerializeField]
        private Text currentLevel;
        [SerializeField]
        private PreviewIcon previewIcon;

        [SerializeField]
        private CanvasGroup contentCanvasGroup;
        [SerializeField]
        private RectTransform weaponPreviewContainer;
        [SerializeField]
        private RectTransform bodyArmorContainer;
        [SerializeField]
        private RectTransform legsArmorContainer;

        /// <summary>
        /// Target scale and starting scale of the animated container; armor keeps them equal, so
        /// only weapons grow.
        /// </summary>
        private float scale = 1f;
        private float originalScale = 1f;
        /// <summary>
        /// Target anchored position inside the popup and the container's own position; both fades
        /// move between these two.
        /// </summary>
        private Vector3 itemPosition = Vector3.zero;
        private Vector3 originalItemPosition = Vector3.zero;
        /// <summary>
        /// Armor containers turn from this rotation to upright while opening; UpdateForWeapon never
        /// sets it.
        /// </summary>
        private Quaternion originalItemRotation = Quaternion.identity;

        /// <summary>
        /// Preview container being animated, or null when none was picked or after the closing fade
        /// finishes.
        /// </summary>
        private RectTransform container;
        private CanvasGroup canvasGroup;
        /// <summary>
        /// Fade progress from 0 to 1; any value below 1 makes Update advance it, and 1 means the
        /// current fade is done.
        /// </summary>
        private float alpha;
        /// <summary>
        /// Selects whether Update runs the opening fade (false) or the closing fade (true).
        /// </summary>
        private bool closingAnim;

        void Update()
        {

            if (alpha < 1f)
            {
                // At 3 per second, a full fade takes about a third of a second.
                alpha += Time.deltaTime * 3f;
                if (alpha > 1f)
                {
                    alpha = 1f;
                }

                // Squaring gives an ease-in curve, e.g. alpha 0.5 gives 0.25.
                float eased = (alpha) * (alpha);

                if (closingAnim)
                {
                    // Closing fades the popup out and the content canvas back in while the item
                    // returns to its place.
                    canvasGroup.alpha = 1f - alpha;
                    contentCanvasGroup.alpha = alpha;

                    if (container != null)
                    {
                        container.anchoredPosition = Vector2.Lerp(itemPosition, originalItemPosition, eased);
                        container.localScale = Vector3.Lerp(Vector3.one * scale, Vector3.one * originalScale, eased);
                        // Only armor previews rotate, since defenseTitle is active only after
                        // UpdateForArmor.
                        if (defenseTitle.activeSelf)
                        {
                            container.rotation = Quaternion.Slerp(Quaternion.identity, originalItemRotation, eased);
                        }
                    }

                    // Alpha was clamped to exactly 1 above, so this equality test catches the end
                    // of the fade.
                    if (alpha == 1f)
                    {
                        alpha = 1f;
                        this.gameObject.SetActive(false);
                        container = null;
                    }
                }
                else
                {
                    // Opening holds the item still until alpha squared passes 0.5 (alpha about
                    // 0.71), then spans the rest: alpha 0.9 gives (0.81 - 0.5) * 2 = 0.62, and
                    // alpha 1 gives 1.
                    eased = Mathf.Clamp01(eased - 0.5f) * 2f;
                    if (container != null)
                    {
                        container.anchoredPosition = Vector2.Lerp(originalItemPosition, itemPosition, eased);
                        container.localScale = Vector3.Lerp(Vector3.one * originalScale, Vector3.one * scale, eased);
                        if (defenseTitle.activeSelf)
                        {
                            container.rotation = Quaternion.Slerp(originalItemRotation, Quaternion.identity, eased);
                        }
                    }

                    // Opening fades the popup in while fading the content canvas out.
                    canvasGroup.alpha = alpha;
                    contentCanvasGroup.alpha = 1f - alpha;
                }
            }
        }

        public override void Close()
        {
            // A close request during the opening fade, or while inactive, is ignored; otherwise
            // the fade restarts from 0 in closing mode.
            if (alpha == 1f && gameObject.activeSelf)
            {
                alpha = 0f;
                closingAnim = true;
            }
        }

        public void UpdateForWeapon(WeaponState state, GunInitSettings sett)
        {
            itemName.GetComponent<LocalizationTextUI>().LocalizationKey = sett.GunName;
            rarityView.UpdateView(sett.Rarity);

            attackTitle.SetActive(true);
            defenseTitle.SetActive(false);

            currentLevel.text = state.UpgradeLevel.ToString();
            // prevState carries the player's actual level and currentState the last upgrade level,
            // so maxRatio shows the fully upgraded attack value and currentRatio the present one.
            WeaponState prevState = new WeaponState();
            prevState.UpgradeLevel = state.UpgradeLevel;
            WeaponState currentState = new WeaponState();
            currentState.UpgradeLevel = sett.Upgrade.Count;

            int maxAttackRatio = CurrentWeaponInfoPanel.GetAttackRatio(sett, currentState);
            int currentAttackRatio = CurrentWeaponInfoPanel.GetAttackRatio(sett, prevState);

            currentRatio.text = currentAttackRatio.ToString();
            maxRatio.text = maxAttackRatio.ToString();

            // Weapons move to anchored position zero and grow to 1.6 times their scale, e.g. 0.5
            // becomes 0.8.
            itemPosition = Vector3.zero;
            originalItemPosition = weaponPreviewContainer.anchoredPosition;
            container = weaponPreviewContainer;
            originalScale = container.localScale.x;
            scale = originalScale * 1.6f;

            previewIcon.UpdateView(sett.PreviewIcon, true);

            // The canvas group is looked up once and reused by Update.
            if (canvasGroup == null) canvasGroup = GetComponent<CanvasGroup>();
            // Alpha 0 with closingAnim false starts the opening fade.
            alpha = 0f;
            closingAnim = false;

            // skip effect on first frame
            Update();
        }

        public void UpdateForArmor(ItemState state, BodyPartItem bodyPartItem)
        {
            itemName.GetComponent<LocalizationTextUI>().LocalizationKey = bodyPartItem.Name;
            rarityView.UpdateView(bodyPartItem.Rarity);

            attackTitle.SetActive(false);
            defenseTitle.SetActive(true);

            currentLevel.text = state.UpgradeLevel.ToString();

            // Upgrade levels are 1-based: level n reads Upgrade[n - 1], while level 0 or any level
            // beyond the list adds nothing.
            float protectionAmount = 0;
            if (state.UpgradeLevel > 0 && state.UpgradeLevel <= bodyPartItem.Upgrade.Count)
            {
                protectionAmount = bodyPartItem.Upgrade[state.UpgradeLevel - 1].Amount;
            }

            // With base Amount 10 and upgrades 2, 5 and 9, level 2 shows 15 and the maximum uses
            // the last entry, 19; an empty list gives the base value for both.
            int currentValue = Mathf.RoundToInt(bodyPartItem.Amount + protectionAmount);
            protectionAmount = bodyPartItem.Upgrade.Count > 0 ? bodyPartItem.Upgrade[bodyPartItem.Upgrade.Count - 1].Amount : 0;
            int maxValue = Mathf.RoundToInt(bodyPartItem.Amount + protectionAmount);

            currentRatio.text = currentValue.ToString();
            maxRatio.text = maxValue.ToString();

            // Only these two types pick a container; any other type leaves container as it was.
            if (state.Type == "BodyArmor")
            {
                originalItemPosition = bodyArmorContainer.anchoredPosition;
                container = bodyArmorContainer;
            }
            else if (state.Type == "LegsArmor")
            {
                originalItemPosition = legsArmorContainer.anchoredPosition;
                container = legsArmorContainer;
            }

            if (container != null)
            {
                // Armor slides horizontally to x 0, keeping its height, scale and the rotation it
                // starts the fade from.
                itemPosition = originalItemPosition;
                itemPosition.x = 0f;
                originalScale = container.localScale.x;
                scale = originalScale;
                originalItemRotation = container.rotation;
            }

            previewIcon.UpdateView(bodyPartItem.PreviewIcon, false);

            if (canvasGroup == null) canvasGroup = GetComponent<CanvasGroup>();
            alpha = 0f;
            closingAnim = false;

            // skip effect on first frame
            Update();
        }

    }
}
