/*
 * Presents an item's new upgrade level with its ratio before the upgrade and the gain, and
 * animates the item's preview into the popup. UpdateForWeapon or UpdateForArmor fills the texts,
 * picks the preview container with its start and target position and scale, resets the animation
 * and runs one Update step at once. Either one returns false and changes nothing when the level is
 * outside 1 to the number of upgrades. Update then drives a shared alpha from 0 to 1 that fades
 * the panels and, squared, eases the container. Close reverses the same motion and finally hides
 * the popup.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using CytaVan.Core;
using CytaVan.Common.UI;
using EvmeTra.UI.Menu.Equipment;
using EvmeTra.UI.Menu.Equipment.Weapon;
using static EvmeTra.UI.Menu.Equipment.CustomizationCharacter.BodyPart;


namespace EvmeTra.UI.Popups
{
    public class PopupNewUpgradeLevelView : PopupView
    {
        [SerializeField]
        private Text       itemName;
        [SerializeField]
        private RarityView rarityView;


        [Header("Attack Defense Ratio")]
        [SerializeField]
        private GameObject attackTitle;
        [SerializeField]
        private GameObject defenseTitle;
        [SerializeField]
        private Text       currentRatio;
        [SerializeField]
        private Text       benefitRatio;

        [Space (10)]
        [SerializeField]
        private Text       currentLevel;

        /// <summary>
        /// Faded opposite to the popup's own CanvasGroup: it fades out as the popup comes in and
        /// fades back as the popup closes.
        /// </summary>
        [SerializeField]
        private CanvasGroup     contentCanvasGroup;

        [SerializeField]
        private RectTransform	weaponPreviewContainer;

        [SerializeField]
        private RectTransform	bodyArmorContainer;

        [SerializeField]
        private RectTransform	legsArmorContainer;

		/// <summary>
		/// The preview container being animated; it is set to null after the close animation ends.
		/// </summary>
		private	RectTransform	container;

        private CanvasGroup		canvasGroup;
		/// <summary>
		/// Animation progress from 0 to 1; both opening and closing start at 0, and a value of 1
		/// means the current animation has finished.
		/// </summary>
		private	float			alpha;
        private bool            closingAnim;
		
        private float           scale = 1.0f;
        private float           originalScale = 1.0f;
		private Vector3			itemPosition = Vector3.zero;
        private Vector3		    originalItemPosition = Vector3.zero;
        private Quaternion		originalItemRotation = Quaternion.identity;

        private void Update ()
        {

            if (alpha < 1f)
            {
                // Rises by three per second, so each animation takes about a third of a second.
                alpha += (Time.deltaTime * 3);

                if (alpha > 1f)
                {
                    alpha = 1f;
                }

                // Squaring gives an ease-in: at half time the item has covered a quarter of the
                // way.
                float eased = alpha * alpha;

                if (closingAnim) {
                    canvasGroup.alpha = 1f - alpha;
                    contentCanvasGroup.alpha = alpha;

					if (container != null)
					{
                        container.anchoredPosition = Vector2.Lerp(itemPosition, originalItemPosition, eased);
						container.localScale = Vector3.Lerp(Vector3.one * scale, Vector3.one * originalScale, eased);

                        // Rotation is animated only in armor mode, which activates defenseTitle
                        // and sets originalItemRotation.
                        if (defenseTitle.activeSelf) {
                            container.rotation = Quaternion.Slerp(Quaternion.identity, originalItemRotation, eased);
                        }
					}
                    
                    // Alpha is clamped to exactly 1 above, so this equality test is reached at the
                    // end of the close animation.
                    if (alpha == 1f)
                    {
                        alpha = 1f;
                        gameObject.SetActive(false);
                        container = null;
                    }

                } else {

					if (container != null)
					{
						container.anchoredPosition = Vector2.Lerp(originalItemPosition, itemPosition, eased);
						container.localScale = Vector3.Lerp(Vector3.one * originalScale, Vector3.one * scale, eased);

                        if (defenseTitle.activeSelf) {
                            container.rotation = Quaternion.Slerp(originalItemRotation, Quaternion.identity, eased);
                        }
					}

					canvasGroup.alpha = alpha;
                	contentCanvasGroup.alpha = 1f - alpha;
                }
            }
        }

        public override void Close ()
        {
            // Closing starts only after the opening animation has finished and while the popup is
            // shown; otherwise the call is ignored.
            if (alpha == 1 && gameObject.activeSelf)
            {
                alpha = 0f;
                closingAnim = true;
            }
        }
		
		
		public bool UpdateForWeapon(WeaponState state, GunInitSettings sett)
		{
            int upgradeLevel = state.UpgradeLevel;

            if (upgradeLevel > 0 && upgradeLevel <= sett.Upgrade.Count)
			{
				itemName.GetComponent<LocalizationTextUI>().LocalizationKey = sett.GunName;
				rarityView.UpdateView(sett.Rarity);

                attackTitle.SetActive(true);
                defenseTitle.SetActive(false);

                currentLevel.text = upgradeLevel.ToString();

				// Fresh states carrying only the level feed GetAttackRatio for the previous and
				// the new upgrade level; the popup shows the previous ratio and the difference.
				WeaponState curr = new WeaponState();
				curr.UpgradeLevel = upgradeLevel;

				WeaponState prev = new WeaponState();
				prev.UpgradeLevel = upgradeLevel - 1;

				int prevValue = CurrentWeaponInfoPanel.GetAttackRatio(sett, prev); 
				int currValue = CurrentWeaponInfoPanel.GetAttackRatio(sett, curr);
				
				currentRatio.text = (prevValue).ToString();
				benefitRatio.text = (currValue - prevValue).ToString();

				// The weapon preview moves to the popup centre and grows to 1.6 times its scale,
				// for example from 1 to 1.6.
				itemPosition = Vector3.zero;
				originalItemPosition = weaponPreviewContainer.anchoredPosition;
				container = weaponPreviewContainer;

				originalScale = container.localScale.x;
				scale = originalScale * 1.6f;

				if (canvasGroup == null) {
					canvasGroup = GetComponent<CanvasGroup>();
				}

				alpha = 0.0f;
                closingAnim = false;
                // Running one step right away applies the starting frame before the popup is
                // drawn.
                Update();

				return true;
			}

			return false;
		}

		public bool UpdateForArmor (ItemState state, BodyPartItem bodyPartItem)
		{
			int upgradeLevel = state.UpgradeLevel;

            if (upgradeLevel > 0 && upgradeLevel <= bodyPartItem.Upgrade.Count) {

				itemName.GetComponent<LocalizationTextUI>().LocalizationKey = bodyPartItem.Name;
				rarityView.UpdateView(bodyPartItem.Rarity);

                attackTitle.SetActive(false);
                defenseTitle.SetActive(true);

                currentLevel.text = upgradeLevel.ToString();

				// The ratio is the base Amount plus the upgrade entry for this level; the previous
				// ratio uses the entry before it, or the base alone at level 1. Example: base 10
				// with upgrade amounts 2 and 5 at level 2 gives 12 and 15, so the gain shown is 3.
				int ratio = Mathf.RoundToInt(bodyPartItem.Amount + bodyPartItem.Upgrade [upgradeLevel - 1].Amount);
				int lastRatio = Mathf.RoundToInt(bodyPartItem.Amount + (upgradeLevel == 1 ? 0 : bodyPartItem.Upgrade [upgradeLevel - 2].Amount));
			
				currentRatio.text = lastRatio.ToString();
				benefitRatio.text = (ratio - lastRatio).ToString();

                // Only the BodyArmor and LegsArmor types pick a container; any other type leaves
                // container as it was.
                if (state.Type == "BodyArmor") {
				    originalItemPosition = bodyArmorContainer.anchoredPosition;
				    container = bodyArmorContainer;
				} else if (state.Type == "LegsArmor") {
                    originalItemPosition = legsArmorContainer.anchoredPosition;
				    container = legsArmorContainer;
                }

				if (container != null)
				{
                    // Armor keeps its height and scale, only sliding horizontally to x = 0 and
                    // turning upright.
                    itemPosition = originalItemPosition;
                    itemPosition.x = 0;
					originalScale = container.localScale.x;
					scale = originalScale;
                    originalItemRotation = container.rotation;
				}

				if (canvasGroup == null) {
					canvasGroup = GetComponent<CanvasGroup>();
				}
				alpha = 0.0f;
                closingAnim = false;
                Update();
				return true;
			}

			return false;
		}

    }
}
