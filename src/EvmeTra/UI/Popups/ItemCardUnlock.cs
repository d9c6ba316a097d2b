/*
 * Shows one unlocked-reward card. UpdateView puts each reward type into one of two groups:
 * currencies, kits, grenades, medikits and kill signs use the "other" panel, and every remaining
 * type uses the equipment panel. It then turns on only the icon for the given type, sets the count
 * or status, the localized title and universe name, and the rarity. Finally it loads the preview
 * image for the type, and a type with no switch case hides the card itself.
 */
using CytaVan.UI.Menu.Shop;
using EvmeTra.UI.Menu.Equipment;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Popups
{

    public class ItemCardUnlock : MonoBehaviour
    {
        /// <summary>
        /// Parts, Weapon, BodyArmor, LegsArmor, Customization and Blueprints are not in the "other"
        /// group below, so they use the equipment panel.
        /// </summary>
        public enum Type
        {
            CurrencyGolds,
            CurrencyCredits,
            Parts,
            ArmorKit,
            WeaponKit,
            Grenades,
            Medikits,
            Killsign,
            Weapon,
            BodyArmor,
            LegsArmor,
            Customization,
            Blueprints
        }

        [SerializeField] private Text countText;
        [SerializeField] private GameObject countGO;
        [SerializeField] private GameObject statusGO;

        [Header("Others")]
        [SerializeField] private GameObject rewardOther;
        [SerializeField] private Text rewardOtherTitle;
        [SerializeField] private GameObject currencyGoldsImage;
        [SerializeField] private GameObject currencyCreditsImage;
        [SerializeField] private PreviewIcon consumablesImage;
        [SerializeField] private GameObject rewardKillsign;
        [SerializeField] private Image killsignImage;

        [Header("Equipment")]
        [SerializeField] private GameObject rewardEquipment;
        [SerializeField] private Text equipmentTitle;
        [SerializeField] private PreviewIcon blueprintImage;
        [SerializeField] private GameObject blueprintImageContainer;
        [SerializeField] private PreviewIcon weaponAndGearImage;
        [SerializeField] private PreviewIcon customizationImage;
        [SerializeField] private RarityView rarityView;
        [SerializeField] private Text universeName;

        /// <summary>
        /// title and universeTitle are used as localization keys, preview as a resource or preview
        /// name, and previewColor as a hex color for kill signs.
        /// </summary>
        public void UpdateView(Type type, int count, string title, string preview = "", bool weapon = false, int rarity = 0, 
                                string universeTitle = "", string previewColor = "")
        {
            // Check if equipment card
            bool isOtherType = type == Type.CurrencyGolds ||
                type == Type.CurrencyCredits ||
                type == Type.ArmorKit ||
                type == Type.WeaponKit ||
                type == Type.Grenades ||
                type == Type.Medikits ||
                type == Type.Killsign;

            // Exactly one of the two panels is active after this call.
            rewardOther.SetActive(isOtherType);
            rewardEquipment.SetActive(!isOtherType);

            // A count above zero shows the number, and zero shows the status object instead. For
            // example, 3 shows "3" with the status hidden. A negative count hides both.
            countGO.SetActive(count > 0);
            countText.text = count.ToString();
            statusGO.SetActive(count == 0);

            // The title key goes to whichever panel was just activated.
            if (isOtherType)
            {
                rewardOtherTitle.GetComponent<CytaVan.Core.LocalizationTextUI>().LocalizationKey = title;
            }
            else
            {
                equipmentTitle.GetComponent<CytaVan.Core.LocalizationTextUI>().LocalizationKey = title;
            }

            // Currencies
            currencyGoldsImage.SetActive(type == Type.CurrencyGolds);
            currencyCreditsImage.SetActive(type == Type.CurrencyCredits);

            // Consumables + kill sign
            consumablesImage.gameObject.SetActive(type == Type.ArmorKit ||
                type == Type.WeaponKit ||
                type == Type.Grenades ||
                type == Type.Medikits);
            rewardKillsign.SetActive(type == Type.Killsign);

            // Equipment
            blueprintImageContainer.SetActive(type == Type.Blueprints);
            // Weapon or gear
            bool content = type == Type.Weapon ||
                type == Type.BodyArmor ||
                type == Type.LegsArmor;
            // Rarity is applied for every type, including those in the "other" group.
            rarityView.UpdateView(rarity);
           
            weaponAndGearImage.gameObject.SetActive(content);
            customizationImage.gameObject.SetActive(type == Type.Customization);
            // A universe title of "Alpha" gives the key "ip_title_alpha". An empty or null title
            // clears the key.
            universeName.GetComponent<CytaVan.Core.LocalizationTextUI>().LocalizationKey = string.IsNullOrEmpty(universeTitle) ? string.Empty : "ip_title_"+universeTitle.ToLower();

            // Each case loads the image for its type. Grenades and Medikits use the same image
            // name as WeaponKit. Any type without a case reaches default and deactivates this
            // card's GameObject.
            switch (type)
            {
                case Type.Parts:
                    consumablesImage.UpdateView("image_parts", false);
                    break;

                case Type.ArmorKit:
                    consumablesImage.UpdateView("image_armor_kit", false);
                    break;

                case Type.WeaponKit:
                    consumablesImage.UpdateView("image_weapon_kit", false);
                    break;

                case Type.Grenades:
                    consumablesImage.UpdateView("image_weapon_kit", false);
                    break;

                case Type.Medikits:
                    consumablesImage.UpdateView("image_weapon_kit", false);
                    break;

                case Type.Killsign:
                    // The kill sign sprite is loaded from Resources by preview name. If the sprite
                    // is not found, the image keeps its previous sprite and color. The color is
                    // set only when previewColor is non-empty.
                    var killsign = Resources.Load<Sprite>("Textures/GUI/Images_Killsigns/" + preview);
                    if (killsign != null)
                    {
                        killsignImage.sprite = killsign;
                        if (!string.IsNullOrEmpty(previewColor))
                        {
                            killsignImage.color = bl_ColorHelper.HexToColor(previewColor);
                        }  
                    }
                    break;

                // Weapons pass true to the preview, and both armor types pass false.
                case Type.Weapon:
                    weaponAndGearImage.UpdateView(preview, true);
                    break;

                case Type.BodyArmor:
                case Type.LegsArmor:
                    weaponAndGearImage.UpdateView(preview, false);
                    break;

                case Type.Customization:
                    customizationImage.UpdateView(preview, false);
                    break;

                case Type.Blueprints:                    
                    blueprintImage.UpdateView(preview, false);
                    break;

                default:
                    gameObject.SetActive(false);
                    break;
            }
        }
    }
}
