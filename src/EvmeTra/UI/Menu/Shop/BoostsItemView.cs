/*
 * Serialized references for one boost item. The enabled and disabled versions each get a title, a
 * time label and an image, all of which may be null. The BuyController takes the price and the
 * purchase.
 */
using CytaVan.Common.UI;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Shop
{
    public class BoostsItemView : UIView
    {
        [SerializeField]
        private Text _title;
        public Text Title { get { return _title; } }

        [SerializeField]
        private Text _titleDisable;
        public Text TitleDisable { get { return _titleDisable; } }

        [SerializeField]
        private Text _time;
        public Text Time { get { return _time; } }

        [SerializeField]
        private Text _timeDisable;
        public Text TimeDisable { get { return _timeDisable; } }

        [SerializeField]
        private Image _image;
        public Image Image { get { return _image; } }

        [SerializeField]
        private Image _imageDisable;
        public Image ImageDisable { get { return _imageDisable; } }

        [SerializeField]
        private BuyController _buyController;
        public BuyController BuyController { get { return _buyController; } }
    }
}
