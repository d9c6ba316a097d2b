/*
 * Controls one row in the pack-info list. Its lifecycle overrides only call the base class,
 * OnFillItem has no body, and Close deactivates the row; the pack-info controller fills the row's
 * content through View directly.
 */
using CytaVan.Common.UI;
using EvmeTra.App;

namespace EvmeTra.UI.Menu.Shop
{
	public class PopupPackInfoItemController : UIController<PopupPackInfoItemView>
	{
		protected override void OnCreate()
		{
			base.OnCreate();
		}

		protected override void OnStart()
		{
			base.OnStart();
		}

		protected override void _OnEnable()
		{
			base._OnEnable();
		}

		protected override void _OnDisable()
		{
			base._OnDisable();
		}

		public void OnFillItem(ShopItemsData itemsData)
		{
		}

		public void Close()
		{
			this.gameObject.SetActive(false);
		}
	}
}
