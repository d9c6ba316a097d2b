/*
 * Controller type bound to PopupResultsView with no members of its own.
 */
using CytaVan.Common.UI;
using EvmeTra.UI.Menu.PlayerProfile;
using UnityEngine;

namespace EvmeTra.UI.Game.PopupResults
{
    public class PopupResultsItemController : UIController<PopupResultsView>
    {
    }
}
