/*
 * Holds one carousel card's references, including the item data and the paginator dot that
 * MainSaleController and MainSaleItemController set at runtime.
 */
using CytaVan.Common.UI;
using EvmeTra.UI.Menu.MenuHud;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Shop
{
	public class MainSaleItemView : UIView
	{
		// Fields
		[SerializeField]
		private Text _title;
		[SerializeField]
		private Text _desc;
		[SerializeField]
		private Text _count;
		[SerializeField]
		private Text _goldCount;
		[SerializeField]
		private Text _creditsCount;
		[SerializeField]
		private Image _image;
		[SerializeField]
		private BuyController _buyController;
		/// <summary>
		/// This is set by OnFillItem for pack cards, and directly by MainSaleController for the
		/// crates card.
		/// </summary>
		[SerializeField]
		private ShopItemsData _shopItemsData;
		[SerializeField]
		private MenuHUDController _menuHUDController;
		public Button Button;
		/// <summary>
		/// This is the card's dot in the paginator row; it is assigned when the card is created and
		/// destroyed with the card on removal.
		/// </summary>
		public GameObject Paginator;

		public Text Title
		{
			get
			{
				return _title;
			}
		}

		public Text Desc
		{
			get
			{
				return _desc;
			}
		}

		public Text Count
		{
			get
			{
				return _count;
			}
		}

		public Text GoldCount
		{
			get
			{
				return _goldCount;
			}
			set
			{
				_goldCount = value;
			}
		}

		public Text CreditsCount
		{
			get
			{
				return _creditsCount;
			}
			set
			{
				_creditsCount = value;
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

		public ShopItemsData ShopItemsData
		{
			get
			{
				return _shopItemsData;
			}
			set
			{
				_shopItemsData = value;
			}
		}

		public MenuHUDController MenuHUDController
		{
			get
			{
				// The controller is looked up in the scene on first use and then cached;
				// OnCratesClick reaches the store through it.
				if (_menuHUDController == null)
				{
					_menuHUDController = FindObjectOfType<MenuHUDController>();
				}
				return _menuHUDController;
			}
		}
	}
}
