/*
 * Holds the serialized references of one currency card for CurrencyItemController to fill.
 */
using CytaVan.Common.UI;
using EvmeTra.UI.Menu.MenuHud;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Shop
{
	public class CurrencyItemView : UIView
	{
		// Dependencies
		[SerializeField]
		private ShopController _shopController;
		// Fields
		[SerializeField]
		private Text _title;
		/// <summary>
		/// This may be left unset; a null Count leaves the amount text untouched.
		/// </summary>
		[SerializeField]
		private Text _count;
		/// <summary>
		/// This may be left unset; CurrencyItemController then skips the catalog bonus lookup.
		/// </summary>
		[SerializeField]
		private Text _bonusCount;
		[SerializeField]
		private Image _image;
		/// <summary>
		/// This receives the price, the currency type and the item data from OnFillItem.
		/// </summary>
		[SerializeField]
		private BuyController _buyController;

		public ShopController ShopController
		{
			get
			{
				return _shopController;
			}
		}

		public Text Title
		{
			get
			{
				return _title;
			}
		}

		public Text Count
		{
			get
			{
				return _count;
			}
		}

		public Text BonusCount
		{
			get
			{
				return _bonusCount;
			}
		}

		public Image Image
		{
			get
			{
				return _image;
			}
		}

		public BuyController BuyController
		{
			get
			{
				return _buyController;
			}
		}
	}
}
