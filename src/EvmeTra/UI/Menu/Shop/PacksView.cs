/*
 * Holds the scene references for the pack shop. These are the row container that receives new
 * entries, the plain and currency entry templates, the main sale controller, and the dictionary of
 * created entries keyed by item ID, which PacksController fills and prunes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using CytaVan.Common.UI;
using CytaVan.Core;
using CytaVan.InAppPurchases;
using CytaVan.UI.Menu.Shop;
using EvmeTra.Game;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;

namespace EvmeTra.UI.Menu.Shop
{

    using PlayFab.ClientModels;

    public class PacksView : UIView
    {
        /// <summary>
        /// PacksController subscribes to this while enabled and hides its own object when it fires.
        /// </summary>
        public Action OnShopBtnBackClickEvent;

        [SerializeField]
        private ContentRows _contentRows;
        [SerializeField]
        private PacksItemController _packsItemController;
        [SerializeField]
        private PacksItemController _packsItemCurrencyController;
        [SerializeField]
        private MainSaleController _mainSaleController;
        /// <summary>
        /// Unity does not serialize Dictionary fields, so the getter creates this on first access
        /// and it exists only at runtime.
        /// </summary>
        [SerializeField]
        private Dictionary<string, PacksItemController> _packsItemControllers;

        #region Properties

        public ContentRows ContentRows
        {
            get { return _contentRows; }
        }

        public PacksItemController PacksItemController
        {
            get { return _packsItemController; }
        }

        public PacksItemController PacksItemCurrencyController
        {
            get { return _packsItemCurrencyController; }
        }
        
        public MainSaleController MainSaleController
        {
            get { return _mainSaleController; }
        }

        public Dictionary<string, PacksItemController> PacksItemControllers
        {
            get
            {
                if (_packsItemControllers == null)
                {
                    _packsItemControllers = new Dictionary<string, PacksItemController>();
                }
                return _packsItemControllers;
            }
        }

        #endregion

        /// <summary>
        /// Only hides the view; it does not raise OnShopBtnBackClickEvent.
        /// </summary>
        public void OnShopBtnHideClick()
        {
            gameObject.SetActive(false);
        }
    }
}
