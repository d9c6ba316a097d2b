/*
 * A popup with nothing to do but close; Close deactivates the GameObject when it is active.
 */
using CytaVan.Common.UI;

namespace EvmeTra.UI.Popups
{
	public class PopupAlreadyLoggedInView : PopupView
	{
		public override void Close()
		{
			if (this.gameObject.activeSelf)
			{
				this.gameObject.SetActive(false);
			}
		}
	}
}
