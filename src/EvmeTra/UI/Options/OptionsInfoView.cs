/*
 * Info page view that holds the main options controller link used to hide and restore that panel,
 * plus a back hook that raises OnBtnBackClickEvent when a handler is attached.
 */
using CytaVan.Common.UI;
using UnityEngine;

namespace EvmeTra.UI.Options
{
    public class OptionsInfoView : UIView
    {
        [SerializeField]
        private OptionsMainController optionsMainController;

        public OptionsMainController OptionsMainController
        {
            get
            {
                return optionsMainController;
            }
        }

        public System.Action OnBtnBackClickEvent;
        public void OnBtnBackClick()
        {
            if (this.OnBtnBackClickEvent != null)
            {
                this.OnBtnBackClickEvent();
            }
        }
    }
}
