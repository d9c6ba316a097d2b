/*
 * A confirmation popup whose Close hides the GameObject only when it is active.
 */
using CytaVan.Common.UI;

namespace EvmeTra.UI.Popups
{
	public class PopupConfirmView : PopupView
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
