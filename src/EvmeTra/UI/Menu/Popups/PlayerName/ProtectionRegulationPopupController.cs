/*
 * Controller for the agreement popup view; it adds no behaviour, since Awake is empty and both
 * overrides only call the base methods.
 */
using CytaVan.Common.UI;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Popups.PlayerName
{
    public class ProtectionRegulationPopupController : UIController<ProtectionRegulationPopupView>
    {
        void Awake()
        {
        }

        protected override void _OnEnable()
        {
            base._OnEnable();
        }

        protected override void _OnDisable()
        {
            base._OnDisable();
        }
    }
}
