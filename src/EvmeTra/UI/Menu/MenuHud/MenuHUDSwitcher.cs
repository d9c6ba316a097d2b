/*
 * Reconfigures the shared menu HUD for the screen this component sits on. When it is enabled, it
 * switches the HUD to the custom layout with its inspector options. When it is disabled, it resets
 * the HUD to the default layout unless setDefaultOnDisable is off. The HUD view is found through
 * the MainSceneConnection on the root of the hierarchy.
 */
using CytaVan.Common.UI;
using EvmeTra.UI.Menu.Equipment.Armor;
using EvmeTra.UI.Menu.MenuHud;
using EvmeTra.UI.Menu.Home;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.MenuHud {
    public class MenuHUDSwitcher : MonoBehaviour {
        [SerializeField]
        private string categoryKey = string.Empty;
        [SerializeField]
        private string subCategoryKey = string.Empty;
        [SerializeField]
        private bool showSettingsButton = true;
        [SerializeField]
        private bool setDefaultOnDisable = true;

        [Header("Custom Container Options")]
        [SerializeField]
        private bool showLeaderboardsButton = false;
        [SerializeField]
        private bool showCurrencies = false;
        [SerializeField]
        private bool showStoreButton = false;

        [SerializeField]
        private bool showSettingsInfo = false;

        private MainSceneConnection _mainSceneConnection;

        /// <summary>
        /// The connection lookup is cached after the first successful GetComponent, so later
        /// switches skip the search.
        /// </summary>
        private MenuHUDView MenuHUD {
            get {
                if (_mainSceneConnection == null && transform.root != null) {
                    _mainSceneConnection = transform.root.GetComponent<MainSceneConnection>();
                }
                return _mainSceneConnection._menuHUDController.View;
            }
        }

        private void OnEnable() {
            Switch();
        }

        public void Switch() {
            MenuHUD.SwitchContainer(true, categoryKey, subCategoryKey, showCurrencies, showStoreButton, showLeaderboardsButton, showSettingsButton, showSettingsInfo);
        }

        /// <summary>
        /// The reset uses fixed defaults: default container, empty category names and the settings
        /// button shown. With several switchers, the last one disabled decides the HUD's layout.
        /// </summary>
        private void OnDisable() {
            if (setDefaultOnDisable) {
                MenuHUD.SwitchContainer(false, string.Empty, string.Empty, false, false, false, true, false);
            }
        }
    }
}
