/*
 * Serializable data for one tournament prize as the tournament reward list shows it. Setting
 * ItemSpriteName to a non-empty name loads itemSprite from Resources at once; an empty name leaves
 * itemSprite as it was.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EvmeTra.UI.Menu.Shop
{
    [System.Serializable]
    public class TournamentRewardData
    {
        public int Rarity;
        public string itemID = string.Empty;		
        public string itemName = string.Empty;
        public string itemDesc = string.Empty;

        /// <summary>
        /// The rank range is shown as "from-to".
        /// </summary>
        public int rankFrom = 0;
        public int rankTo = 0;
        string _itemSpriteName = string.Empty;
        public string ItemSpriteName
        {
            get
            {
                return _itemSpriteName;
            }
            set
            {
                _itemSpriteName = value;
                if (_itemSpriteName != string.Empty)
                {
                    itemSprite = GetSprite(_itemSpriteName);
                }
            }
        }

        public string universeName = string.Empty;
        public Sprite itemSprite;
        /// <summary>
        /// When true, the item controllers build the description from the Items list instead of
        /// using itemDesc.
        /// </summary>
        public bool takeDescFromItems;
        public Color? itemSpriteColor = null;

        /// <summary>
        /// Holds catalog IDs whose display names are listed in a built description.
        /// </summary>
        public List<string> Items = new List<string>();

        /// <summary>
        /// Names containing "killsign" are looked up only in the killsign folder. Other names are
        /// tried in the listed folders in order, and the first hit wins. It returns null if nothing
        /// is found, and logs a warning as well when the name is null or empty.
        /// </summary>
        Sprite GetSprite(string icon)
        {
            Sprite sprite = null;
            if (string.IsNullOrEmpty(icon))
            {
                Debug.LogWarning("BlackMarketController.GetIcon() icon can not be null");
            }
            else
            {
                string iconName = bl_UtilityHelper.CheckIconFormat(icon);
                if (iconName.Contains("killsign"))
                {
                    sprite = Resources.Load<Sprite>("Textures/GUI/Images_Killsigns/" + iconName);
                }
                else
                {
                    string[] paths = new string[] {
                        "Textures/GUI/Images_Items/",
                        "Textures/GUI/Images_Items/Customization/",
                        "Textures/GUI/Images_Items/Features/",
                        "Textures/GUI/Images_Items/Skins/",
                        "Textures/GUI/Images_Killsigns/",
                        "Textures/GUI/Images_Maps/",
                        "Textures/GUI/Images_Promo/",
                        "Textures/GUI/Images_Store/",
                        "Textures/GUI/Images_Store/Currency/",
                        "Textures/GUI/Images_Store/Crates/",
                        "Textures/GUI/Images_Store/Packs/",
                        "Textures/GUI/Sprites/",
                        "Textures/GUI/Images_TournamentRewards/"
                    };
                    int count = 0;
                    // The loop stops at the first sprite found, or returns null once all 13
                    // folders have been tried.
                    while (sprite == null)
                    {
                        if (count == paths.Length)
                        {
                            return null;
                        }
                        else
                        {
                            sprite = Resources.Load<Sprite>(paths[count] + iconName);
                        }
                        count++;
                    }
                }
            }
            return sprite;
        }
    }
}
