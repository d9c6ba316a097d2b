/*
 * Holds the black-market page's widgets and state that BlackMarketController reads and writes: the
 * tile template and row parents, the countdown text and times, the current and pending container
 * ids and the built tiles. Button handlers raise the click actions the controller subscribes to,
 * and several references are looked up lazily on first read.
 */
using System;
using System.Collections.Generic;
using CytaVan.Common.UI;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;
using CytaVan.UI.Menu.Shop;
using EvmeTra.Game.Player;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Shop
{
    public class BlackMarketView : UIView
    {
        /// <summary>
        /// Raised by the button handlers below; the controller adds and removes its handlers on
        /// enable and disable. The back action is not raised here, since OnShopBtnHideClick hides
        /// the page directly.
        /// </summary>
        public Action OnShopBtnBackClickEvent;
        public Action OnBlackMarketBtnRefreshClickEvent;
        public Action OnBlackMarketBtnAdsClickEvent;
        [SerializeField] private PlayerSettingsStorage _playerSettingsStorage;

        /// <summary>
        /// Taken from MainSceneConnection on the root object when not assigned; stays null if the
        /// root has none, and is looked up again on the next read.
        /// </summary>
        public PlayerSettingsStorage PlayerSettingsStorage
        {
            get
            {
                if (_playerSettingsStorage == null)
                {
                    var scene = transform.root.GetComponent<MainSceneConnection>();
                    if (scene != null)
                    {
                        _playerSettingsStorage = scene._playerSettingsStorage;
                    }
                }
                return _playerSettingsStorage;
            }

        }
        
        [SerializeField] private BlackMarketItemController _blackMarketItemController;

        public BlackMarketItemController BlackMarketItemController
        {
            get { return _blackMarketItemController; }
        }

        [SerializeField] private ContentRows _contentRows;
        public ContentRows ContentRows
        {
            get { return _contentRows; }
        }

        [SerializeField] private PopupNotEnoughCurrencyView _popupNotEnoughCurrency;

        /// <summary>
        /// Fetched from the registered popups on first read when not assigned.
        /// </summary>
        public PopupNotEnoughCurrencyView PopupNotEnoughCurrency
        {
            get
            {
                if (_popupNotEnoughCurrency == null)
                {
                    _popupNotEnoughCurrency = DontDestroyMonoSingleton<PopupManager>.Instance.GetRegisteredPopup<PopupNotEnoughCurrencyView>(); 
                }
                
                return _popupNotEnoughCurrency;
            }
        }

        public Text TimeTextRemain;

        /// <summary>
        /// Set from the container's expiration and ticked down by the controller's countdown.
        /// </summary>
        public TimeSpan TimeRemain;
        public TimeSpan TimeAdsRemain;
        private string curContainerID = string.Empty;

        /// <summary>
        /// Each set is copied to the store main page's view when one is assigned, keeping both
        /// pages on the same container.
        /// </summary>
        public string CurContainerID {
            get => curContainerID;
            set 
            {
                curContainerID = value;
                if(StoreMainPageController != null)
                    StoreMainPageController.View.CurContainerID = curContainerID;
            } 
        }

        /// <summary>
        /// Container picked for a refresh or an add; it becomes CurContainerID only once the
        /// request succeeds.
        /// </summary>
        public string buyingContainerID = string.Empty;

        [SerializeField] private StoreMainPageController _storeMainPageController;

        public StoreMainPageController StoreMainPageController
        {
            get { return _storeMainPageController; }
        }
        
        [SerializeField] private Dictionary<string,BlackMarketItemController> _blackMarketItemControllers;
        /// <summary>
        /// Tiles keyed by item id, created empty on first read.
        /// </summary>
        public Dictionary<string,BlackMarketItemController> BlackMarketItemControllers
        {
            get
            {
                if (_blackMarketItemControllers == null)
                {
                    _blackMarketItemControllers = new Dictionary<string, BlackMarketItemController>();
                }

                return _blackMarketItemControllers;
            }
        }

        public GameObject BtnFreeUnlock;

        public void OnShopBtnHideClick()
        {
            gameObject.SetActive(false);
        }
        public void OnBlackMarketRefreshClick()
        {
            if (OnBlackMarketBtnRefreshClickEvent != null)
            {
                OnBlackMarketBtnRefreshClickEvent.Invoke();
            }
        }
        
        public void OnBlackMarketAdsClick()
        {
            if (OnBlackMarketBtnAdsClickEvent != null)
            {
                OnBlackMarketBtnAdsClickEvent.Invoke();
            }
        }
    }
    
}
