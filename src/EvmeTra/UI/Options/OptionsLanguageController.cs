/*
 * Controller for the language page. On start it wires each configured language toggle to a click
 * handler and marks the toggle whose code equals the current Localization language. A click turns
 * on every toggle with the clicked code, turns off the rest and switches Localization to that
 * code. Enable and disable hide and restore the main options panel and add or remove the view's
 * back and language handlers.
 */
using CytaVan.Common.UI;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Core;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Options
{
    public class OptionsLanguageController : UIController<OptionsLanguageView>
    {
        protected override void OnStart()
        {
            base.OnStart();

            LanguageButton[] LanguageButtons = View.LanguageButtons;

            for (int i = 0; i < LanguageButtons.Length; i++)
            {
                // lang is declared inside the loop body, so each lambda captures its own entry and
                // passes its own language.
                var lang = LanguageButtons[i];
                var btn = lang.Toggle.GetComponent<Button>();
                // A toggle without a Button component gets no click listener, but its initial
                // on/off state is still set.
                if (btn != null)
                {
                    btn.onClick.AddListener(() => OnBtnLanguageClick(lang.Language));
                }
                lang.Toggle.IsOn = lang.Language == MonoSingleton<Localization>.Instance.Language;
            }
        }

        protected override void _OnEnable()
        {
            base._OnEnable();

            View.OptionsMainController.View.gameObject.SetActive(false);

            View.OnBtnBackClickEvent += OnBtnBackClick;
            View.OnBtnLanguageClickEvent += OnBtnLanguageClick;
        }

        protected override void _OnDisable()
        {
            base._OnDisable();

            View.OptionsMainController.View.gameObject.SetActive(true);
            View.OnBtnBackClickEvent -= OnBtnBackClick;
            View.OnBtnLanguageClickEvent -= OnBtnLanguageClick;
        }

        private void OnBtnLanguageClick(string language)
        {
            foreach (var ms in View.LanguageButtons)
            {
                ms.Toggle.IsOn = ms.Language == language;
            }
            MonoSingleton<Localization>.Instance.ChangeLanguage(language);
        }

        private void OnBtnBackClick()
        {
            this.Close();
        }

        private void Close()
        {
            this.gameObject.SetActive(false);
        }
    }

    [System.Serializable]
    public class LanguageButton
    {
        public string Language;

        public ToggleButton Toggle;
    }
}
