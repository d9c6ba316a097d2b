/*
 * Exposes, read-only, the inspector-assigned plain text, highlighted text and image of one pack
 * description entry, for other code to fill.
 */
using UnityEngine;
using CytaVan.Common.UI;
using CytaVan.Common.Utils.Singleton;
using CytaVan.InAppPurchases;
using CytaVan.UI.Menu.Shop;
using EvmeTra.App;
using EvmeTra.UI.Menu.Shop;
using EvmeTra.Game;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Shop
{
    public class PacksItemDescView : UIView
    {
        #region Fields

        [SerializeField]
        private Text _description;
        [SerializeField]
        private Text _descriptionHighligted;
        [SerializeField]
        private Image _image;

        #endregion

        #region Properties

        public Text Description
        {
            get { return _description; }
        }

        public Text DescriptionHighligted
        {
            get { return _descriptionHighligted; }
        }

        public Image Image
        {
            get { return _image; }
        }

        #endregion
    }
}
