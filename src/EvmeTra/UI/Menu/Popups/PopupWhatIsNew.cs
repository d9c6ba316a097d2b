/*
 * Shows a what's-new popup once per application version. IsNeedShow compares the version stored in
 * PlayerPrefs with Application.version. Enabling the popup records the current version, so
 * IsNeedShow is false afterwards. Show stores an optional callback that runs once when the popup
 * is next disabled and is then cleared.
 */
using System;
using UnityEngine;
using CytaVan.Common.UI;

namespace EvmeTra.UI.Menu.Popups
{
    public class PopupWhatIsNew : PopupView
    {
        #region CONST_FIELDS

        private const string PrefsLatestVersionPopupWhatIsNewShow = "LatestVersionPopupWhatIsNewShow";

        #endregion CONST_FIELDS

        #region PRIVATE_AND_PROTECTED_FIELDS

        /// <summary>
        /// Set by Show and consumed in OnDisable; a later Show without a callback clears it.
        /// </summary>
        private System.Action OnCloseEvent;

        #endregion PRIVATE_AND_PROTECTED_FIELDS

        #region PROPERTIES

        public bool IsNeedShow
        {
            get
            {
                return PlayerPrefs.GetString(PrefsLatestVersionPopupWhatIsNewShow) != Application.version;
            }
        }

        #endregion PROPERTIES

        #region PUBLIC_AND_OVERRIDE_METHODS

        protected override void OnEnable()
        {
            base.OnEnable();

            if (IsNeedShow)
            {
                PlayerPrefs.SetString(PrefsLatestVersionPopupWhatIsNewShow, Application.version);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            if (OnCloseEvent != null)
            {
                OnCloseEvent();
                OnCloseEvent = null;
            }
        }

        public void Show(System.Action OnClose = null)
        {
            gameObject.SetActive(true);
            OnCloseEvent = OnClose;
        }

        public override void Close()
        {
            gameObject.SetActive(false);
        }

        #endregion PUBLIC_AND_OVERRIDE_METHODS
    }
}
