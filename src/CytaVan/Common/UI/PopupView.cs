using UnityEngine;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Common.UI;

namespace CytaVan.Common.UI
{
    ///  PopupView extends UIView and is the base of all window views (popups).
    /// It registers the popup with the PopupManager and reports when it is shown,
    /// closed and released
    public abstract class PopupView : UIView
    {
        #region Methods and functions
        /// <summary>
        /// override this function for basic implementations for popup
        /// </summary>
        public abstract void Close();
        #endregion
        #region MonoBehaviour
        protected virtual void OnCreate()
        {

        }
        private void Awake()
        {
            // Registration happens before OnCreate, so subclasses can rely on the popup already
            // being known to the PopupManager inside OnCreate.
            DontDestroyMonoSingleton<PopupManager>.Instance.RegisterPopup(this);
            OnCreate();
        }

        protected virtual void OnEnable()
        {
            DontDestroyMonoSingleton<PopupManager>.Instance.OnShowPopup(this);
        }

        protected virtual void OnDisable()
        {
            // Closing is only reported while the PopupManager is alive, so a popup disabled during
            // teardown does not go through Instance.
            if (DontDestroyMonoSingleton<PopupManager>.IsAlive)
            {
                DontDestroyMonoSingleton<PopupManager>.Instance.OnClosePopup(this);
            }
        }
        #endregion

        protected override void OnReleaseResource()
        {
            // Base resources are released first, and unregistering from the PopupManager comes
            // last.
            base.OnReleaseResource();
            if (DontDestroyMonoSingleton<PopupManager>.IsAlive)
            {
                DontDestroyMonoSingleton<PopupManager>.Instance.UnRegisterPopup(this);
            }
        }

    }
}
