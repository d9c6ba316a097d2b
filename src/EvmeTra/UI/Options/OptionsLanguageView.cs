/*
 * Language page view: holds the main options controller link and the Inspector-filled array of
 * language buttons that the language controller walks, plus back and language-click events that
 * the controller subscribes to.
 */
using CytaVan.Common.UI;
using UnityEngine;
using System.Collections.Generic;

namespace EvmeTra.UI.Options
{
    public class OptionsLanguageView : UIView
    {
        [SerializeField]
        private OptionsMainController optionsMainController;

        [SerializeField]
        private LanguageButton[] languageButtons;

        public OptionsMainController OptionsMainController
        {
            get
            {
                return optionsMainController;
            }

        }

        public LanguageButton[] LanguageButtons { get => languageButtons;  }

        [SerializeField]
        public Dictionary<string, TwoStatesObject> btnLanguages;

        public System.Action OnBtnBackClickEvent;
        public void OnBtnBackClick()
        {
            if (this.OnBtnBackClickEvent != null)
            {
                this.OnBtnBackClickEvent();
            }
        }

        /// <summary>
        /// Carries the chosen language code to the controller's OnBtnLanguageClick.
        /// </summary>
        public System.Action<string> OnBtnLanguageClickEvent;
    }
}
