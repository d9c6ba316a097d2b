/*
 * Holds the image, blueprint image and rarity display of one reward slot on a tile.
 */
using EvmeTra.UI.Menu.Equipment;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Shop
{
    public class BlackMarketImageItemData : MonoBehaviour {
        public Image Image;
        public Image ImageBlueprint;
        public RarityView RarityView;
    }
}
