/*
 * Backs a horizontally snapping sale carousel. It holds the scroll, the snap and the
 * item-controller templates and exposes them through read-only properties. The controller
 * dictionary is created on first access, and the pack info popup is looked up from the
 * PopupManager registry on first use. OnShowInfoClick takes whichever item the snap currently
 * shows and routes it one of three ways: a crates item without a purchase controller runs its own
 * crates handler, a paid item opens the pack info popup with that item's purchase controller and
 * data, and a free item raises OnItemClickEvent through OnItemClick.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using CytaVan.Common.UI;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Core;
using EvmeTra.App;
using CytaVan.InAppPurchases;
using CytaVan.UI.Menu.Shop;
using EvmeTra.Game;

namespace EvmeTra.UI.Menu.Shop
{
    using Utils;

    public class MainSaleView : UIView
    {
        /// <summary>
        /// Raised by OnItemClick, which does nothing when no handler is attached.
        /// </summary>
        public Action OnItemClickEvent;

        [SerializeField]
        private ContentRows _contentRows;
        [SerializeField]
        private MainSaleItemController _mainSaleItemController;
        [SerializeField]
        private MainSaleItemController _mainCurrencyItemController;
        [SerializeField]
        private MainSaleItemController _mainCratesItemController;
        /// <summary>
        /// Unity does not serialize Dictionary fields, so this is null at runtime until the
        /// MainSaleItemControllers getter creates it.
        /// </summary>
        [SerializeField]
        private Dictionary<string, MainSaleItemController> _mainSaleItemControllers;

        public GameObject PaginatorItem;

        [SerializeField]
        private UI_InfiniteScroll _scroll;
        [SerializeField]
        private HorizontalScrollSnap _scrollSnap;

        [SerializeField]
        private PopupPackInfoView _popupPackInfo;

        /// <summary>
        /// Handed to the current item's buy view each time OnShowInfoClick runs, before the popup
        /// can open.
        /// </summary>
        public Button Button;

        #region Properties

        public ContentRows ContentRows
        {
            get { return _contentRows; }
        }

        public MainSaleItemController MainSaleItemController
        {
            get { return _mainSaleItemController; }
        }

        public MainSaleItemController MainCurrencyItemController
        {
            get { return _mainCurrencyItemController; }
        }

        public MainSaleItemController MainCratesItemController
        {
            get { return _mainCratesItemController; }
        }

        public Dictionary<string, MainSaleItemController> MainSaleItemControllers
        {
            get
            {
                if (_mainSaleItemControllers == null)
                {
                    _mainSaleItemControllers = new Dictionary<string, MainSaleItemController>();
                }
                return _mainSaleItemControllers;
            }
        }

        public UI_InfiniteScroll Scroll
        {
            get { return _scroll; }
            set { _scroll = value; }
        }

        public HorizontalScrollSnap ScrollSnap
        {
            get { return _scrollSnap; }
        }

        public PopupPackInfoView PopupPackInfo
        {
            get
            {
                if (_popupPackInfo == null)
                {
                    // Cached once found. If the registry returns null, the lookup runs again on
                    // the next access and callers skip the popup.
                    _popupPackInfo = DontDestroyMonoSingleton<PopupManager>.Instance
                        .GetRegisteredPopup<PopupPackInfoView>();
                }
                return _popupPackInfo;
            }
        }

        #endregion


        public void OnShowInfoClick()
        {
            // Only the item the snap currently shows is used. With no current item, or one without
            // a MainSaleItemController, the method does nothing.
            GameObject curItem = ScrollSnap.CurrentItem;

            MainSaleItemController itemController = null;

            if (curItem != null)
            {
                itemController = curItem.GetComponent<MainSaleItemController>();
            }

            if (itemController != null)
            {
                // The crates entry is recognised by its item ID and has no purchase controller. It
                // leaves through its own click handler before any BuyController member is read.
                if (itemController.View.BuyController == null &&
                    itemController.View.ShopItemsData.itemID == "MainCratesItemController1")
                {
                    itemController.OnCratesClick();
                    return;
                }

                itemController.View.BuyController.View.Button = Button;

                // Free items skip the info popup and go straight to the click event.
                if (itemController.View.BuyController.View.CurrencyType != CurrencyType.Free)
                {
                    if (PopupPackInfo != null)
                    {
                        PopupPackInfo.BuyController = itemController.View.BuyController;
                        PopupPackInfo.ShopItemsData = itemController.View.ShopItemsData;
                        PopupPackInfo.gameObject.SetActive(true);
                    }
                }
                else
                {
                    OnItemClick();
                }
            }
        }

        public void OnItemClick()
        {
            if (OnItemClickEvent != null)
            {
                OnItemClickEvent();
            }
        }
    }
}
