/*
 * Holds the UI references for one pack entry in the shop list: title, description texts, image,
 * purchase controller and two currency labels, plus the ShopItemsData it currently shows.
 * PacksController fills the title, image and currency labels when it creates the entry.
 * OnShowInfoClick opens the pack info popup with this entry's purchase controller and data,
 * looking the popup up from the PopupManager registry on first use.
 */
using System.Collections.Generic;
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
    using PlayFab.ClientModels;


    using Newtonsoft.Json;

    public class PacksItemView : UIView
    {
        #region Fields

        /// <summary>
        /// Settable so the entry's data can be replaced. OnShowInfoClick passes whatever is stored
        /// here to the popup.
        /// </summary>
        [SerializeField]
        private ShopItemsData _shopItemsData;
        [SerializeField]
        private Text _title;
        [SerializeField]
        private Text _desc;
        [SerializeField]
        private GameObject _descriptionContainer;
        [SerializeField]
        private PopupPackInfoView _popupPackInfo;
        [SerializeField]
        private PacksItemDescView _descriptionItem;
        /// <summary>
        /// Unity does not serialize Dictionary fields, so this starts null and DescriptionItems
        /// creates it on first access.
        /// </summary>
        [SerializeField]
        private Dictionary<string, PacksItemDescView> _descriptionItems;
        [SerializeField]
        private Image _image;
        [SerializeField]
        private BuyController _buyController;
        [SerializeField]
        private Text _сurrency_01;
        [SerializeField]
        private Text _сurrency_02;

        #endregion

        #region Properties

        public ShopItemsData ShopItemsData
        {
            get { return _shopItemsData; }
            set { _shopItemsData = value; }
        }

        public Text Title
        {
            get { return _title; }
        }

        public Text Desc
        {
            get { return _desc; }
        }

        public GameObject DescriptionContainer
        {
            get { return _descriptionContainer; }
        }

        public PopupPackInfoView PopupPackInfo
        {
            get
            {
                if (_popupPackInfo == null)
                {
                    // Cached after a successful lookup. A null result leaves the field empty, so
                    // the lookup runs again on the next access.
                    _popupPackInfo = DontDestroyMonoSingleton<PopupManager>.Instance
                        .GetRegisteredPopup<PopupPackInfoView>();
                }
                return _popupPackInfo;
            }
        }

        public PacksItemDescView DescriptionItem
        {
            get { return _descriptionItem; }
        }

        public Dictionary<string, PacksItemDescView> DescriptionItems
        {
            get
            {
                if (_descriptionItems == null)
                {
                    _descriptionItems = new Dictionary<string, PacksItemDescView>();
                }
                return _descriptionItems;
            }
        }

        public Image Image
        {
            get { return _image; }
        }

        public BuyController BuyController
        {
            get { return _buyController; }
        }

        public Text Currency_01
        {
            get { return _сurrency_01; }
        }

        public Text Currency_02
        {
            get { return _сurrency_02; }
        }

        #endregion


        public void OnShowInfoClick()
        {
            if (PopupPackInfo != null)
            {
                // The popup gets both the purchase controller and the data before it is activated,
                // so it opens showing this entry.
                PopupPackInfo.BuyController = this.BuyController;
                PopupPackInfo.ShopItemsData = this.ShopItemsData;
                PopupPackInfo.gameObject.SetActive(true);
            }
        }
    }
}
