/*
 * Gives the universe controller its two layouts and a read-only link to the loadout controller.
 * The controller toggles between the layouts in tournament mode, and uses the link to read the
 * preview loadout and forward universe clicks.
 */
using CytaVan.Common.UI;
using UnityEngine;
using EvmeTra.Game;
using EvmeTra.UI.Menu.Equipment;
using EvmeTra.UI.Game.Pause.Loadouts;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Common.Utils.PlayFab;

namespace EvmeTra.UI.Game.Pause.Loadouts
{
    public class EquipmentUniverseView : UIView
    {
        [SerializeField]
        private EquipmentLoadoutController _loadOutController;

        /// <summary>
        /// The multi and single layouts are mutually exclusive, and the universe controller decides
        /// which is shown.
        /// </summary>
        public GameObject multiUniverses;
        public GameObject singleUniverse;

        public EquipmentLoadoutController EquipmentLoadoutController
        {
            get
            {
                return _loadOutController;
            }
        }

    }

}
