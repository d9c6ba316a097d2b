/*
 * Inspector references for the boost progress widget: the HUD and scene links, the fill image, and
 * the active and inactive objects. The boost type it tracks defaults to Exp.
 */
using CytaVan.Common.UI;
using EvmeTra.UI.Menu.MenuHud;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Shop
{
    public class BoostsMainView : UIView
    {
        /// <summary>
        /// Used to open the store and then its boosts page, in that order.
        /// </summary>
        [SerializeField] private MenuHUDController _menuHUDController;
        public MenuHUDController MenuHUDController
        {
            get { return _menuHUDController; }
        }

        /// <summary>
        /// Supplies the player settings storage whose load event triggers a recheck.
        /// </summary>
        [SerializeField] private MainSceneConnection _mainSceneConnection;
        public MainSceneConnection MainSceneConnection
        {
            get { return _mainSceneConnection; }
        }

        [SerializeField] private Image _progress;
        public Image Progress
        {
            get { return _progress; }
        }

        [SerializeField] private BoostTypes _boostType = BoostTypes.Exp;
        public BoostTypes BoostType
        {
            get { return _boostType; }
        }

        [SerializeField] private GameObject _inactive;
        public GameObject Inactive
        {
            get { return _inactive;}
        }

        [SerializeField] private GameObject _active;
        public GameObject Active
        {
            get { return _active; }
        }
    }
}
