/*
 * Localizes the uGUI Text on the same GameObject and can format the result with parameters. Start
 * subscribes to the Localization language-change event and runs a first refresh. Each refresh
 * turns the current key into a string and caches it in text. UpdateText then writes that string to
 * the component, formatted with any stored parameters.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using CytaVan.Core;
using CytaVan.Common.Utils.Singleton;

namespace CytaVan.Core
{
    [DisallowMultipleComponent]
    public class LocalizationTextUI : MonoBehaviour
    {
        #region Static variables
        /// <summary>
        /// Marker for a key that has not been set. On the next refresh it is replaced by GetKey,
        /// which gives the Text's own content. An empty key is a different case and produces empty
        /// text.
        /// </summary>
        private static string nullKey = "null";
        #endregion

        #region Private variables
        protected Text _textUgui;
        private string text;
        private object[] parameters;
        private bool isChangeLanguageStart = false;
        private string _localizationKey = nullKey;
        #endregion

        public string LocalizationKey
        {
            get
            {
                return _localizationKey;
            }
            set
            {
                // Assigning a different key refreshes at once. Assigning the same key does
                // nothing.
                if (value != _localizationKey)
                {
                    _localizationKey = value;
                    ChangeLanguageCommand();
                }
            }
        }

        #region Unity events
        void Start()
        {
            MonoSingleton<Localization>.Instance.OnChangeLanguageEvent += ChangeLanguageCommand;
            ChangeLanguageCommand();
        }

        protected virtual string GetKey()
        {
            return (this._textUgui != null) ? this._textUgui.text : string.Empty;
        }

        public void ChangeLanguageCommand()
        {
            if (this._textUgui == null)
            {
                this._textUgui = GetComponent<Text>();
            }

            if (_localizationKey == nullKey)
            {
                _localizationKey = GetKey();
            }

            if (!string.IsNullOrEmpty(_localizationKey))
            {                
                // In test mode the key is shown with a tilde in front instead of being looked up.
                // For example, key "menu_play" displays "~menu_play".
                if (Localization.TestMode)
                {
                    text = "~" + _localizationKey;
                }
                else 
                {
                    text = MonoSingleton<Localization>.Instance.GetValueByKey(_localizationKey, _localizationKey);
                }
            }
            else
            {
                text = string.Empty;
            }

            UpdateText();
        }

        public void SetParameters(params object[] parameters)
        {
            // The parameters are kept and reapplied on every later language change. The localized
            // string's placeholders must be covered by the array, e.g. "{0} coins" with (5) gives
            // "5 coins". Passing null as the array clears them.
            this.parameters = parameters;
            UpdateText();
        }

        private void UpdateText()
        {
            if (_textUgui != null)
            {
                if (parameters != null)
                {
                    _textUgui.text = String.Format(text, parameters);
                }
                else
                {
                    _textUgui.text = text;
                }
            }
        }

        private void OnDestroy()
        {
            // Unsubscribes only while the singleton still exists, so destroying this component
            // after the Localization object does not reach it through Instance.
            if (MonoSingleton<Localization>.IsAlive)
            {
                MonoSingleton<Localization>.Instance.OnChangeLanguageEvent -= ChangeLanguageCommand;
            }
        }
        #endregion
    }
}
