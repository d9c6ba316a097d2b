/*
 * Holds the inspector-assigned parts of one currency-pack row and exposes them as read-only
 * properties for NotEnoughCurrencyItemController to fill.
 */
using CytaVan.Common.UI;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Shop
{
    public class NotEnoughCurrencyItemView : CytaVan.Common.UI.UIView
    {
        /// <summary>
        /// The gold and credits icons are exposed but not set by OnFillItem, which changes only
        /// Image.
        /// </summary>
        [SerializeField]
        private Image _goldmage, _creditsImage;

        [SerializeField]
        private Text _title, _count, _bonus;

        [SerializeField]
        private Image _image;

        /// <summary>
        /// The buy controller receives the price text, item data, payment currency and purchase
        /// flags from OnFillItem.
        /// </summary>
        [SerializeField]
        private EvmeTra.UI.Menu.Shop.BuyController _buyController;

        public Image Goldmage
        {
            get
            {
                return _goldmage;
            }
        }

        public Image CreditsImage
        {
            get
            {
                return _creditsImage;
            }
        }

        public Text Title
        {
            get
            {
                return _title;
            }
        }

        public Text Count
        {
            get
            {
                return _count;
            }
        }

        public Text Bonus
        {
            get
            {
                return _bonus;
            }
        }

        public Image Image
        {
            get
            {
                return _image;
            }
        }

        public BuyController BuyController
        {
            get
            {
                return _buyController;
            }
        }
    }

}
