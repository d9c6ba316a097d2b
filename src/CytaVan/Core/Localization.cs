using System;
using CytaVan.Common.Utils.Singleton;
using Newtonsoft.Json;
using UnityEngine;

namespace CytaVan.Core
{
    /// <summary>
    /// Texts by key in the current language, from the table in Resources/Localization (a
    /// LocalizeLanguages JSON). The chosen language is saved in PlayerPrefs; the first start takes
    /// the device language when the table has it, else English. A missing key gives the default
    /// value, or the key itself when there is none.
    /// </summary>
    public class Localization : MonoSingleton<Localization>
    {
        private const string TablePath = "Localization";
        private const string LanguagePrefsKey = "Language";
        private const string DefaultLanguage = "English";
        private const string DefaultLocale = "en_US";

        /// <summary>
        /// When set, LocalizationTextUI shows the keys (prefixed with "~") instead of the texts.
        /// </summary>
        public static bool TestMode;

        /// <summary>
        /// Raised after the language changed, so texts on screen fetch their values again.
        /// </summary>
        public event Action OnChangeLanguageEvent;

        private LocalizeLanguages _table;
        private string _language;

        private LocalizeLanguages Table
        {
            get
            {
                if (_table == null)
                {
                    Load();
                }
                return _table;
            }
        }

        /// <summary>
        /// The current language, by its name in the table ("English", "Russian", ...).
        /// </summary>
        public string Language
        {
            get
            {
                if (_table == null)
                {
                    Load();
                }
                return _language;
            }
        }

        /// <summary>
        /// Locale code of the current language, e.g. "en_US".
        /// </summary>
        public string Locale
        {
            get
            {
                string locale;
                if (Table.locales.TryGetValue(Language, out locale) && !string.IsNullOrEmpty(locale))
                {
                    return locale;
                }
                return DefaultLocale;
            }
        }

        public static string GetValue(string key, string defaultValue)
        {
            return Instance.GetValueByKey(key, defaultValue);
        }

        /// <summary>
        /// The text of key in language (the current one when null).
        /// </summary>
        public string GetValueByKey(string key, string defaultValue = null, string language = null)
        {
            return GetValueByKey(key, defaultValue, false, language);
        }

        /// <summary>
        /// As above; with fallbackToEnglish, a key missing in the language takes the English text
        /// before the default value.
        /// </summary>
        public string GetValueByKey(string key, string defaultValue, bool fallbackToEnglish, string language)
        {
            string value;
            if (TryGetText(language ?? Language, key, out value))
            {
                return value;
            }
            if (fallbackToEnglish && TryGetText(DefaultLanguage, key, out value))
            {
                return value;
            }
            return defaultValue ?? key;
        }

        public void ChangeLanguage(string language)
        {
            if (language == null || !Table.localization.ContainsKey(language))
            {
                Debug.LogWarning("Localization: no texts for language " + language);
                return;
            }
            if (language == _language)
            {
                return;
            }
            _language = language;
            PlayerPrefs.SetString(LanguagePrefsKey, language);
            PlayerPrefs.Save();
            if (OnChangeLanguageEvent != null)
            {
                OnChangeLanguageEvent();
            }
        }

        public void LocalizeTextMesh(TextMesh textMesh, string key, string defaultValue)
        {
            if (textMesh != null)
            {
                textMesh.text = TestMode ? "~" + key : GetValueByKey(key, defaultValue);
            }
        }

        protected override void OnCreate()
        {
            base.OnCreate();
            if (_table == null)
            {
                Load();
            }
        }

        private bool TryGetText(string language, string key, out string value)
        {
            value = null;
            KeyValueLocalize texts;
            return key != null && language != null && Table.localization.TryGetValue(language, out texts)
                && texts != null && texts.localizeItems != null && texts.localizeItems.TryGetValue(key, out value);
        }

        private void Load()
        {
            var asset = Resources.Load<TextAsset>(TablePath);
            if (asset != null)
            {
                _table = JsonConvert.DeserializeObject<LocalizeLanguages>(asset.text);
            }
            if (_table == null)
            {
                Debug.LogWarning("Localization: the table Resources/" + TablePath + " is missing");
                _table = new LocalizeLanguages();
            }

            string saved = PlayerPrefs.GetString(LanguagePrefsKey, string.Empty);
            string system = Application.systemLanguage.ToString();
            if (_table.localization.ContainsKey(saved))
            {
                _language = saved;
            }
            else if (_table.localization.ContainsKey(system))
            {
                _language = system;
            }
            else
            {
                _language = DefaultLanguage;
            }
        }
    }
}
