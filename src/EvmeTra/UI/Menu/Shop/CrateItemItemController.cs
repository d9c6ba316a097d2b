/*
 * Shows one reward slot of a crate: the amount in the slot and its icon.
 */
using CytaVan.Common.UI;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Common.Utils.PlayFab;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Shop
{
    public class CrateItemItemController : CytaVan.Common.UI.UIController<CrateItemItemView>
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

        /// <summary>
        /// The count and image are each optional, and a missing one is skipped.
        /// </summary>
        public void FillItem(ShopItemsData shopItemsData)
        {
            if (View.Count != null)
            {
                View.Count.text = shopItemsData.packItemCount.ToString();

            }
            if (View.Image != null)
            {
                View.Image.sprite = shopItemsData.itemSprite;
                // The tint is applied only when the data has a color. Otherwise the image keeps
                // the color it already has.
                if (shopItemsData.itemSpriteColor != null) View.Image.color = shopItemsData.itemSpriteColor.Value;
            }
        }
    }
}
