/*
 * Fills the description of a crate's container-type panel.
 */
using CytaVan.Common.UI;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Core;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Shop
{
    public class CrateItemTypeController : CytaVan.Common.UI.UIController<CrateItemTypeView>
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
        /// Only the localization key is set. The LocalizationTextUI component on the description
        /// turns it into the displayed text. Nothing happens if the description is not assigned.
        /// </summary>
        public void FillItem(ShopItemsData shopItemsData)
        {
            if (View.Description != null)
            {
                View.Description.GetComponent<LocalizationTextUI>().LocalizationKey = shopItemsData.itemDesc;
            }
        }
    }
}
