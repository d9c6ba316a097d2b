/*
 * A view for the free-reward offer. It gives its controller the available and cooldown objects,
 * the timer text and the buy controller. It also holds TimeRemain and CurItem as public state that
 * the controller reads and writes, and forwards the buy click to OnBtnBuyClickEvent when a handler
 * is set.
 */
using CytaVan.Common.UI;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Shop
{ 
    public class AdFreeView : UIView
    {
        public Action OnBtnBuyClickEvent;

        [SerializeField]
        private GameObject _enableObj;
        [SerializeField]
        private GameObject _disableObj;
        [SerializeField]
        private Text _timer;

        public TimeSpan TimeRemain;

        /// <summary>
        /// Defaults to None. The controller recomputes TimeRemain on a buy click only when this is
        /// Credits.
        /// </summary>
        public FreeItem CurItem = FreeItem.None;

        [SerializeField]
        private BuyController _buyController;

        public enum FreeItem
        {
            Crate,
            Credits,
            Gold,
            None
        };

        public GameObject EnableObj
        { get { return _enableObj; } }

        public GameObject DisableObj
        { get { return _disableObj; } }

        public Text Timer
        { get { return _timer; } }

        public BuyController BuyController
        { get { return _buyController; } }

        public void OnBuyBtnClick()
        {
            if (OnBtnBuyClickEvent != null)
            {
                OnBtnBuyClickEvent();
            }
        }
    }
}
