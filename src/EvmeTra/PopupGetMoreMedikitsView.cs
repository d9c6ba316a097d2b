/*
 * A popup for getting more medikits; it adds nothing to PopupGetMoreConsumablesView, so all of its
 * behaviour comes from that base class.
 */
using UnityEngine;
using UnityEngine.UI;

using CytaVan.Common;
using CytaVan.Common.Utils;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.UI;
using CytaVan.Plugins.PromoIAP;
using CytaVan.Plugins.Analytics;

using EvmeTra.UI.Menu.Home;
using EvmeTra.UI.Menu.Equipment;
using EvmeTra.Game;

using CytaVan.UI.Menu.Shop;

using Newtonsoft.Json;

using PlayFab.ClientModels;

namespace EvmeTra
{
    namespace UI.Popups
    {
        public class PopupGetMoreMedikitsView : PopupGetMoreConsumablesView
        {

        }
    }
}
