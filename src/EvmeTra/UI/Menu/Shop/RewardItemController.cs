/*
 * Fills one reward slot from a ShopItemsData. OnFillItem activates the slot and hides all six
 * panel variants on the view. It then picks and shows one panel based on the type string, and
 * writes the localization keys, images, count and rarity into that panel. RewardItemView owns the
 * panels and the counters they share. RewardItemData is the per-panel bundle of UI references.
 */
using System;
using CytaVan.Common.UI;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Core;
using CytaVan.Core.Amazon.GameOn;
using EvmeTra.App;
using EvmeTra.UI.Menu.Equipment;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Shop
{
    public class RewardItemController : UIController<RewardItemView>
    {
        protected override void OnCreate()
        {
            base.OnCreate();
        }

        protected override void OnStart()
        {
            base.OnStart();
        }

        protected override void _OnEnable()
        {
            base._OnEnable();
        }

        protected override void _OnDisable()
        {
            base._OnDisable();
        }

        public void OnFillItem(ShopItemsData data)
        {
			this.gameObject.SetActive (true);

			// Rarity is shown only when a blueprint sprite exists; this is decided before the
			// switch, whatever panel is picked.
			bool isShowRarity = data.itemBlueprintSprite != null;

			// All panels are hidden first, so reusing a slot never leaves the panel from a
			// previous reward visible.
			View.HideRewards ();

			// A type string that matches no case keeps this default panel. That panel stays hidden
			// from HideRewards, yet the fields below are still written into it.
			RewardItemData rewardItemData = View.RewardItemCurrency;

			switch (data.type) {
			case "Blueprints":
				{
					// Blueprints reuse the equipment panel but show the blueprint block and hide
					// both item images. The weapon and armor case reverses this.
					rewardItemData = View.RewardItemEquipment;
					rewardItemData.gameObject.SetActive (true);
					rewardItemData.BlueprintsObj.SetActive (true);
					rewardItemData.ImageWeaponAndArmor.gameObject.SetActive (false);
					rewardItemData.ImageCustomization.gameObject.SetActive (false);

					// Index 0 is read as the current count and index 1 as the maximum. For
					// example, {3, 10} shows 3 and 10 and sets the progress bar to 0.3.
					int[] blueprintsCount = DontDestroyMonoSingleton<AppController>.Instance.Model.Wallet.GetBlueprintCountById(data.itemID);
					if (blueprintsCount != null) {
						View.CurrentCount.text = blueprintsCount [0].ToString ();
						View.MaxCount.text = blueprintsCount [1].ToString ();
						View.Progress.size = (float)blueprintsCount[0] / blueprintsCount[1];
					}

					rewardItemData.ImageBlueprint.sprite = data.itemSprite;
				}
				break;
			case "Consumable":
			case "Grenade":
			case "Medikit":
				{
					rewardItemData = View.RewardItemGrenadesAndMedikits;
					rewardItemData.gameObject.SetActive (true);
				}
				break;
			case "ArmorKits":
			case "Parts":
			case "WeaponKits":
			case "Pack":
			case "Character":
			case "Hair":
				{
					rewardItemData = View.RewardItemConsumables;
					rewardItemData.gameObject.SetActive (true);
				}
				break;
			case "Killsign":
				{
					rewardItemData = View.RewardItemKillsign;
					rewardItemData.gameObject.SetActive (true);
				}
				break;
			case "Credits":
			case "Golds":
				{
					rewardItemData = View.RewardItemCurrency;
					rewardItemData.gameObject.SetActive (true);
				}
				break;
			case "BodyArmor":
			case "LegsArmor":
			case "Weapon":
				{
					rewardItemData = View.RewardItemEquipment;
					rewardItemData.gameObject.SetActive (true);
					rewardItemData.ImageWeaponAndArmor.sprite = data.itemSprite;
					rewardItemData.ImageWeaponAndArmor.gameObject.SetActive (true);
					rewardItemData.BlueprintsObj.SetActive (false);
				}
				break;
			case "Skin":
				{
					rewardItemData = View.RewardItemSkin;
					rewardItemData.gameObject.SetActive (true);

					if (rewardItemData.ImageSkin != null) {
						rewardItemData.ImageSkin.sprite = data.itemSkinSprite;
					}
				}
				break;
			}

			// Title must carry a LocalizationTextUI component; UniverseName and Description are
			// optional and are skipped when null.
			rewardItemData.Title.GetComponent<LocalizationTextUI> ().LocalizationKey = data.itemName;

			if (rewardItemData.UniverseName != null) {
				rewardItemData.UniverseName.GetComponent<LocalizationTextUI> ().LocalizationKey = data.universeName;
			}

			if (rewardItemData.Description != null) {
				rewardItemData.Description.GetComponent<LocalizationTextUI> ().LocalizationKey = data.itemDesc;
			}

			rewardItemData.Image.sprite = data.itemSprite;

			// The colour is applied only when one is supplied; otherwise the image keeps the
			// colour it already has.
			if (data.itemSpriteColor != null) {
				rewardItemData.Image.color = (Color)data.itemSpriteColor;
			}

			View.Count.text = data.packItemCount.ToString();

            // This applies to any chosen panel that has a skin image, not just Skin, so the skin
            // sprite is written even for other types.
            if(rewardItemData.ImageSkin != null)
            {
                rewardItemData.ImageSkin.sprite = data.itemSkinSprite;
            }

            if(isShowRarity)
            {
                rewardItemData.RarityView.UpdateView(data.Rarity);
            }	
        } 

        public void Hide()
        {
            this.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// References for one reward panel variant; panels that do not use a field leave it null.
    /// </summary>
    public class RewardItemData : MonoBehaviour
    {
		public Text Title;
		public Text Description;
        public Text UniverseName;
        public Image Image;         
		public Image ImageBlueprint;
        public Image ImageSkin;
		public Image ImageWeaponAndArmor;
		public Image ImageCustomization;
        public RarityView RarityView;
		public GameObject BlueprintsObj;
		public GameObject TempObj;
    }
}
