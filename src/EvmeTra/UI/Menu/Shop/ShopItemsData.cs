/*
 * Carries one shop entry between shop views: IDs, type, prices, pack contents, boost and bonus
 * fields, and sprites. Setting any of the three sprite-name properties to a non-empty name loads
 * the matching sprite at once through GetSprite. isWeapon must therefore be set before those
 * names, because it decides whether the sprite comes from the weapon preview source or from the
 * Resources folders.
 */
using EvmeTra.Game;
using System.Collections.Generic;
using UnityEngine;

namespace EvmeTra.UI.Menu.Shop
{
    [System.Serializable]
    public class ShopItemsData
    {
        public string ItemSpriteName
        {
            get { return _itemSpriteName; }
            // An empty name updates only the stored name and keeps the sprite that was loaded
            // before.
            set
            {
                _itemSpriteName = value;
                if (_itemSpriteName != string.Empty)
                {
                    itemSprite = GetSprite(_itemSpriteName);
                }
            }
        }
        public string ItemBlueprintSpriteName
        {
            get { return _itemBlueprintSpriteName; }
            set
            {
                _itemBlueprintSpriteName = value;
                if (_itemBlueprintSpriteName != string.Empty)
                {
                    itemBlueprintSprite = GetSprite(_itemBlueprintSpriteName);
                }
            }
        }
        public string ItemSkinSpriteName
        {
            get { return _itemSkinSpriteName; }
            set
            {
                _itemSkinSpriteName = value;
                if (_itemSkinSpriteName != string.Empty)
                {
                    itemSkinSprite = GetSprite(_itemSkinSpriteName);
                }
            }
        }

        /// <summary>
        /// Weapons always go to WeaponFactory, even with an empty name. For other items, a null or
        /// empty name logs a warning and returns null. Names containing "killsign" load only from
        /// the kill-sign folder. Other names are tried in the folder order below, and the first hit
        /// wins, so a name present in both Images_Items/ and Images_Store/ loads from
        /// Images_Items/.
        /// </summary>
        public Sprite GetSprite(string icon)
        {
            Sprite result = null;
            if (isWeapon)
            {
                result = WeaponFactory.GetPreviewGunSprite(icon);
            }
            else if (string.IsNullOrEmpty(icon))
            {
                Debug.LogWarning("BlackMarketController.GetIcon() icon can not be null");
            }
            else
            {
                // The name returned by CheckIconFormat is used both for the "killsign" test and
                // for every load path.
                icon = bl_UtilityHelper.CheckIconFormat(icon);
                if (icon.Contains("killsign"))
                {
                    return Resources.Load<Sprite>("Textures/GUI/Images_Killsigns/" + icon);
                }
                else
                {
                    //Recognizing folder problem
                    string[] pathFolder = new string[]
                    {
                        "Textures/GUI/Images_Items/",
                        "Textures/GUI/Images_Items/Customization/",
                        "Textures/GUI/Images_Items/Skins/",
                        "Textures/GUI/Images_Items/Features/",
                        "Textures/GUI/Images_Killsigns/",
                        "Textures/GUI/Images_Maps/",
                        "Textures/GUI/Images_Promo/",
                        "Textures/GUI/Images_Store/",
                        "Textures/GUI/Images_Store/Currency/",
                        "Textures/GUI/Images_Store/Crates/",
                        "Textures/GUI/Images_Store/Packs/",
                        "Textures/GUI/Sprites/",
                    };
                    int folderCount = 0;
                    // Stops at the first sprite that loads. When the last folder also misses, it
                    // returns null instead of indexing past the array.
                    while (result == null)
                    {
                        result = Resources.Load<Sprite>(pathFolder[folderCount] + icon);
                        folderCount++;
                        if (result == null && folderCount == pathFolder.Length)
                        {
                            return null;
                        }
                    }
                }
            }
            return result;
        }

        public string itemID = string.Empty;
        public string skinID = string.Empty;
        public string type = string.Empty;
        public string itemName = string.Empty;
        public string itemDesc = string.Empty;
        public string universeName = string.Empty;
        public string purchaseId = string.Empty;
        public int Rarity;
        public bool isWeapon;
        public bool isPack;
        public bool buyOneTime = true;
        public bool IsBought;
        public bool isFree;
        public string packItemID = string.Empty;
        public int packItemCount = 0;
        public int blueprintCurCount = 0;
        public int blueprintMaxCount = 0;
        public Dictionary<string, uint> CurrencyPrices;
        public CrateInitSettings crateSettings;
        public List<ItemsTypeCount> itemsType;
        public List<string> items;
        public string Tag = string.Empty;
        public int GoldsCount = 0;
        public int CreditsCount = 0;
        public int AllCount = 0;
        public bool NeedBonus = true;
        public string BonusText = "gold_99_free";
        public uint? usagePeriod = 0;
        public BoostTypes boostType = BoostTypes.None;

        public Sprite itemSprite;
        public Color? itemSpriteColor;
        public Sprite itemBlueprintSprite;
        public Sprite itemSkinSprite;

        /// <summary>
        /// Start empty so that an untouched name property reads as an empty string rather than
        /// null.
        /// </summary>
        string _itemSpriteName = string.Empty;
        string _itemBlueprintSpriteName = string.Empty;
        string _itemSkinSpriteName = string.Empty;
    }
}
