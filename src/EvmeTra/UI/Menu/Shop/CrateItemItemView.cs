/*
 * Holds the count label and icon for one crate reward slot.
 */
using CytaVan.Common.UI;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Shop
{
    public class CrateItemItemView : CytaVan.Common.UI.UIView
    {

        [SerializeField]
        private Text _count;

        [SerializeField]
        private Image _image;

        public Text Count
        {
            get { return _count; }
        }
        public Image Image
        {
            get { return _image; }
        }
    }
}
