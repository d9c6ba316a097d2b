/*
 * Holds the state and event hooks for one shop buy widget. Setting the currency type or price
 * through its properties raises a change event, so listeners can redraw the button. The view holds
 * one button reference per purchase state, and a controller decides which one to show. Click and
 * pending-end calls from the UI are passed on as events. The HUD controller and the
 * not-enough-currency popup are looked up only when first requested.
 */
using System;
using System.Collections.Generic;
using CytaVan.Common.UI;
using CytaVan.Common.Utils.Singleton;
using CytaVan.UI.Menu.Shop;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Shop
{
    public class BuyView : UIView
    {
        /// <summary>
        /// Raised by both the CurrencyType and CurrencyStringType setters, on every assignment,
        /// even when the value is unchanged.
        /// </summary>
        public System.Action OnCurrencyTypeChange;
        /// <summary>
        /// Raised by both the CurrencyCount and CurrencyTextCount setters, on every assignment.
        /// </summary>
        public System.Action OnCurrencyCountChange;

        /// <summary>
        /// Raised from OnBuyBtnBuyClick. CratesController connects it to the owning crate view's
        /// OnBuyBtnClick, so a buy click reaches that crate's controller.
        /// </summary>
        public System.Action OnBuyBtnBuyClickEvent;
        public System.Action OnBuyPendingEndEvent;

        [SerializeField]
        private EvmeTra.UI.Menu.MenuHud.MenuHUDController _menuHUDController;

        [SerializeField]
        private PopupNotEnoughCurrencyView _popupNotEnoughCurrency;

#region CurrencyButtons

        [SerializeField]
        private uint _currencyCount = 0;

        [SerializeField]
        private CurrencyType _currencyType = EvmeTra.UI.Menu.Shop.CurrencyType.Free;

        [SerializeField]
        private string _currencyStringType = string.Empty;

        [SerializeField]
        private string _currencyTextCount = "0.00 Rub";

#endregion CurrencyButtons


        [SerializeField]
        private ShopItemsData _itemData;

        [SerializeField]
        private BuyButton _btnCurrency;

        [SerializeField]
        private BuyButton _btnPremium;

        [SerializeField]
        private BuyButton _btnReal;

        [SerializeField]
        private BuyButton _btnFree;

        [SerializeField]
        private BuyButton _btnBought;

        [SerializeField]
        private BuyButton _btnDisable;

        [SerializeField]
        private BuyButton _btnEnable;

        [SerializeField]
        private TimeButton _btnTime;

        [SerializeField]
        private BuyButton _btnPending;

        [SerializeField]
        private Button _button;

        public List<CrateOptionItem> DropedItems;

        /// <summary>
        /// Set to true by CratesController only for the free crate's buy widget.
        /// </summary>
        public bool CanUseAds = false;

        public MenuHud.MenuHUDController MenuHUDController
        {
            get
            {
                // If nothing is assigned in the inspector, the first MenuHUDController in the
                // scene is found and cached. A scene search runs again only while the field is
                // still null.
                if (_menuHUDController == null)
                {
                    _menuHUDController = FindObjectOfType<MenuHud.MenuHUDController>();
                }

                return _menuHUDController;
            }
        }

        public CurrencyType CurrencyType
        {
            get { return _currencyType; }
            set
            {
                _currencyType = value;
                if (OnCurrencyTypeChange != null)
                {
                    OnCurrencyTypeChange();
                }
            }
        }

        public string CurrencyStringType
        {
            get { return _currencyStringType; }
            set
            {
                _currencyStringType = value;
                if (OnCurrencyTypeChange != null)
                {
                    OnCurrencyTypeChange();
                }
            }
        }

        public PopupNotEnoughCurrencyView PopupNotEnoughCurrency
        {
            get
            {
                if (_popupNotEnoughCurrency == null)
                {
                    // When the field is not assigned, the popup is taken from the PopupManager
                    // singleton's registered popups and cached for later reads.
                    _popupNotEnoughCurrency = CytaVan.Common.Utils.Singleton.DontDestroyMonoSingleton<CytaVan.Common.UI.PopupManager>.Instance.GetRegisteredPopup<CytaVan.UI.Menu.Shop.PopupNotEnoughCurrencyView>();
                }

                return _popupNotEnoughCurrency;
            }
        }

        public uint CurrencyCount
        {
            get { return _currencyCount; }
            set {
                _currencyCount = value;
                if (OnCurrencyCountChange != null)
                {
                    OnCurrencyCountChange();
                }

                }
        }

        public string CurrencyTextCount
        {
            get { return _currencyTextCount; }
            set
            {
                _currencyTextCount = value;
                if (OnCurrencyCountChange != null)
                {
                    OnCurrencyCountChange();
                }
            }
        }

        public ShopItemsData ItemData
        {
            get { return _itemData; }
            set { _itemData = value; }
        }

        /// <summary>
        /// The buttons are read-only and come from the inspector. Another component decides which
        /// of them is visible.
        /// </summary>
        public BuyButton BtnCurrency
        {
            get { return _btnCurrency; }
        }

        public BuyButton BtnPremium
        {
            get { return _btnPremium; }
        }

        public BuyButton BtnReal
        {
            get { return _btnReal; }
        }

        public BuyButton BtnFree
        {
            get { return _btnFree; }
        }

        public BuyButton BtnBought
        {
            get { return _btnBought; }
        }

        public BuyButton BtnDisable
        {
            get { return _btnDisable; }
        }

        public BuyButton BtnEnable
        {
            get { return _btnEnable; }
        }

        public TimeButton BtnTime
        {
            get { return _btnTime; }
        }

        public BuyButton BtnPending
        {
            get { return _btnPending; }
        }

        public Button Button
        {
            get { return _button; }
            set { _button = value; }
        }

        /// <summary>
        /// Entry point for the UI button. It does nothing when no handler is attached.
        /// </summary>
        public void OnBuyBtnBuyClick()
        {
            if (OnBuyBtnBuyClickEvent != null)
            {
                OnBuyBtnBuyClickEvent();
            }
        }

        /// <summary>
        /// Called when a pending purchase finishes, and relays that to any OnBuyPendingEndEvent
        /// listener.
        /// </summary>
        public void OnBuyPendingEnd()
        {
            if (OnBuyPendingEndEvent != null)
            {
                OnBuyPendingEndEvent();
            }
        }
    }
}
