/*
 * Holds the description label and item objects of one container-type panel.
 */
using System.Collections.Generic;
using CytaVan.Common.UI;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Shop
{
    public class CrateItemTypeView : CytaVan.Common.UI.UIView
    {
        [SerializeField]
        private Text _description;

        [SerializeField]
        private List<GameObject> _items;

        public Text Description
        {
            get { return _description; }
        }

        public List<GameObject> Items
        {
            get { return _items; }
        }
    }
}
