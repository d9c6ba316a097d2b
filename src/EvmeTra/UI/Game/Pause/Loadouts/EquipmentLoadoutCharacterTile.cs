/*
 * Fills a loadout tile's character name and universe title by setting localization keys on their
 * LocalizationTextUI components. The character is the first one in the character data whose Uid
 * appears in the set's active items. Nothing is updated if no character matches or the match has
 * no preview icon.
 */
using UnityEngine.UI;
using UnityEngine;
using EvmeTra.Game.Player;
using EvmeTra.UI.Menu.Equipment;
using CytaVan.Core;

namespace EvmeTra.UI.Game.Pause.Loadouts
{
    public class EquipmentLoadoutCharacterTile : MonoBehaviour
    {
        [SerializeField]
        private Text universeTitle;
        [SerializeField]
        private Text characterName;
        [SerializeField]
        private EquipmentUniverseController universeController;

        public void UpdateView(CustomizationSet curSet, int currentLoadout)
        {
            CustomizationCharacter itemData = Customization.CharacterData.Characters.Find(c => curSet.ActiveItems.Contains(c.Uid));
            if (itemData != null && !string.IsNullOrEmpty(itemData.PreviewIcon))
            {
                //Set character name
                if (characterName != null)
                {
                    characterName.GetComponent<LocalizationTextUI>().LocalizationKey = itemData.DisplayName;
                }

                //Setup title
                if (universeTitle != null && universeController != null)
                {
                    string title = universeController.GetUniverseName(currentLoadout);
                    // Builds the key from the lowercased universe name, e.g. "Forest" gives
                    // "ip_title_forest"; if no universe matches, the key is just "ip_title_".
                    universeTitle.GetComponent<LocalizationTextUI>().LocalizationKey = "ip_title_" + title.ToLower();
                }
            }
        }
    }
}
