/*
 * Closes the canceled-match popup by deactivating it at once, without animation.
 */
using CytaVan.Common.UI;
using EvmeTra.UI.Menu.MatchLobby;

namespace EvmeTra.UI.Popups
{
    public class PopupMatchCanceledView : PopupView
    {
        public override void Close()
        {
            gameObject.SetActive(false);
        }
    }
}
