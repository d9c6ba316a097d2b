/*
 * Holds the card templates, the free card, the content rows and the cards created so far by item
 * ID, for CratesController.
 */
using CytaVan.Common.UI;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
   
namespace EvmeTra.UI.Menu.Shop
{
    public class CratesView : CytaVan.Common.UI.UIView
    {
        public System.Action OnShopBtnBackClickEvent;

        [SerializeField]
        private CrateItemController _crateItemController;

        [SerializeField]
        private CrateItemController _crateItemComingSoonController;

        [SerializeField]
        private CrateItemController _crateFreeItemController;

        [SerializeField]
        private ContentRows _contentRows;

        /// <summary>
        /// Unity does not serialize Dictionary fields, so this starts as null and is created on
        /// first access through CratesItemControllers.
        /// </summary>
        [SerializeField]
        private Dictionary<string, CrateItemController> _cratesItemControllers;

        public CrateItemController CrateItemController
        {
            get { return _crateItemController; }
        }

        public CrateItemController CrateItemComingSoonController
        {
            get { return _crateItemComingSoonController; }
        }

        public CrateItemController CrateFreeItemController
        {
            get { return _crateFreeItemController; }
        }

        public ContentRows ContentRows
        {
            get { return _contentRows; }
        }

        public Dictionary<string, CrateItemController> CratesItemControllers
        {
            get {
                if (_cratesItemControllers == null) {
                    _cratesItemControllers = new Dictionary<string, CrateItemController>();
                    
                        }
                return _cratesItemControllers;
            }
        }

        /// <summary>
        /// Hides the whole crates panel. CratesController's back handler does the same thing.
        /// </summary>
        public void OnShopBtnHideClick()
        {
            gameObject.SetActive(false);
        }
    }
}
