/*
 * Minimal popup that Show activates and Close deactivates, holding no other state.
 */
using CytaVan.Common.UI;

namespace EvmeTra.UI.Menu.Popups
{
	public class PopupPending : PopupView
	{
		#region PUBLIC_AND_OVERRIDE_METHODS

		public void Show()
		{
			gameObject.SetActive(true);
		}

		public override void Close()
		{
			gameObject.SetActive(false);
		}

		#endregion PUBLIC_AND_OVERRIDE_METHODS
	}
}
