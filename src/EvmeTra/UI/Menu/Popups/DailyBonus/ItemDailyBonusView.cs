/*
 * Holds one day tile's status objects and FX object, and lets callers raise its three actions
 * through public methods; each method calls the matching Action only when a handler is attached
 * and does nothing otherwise.
 */
using System;
using CytaVan.Common.UI;
using UnityEngine;

namespace EvmeTra.UI.Menu.Popups.DailyBonus
{
    public class ItemDailyBonusView : UIView {
        public GameObject[] Status;
        public GameObject FX;

        public Action OnReadyStatusActivateEvent;
        public Action OnFxActivateEvent;
        public Action OnResetItemEvent;
            
        public void OnReadyStatusActivate()
        {
            if (OnReadyStatusActivateEvent != null)
            {
                OnReadyStatusActivateEvent();
            }
        }
            
        public void OnFxActivate()
        {
            if (OnFxActivateEvent != null)
            {
                OnFxActivateEvent();
            }
        }
        public void OnResetItem()
        {
            if (OnResetItemEvent != null)
            {
                OnResetItemEvent();
            }
        }
    }
}
