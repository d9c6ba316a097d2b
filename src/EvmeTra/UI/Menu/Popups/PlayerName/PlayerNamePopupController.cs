/*
 * Controller for the first-time name popup view. It only logs on Awake when the PlayFab manager
 * instance exists, and its enable and disable hooks just call the UIController base.
 */
using UnityEngine;
using UnityEngine.UI;
using CytaVan.Common;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.UI;
using EvmeTra.UI.Menu.Home;

namespace EvmeTra.UI.Menu.Popups.PlayerName
{
    public class PlayerNamePopupController : UIController<PlayerNamePopupView>
    {
        #region PUBLIC_AND_OVERRIDE_METHODS

        private void Awake()
        {
            if (PlayFabManager.Instance != null)
                Debug.Log("PlayFabManager initialized.");
        }

        #endregion PUBLIC_AND_OVERRIDE_METHODS

        #region PROTECTED_AND_PRIVATE_METHODS

        protected override void _OnEnable()
        {
            base._OnEnable();
        }

        protected override void _OnDisable()
        {
            base._OnDisable();
        }

        #endregion PROTECTED_AND_PRIVATE_METHODS
    }
}
