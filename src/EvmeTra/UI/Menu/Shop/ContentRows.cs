/*
 * Holds the row objects that CratesController fills with crate cards, in index order.
 */
using CytaVan.Common.UI;
using UnityEngine;
using UnityEngine.UI;


namespace EvmeTra.UI.Menu.Shop
{
    public class ContentRows : CytaVan.Common.UI.UIView
    {

        public GameObject[] Rows;
    }
}
