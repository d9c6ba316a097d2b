/*
 * Displays the state where tournament results are still being processed, and closes by hiding
 * itself.
 */
using CytaVan.Common.UI;

namespace EvmeTra.UI.Popups
{
    public class PopupTournamentResultsInProcessView : PopupView
    {
        public override void Close()
        {
            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
