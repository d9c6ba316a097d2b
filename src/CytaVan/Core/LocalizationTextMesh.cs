/*
 * Localizes the TextMesh on the same GameObject. On Start it subscribes to the Localization
 * singleton's language-change event and runs a first refresh. Each refresh sends the mesh to
 * LocalizeTextMesh with a key that is read once from the mesh's initial text.
 */
using UnityEngine;
using UnityEngine.UI;
using CytaVan.Core;
using CytaVan.Common.Utils.Singleton;

namespace CytaVan.Core
{
    [DisallowMultipleComponent]
    public class LocalizationTextMesh : MonoBehaviour
    {
        #region Private variables
        protected TextMesh _textMesh;
        /// <summary>
        /// Stays empty until a refresh finds a TextMesh. After that it keeps the mesh's original
        /// text, so later refreshes use the key and never read back already translated text.
        /// </summary>
        private string _localizationKey = string.Empty;
        #endregion

        #region Unity events
        void Start()
        {
            MonoSingleton<Localization>.Instance.OnChangeLanguageEvent += ChangeLanguageCommand;
            ChangeLanguageCommand();
        }

        /// <summary>
        /// Subclasses can override this to supply the key another way. The default takes the text
        /// set on the mesh, or empty if there is no mesh.
        /// </summary>
        protected virtual string GetKey()
        {
            return (this._textMesh != null) ? this._textMesh.text : string.Empty;
        }

        public void ChangeLanguageCommand()
        {
            if (this._textMesh == null)
            {
                this._textMesh = GetComponent<TextMesh>();
            }

            if (this._textMesh != null)
            {
                if (string.IsNullOrEmpty(_localizationKey))
                {
                    _localizationKey = GetKey();
                }

                MonoSingleton<Localization>.Instance.LocalizeTextMesh(_textMesh, _localizationKey, _localizationKey);
            }
        }

        private void OnDestroy()
        {
            MonoSingleton<Localization>.Instance.OnChangeLanguageEvent -= ChangeLanguageCommand;
        }
        #endregion
    }
}
