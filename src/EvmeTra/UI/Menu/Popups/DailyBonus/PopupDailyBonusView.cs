/*
 * Exposes the daily bonus popup's buttons, tile scroll list, tile controllers and HUD controller
 * to PopupDailyBonusController. OnBtnClaimClick and OnUpdateView forward to the controller's
 * handlers only when one is attached. OnCheckPopups is a one-shot callback that the controller
 * fires and clears when the popup is disabled.
 */
using System;
using CytaVan.Common.UI;
using EvmeTra.UI.Menu.MenuHud;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Popups.DailyBonus
{
    public class PopupDailyBonusView : PopupView
    {
        [SerializeField]
        MenuHUDController _menuHUDController;
        public MenuHUDController MenuHUDController
        {
            get {return _menuHUDController; }
        }

        public Button CatchUpBtn;
        public Button ClaimBtn;
        public Button CloseBtn;

        public ScrollRect ItemsScroll;
        public ItemDailyBonusController[] ItemsDailyBonus;

        public Action OnBtnClaimClickEvent;
        public Action OnUpdateViewEvent;
        public Action OnCheckPopups;

        public void OnBtnClaimClick()
        {
            if (OnBtnClaimClickEvent != null)
            {
                OnBtnClaimClickEvent();
            }
        }

        public override void Close()
        {
            gameObject.SetActive(false);
        }

        public void OnUpdateView()
        {
            if (OnUpdateViewEvent != null)
            {
                OnUpdateViewEvent();
            }
        }
        
    }
}
