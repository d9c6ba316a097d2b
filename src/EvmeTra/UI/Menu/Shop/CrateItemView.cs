/*
 * Holds the UI references and state of one crate card that CrateItemController reads and changes.
 * It relays the buy click as an event and holds the free-crate countdown value.
 */
using System;
using System.Collections.Generic;
using CytaVan.Common.UI;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Shop
{
    public class CrateItemView : CytaVan.Common.UI.UIView
    {

        public System.Action OnBtnBuyClickEvent;

        [SerializeField]
        private ShopController _shopController;

        [SerializeField]
        private Text _title;

        [SerializeField]
        private Text _description;

        [SerializeField]
        private Image _image;

        [SerializeField]
        private CrateItemItemController _blueprintItem;

        [SerializeField]
        private List<CrateItemTypeController> _itemTypes;

        /// <summary>
        /// Set by CrateItemController to the panel that matches the crate's container type.
        /// </summary>
        public CrateItemTypeController CurItemType;

        /// <summary>
        /// Indexed by rarity plus one, so index 0 is not used by the shown code.
        /// </summary>
        public List<Image> Ranks;

        [SerializeField]
        private BuyController _buyController;

        /// <summary>
        /// Switches the controller to free-crate behavior, with a cooldown and rewarded video
        /// instead of a purchase.
        /// </summary>
        [SerializeField]
        private bool _isFree = false;

        /// <summary>
        /// EnableObj and DisableObj are always switched opposite to each other: the disable object
        /// shows during cooldown.
        /// </summary>
        [SerializeField]
        private GameObject _enableObj;

        [SerializeField]
        private GameObject _disableObj;

        [SerializeField]
        private Text _timer;

        /// <summary>
        /// Remaining cooldown, counted down by the controller one second per tick. A negative value
        /// ends the cooldown.
        /// </summary>
        public TimeSpan TimeRemain;


        public ShopController ShopController
        {
            get { return _shopController; }
        }

        public Text Title
        {
            get { return _title; }
        }

        public Text Description
        {
            get { return _description; }
        }

        public Image Image
        {
            get { return _image; }
        }

        public CrateItemItemController BlueprintItem
        {
            get { return _blueprintItem; }
        }

        public List<CrateItemTypeController> ItemTypes
        {
            get { return _itemTypes; }
        }

        public BuyController BuyController
        {
            get { return _buyController; }
        }

        public bool IsFree
        {
            get { return _isFree; }
            set { _isFree = value; }
        }

        public GameObject EnableObj
        {
            get { return _enableObj; }
        }

        public GameObject DisableObj
        {
            get { return _disableObj; }
        }

        public Text Timer
        {
            get { return _timer; }
        }

        /// <summary>
        /// The buy widget's click event calls this, and CrateItemController handles the event.
        /// </summary>
        public void OnBuyBtnClick()
        {
            if (OnBtnBuyClickEvent != null)
            {
                OnBtnBuyClickEvent();
            }
        }
    }
}
