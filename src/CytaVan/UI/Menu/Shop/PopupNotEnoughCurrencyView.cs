/*
 * Runs the popup shown when the player lacks a currency. CurCurrencyType switches the visible
 * icon, the price object and the active item controller between gold and credits, and sets
 * ProductID. The ProductID setter writes a store-formatted price into TextPrice. Show sets Price,
 * which also writes TextPrice (as the raw number), then activates the object, so the price shown
 * is whichever of the two was set last. Button handlers only forward clicks to public Action
 * fields. Close closes each cached item controller and detaches itself from each one's
 * buy-pending-end event before hiding.
 */
using System;
using System.Collections.Generic;
using CytaVan.Common.UI;
using CytaVan.InAppPurchases;
using CytaVan.Common.Utils.Singleton;
using EvmeTra.UI.Menu.MenuHud;
using EvmeTra.UI.Menu.Shop;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;

namespace CytaVan.UI.Menu.Shop
{
	public class PopupNotEnoughCurrencyView : PopupView
	{
		/// <summary>
		/// Callback slots that the button handlers below invoke; each stays null until a listener
		/// assigns it, and the handlers skip null.
		/// </summary>
		public Action OnBtnBackClickEvent;
		public Action OnBtnBuyClickEvent;
		public Action OnBtnMoreCurrencyEvent;
		public Action OnFailPurchaseEvent;
		public Action OnSuccessPurchaseEvent;

		[SerializeField] private EvmeTra.UI.Menu.Shop.NotEnoughCurrencyItemController _itemController;
		[SerializeField] private EvmeTra.UI.Menu.Shop.NotEnoughCurrencyItemController _itemGoldController;
		[SerializeField] private EvmeTra.UI.Menu.Shop.NotEnoughCurrencyItemController _itemCretidsController;
		/// <summary>
		/// Filled lazily through ItemControllers; Close walks this map, so only controllers added
		/// here get closed and unsubscribed.
		/// </summary>
		[SerializeField] private Dictionary<string, NotEnoughCurrencyItemController> _itemControllers;
		[SerializeField] private EvmeTra.UI.Menu.Shop.ContentRows _contentRows;
		[SerializeField] private Image _goldImage;
		[SerializeField] private Image _cretidsImage;
		public GameObject GoldPrice;
		public GameObject CreditsPrice;
		[SerializeField] private CurrencyType _curCurrencyType;
		[SerializeField] private Text _textPrice;
		[SerializeField] private Text _textCurrency;
		[SerializeField] private Text _textTitle;
		[SerializeField] private Text _vipPoints;

		[SerializeField] private MenuHUDController _menuHUDController;
		/// <summary>
		/// The default of 100 matches the fallback Show uses for a non-positive price.
		/// </summary>
		[SerializeField] private decimal _price = 100;

		private string _productID = "com.cytavan.inc.evmetra.goldpack01";

		public EvmeTra.UI.Menu.Shop.NotEnoughCurrencyItemController ItemController
		{
			get { return _itemController; }
			set { _itemController = value; }
		}

		public EvmeTra.UI.Menu.Shop.NotEnoughCurrencyItemController ItemGoldController
		{
			get { return _itemGoldController; }
		}

		public EvmeTra.UI.Menu.Shop.NotEnoughCurrencyItemController ItemCretidsController
		{
			get { return _itemCretidsController; }
		}

		/// <summary>
		/// Never returns null, because the map is created on first access.
		/// </summary>
		public Dictionary<string, EvmeTra.UI.Menu.Shop.NotEnoughCurrencyItemController> ItemControllers
		{
			get
			{
				if (_itemControllers == null)
				{
					_itemControllers = new Dictionary<string, NotEnoughCurrencyItemController>();
				}

				return _itemControllers;
			}
		}

		public EvmeTra.UI.Menu.Shop.ContentRows ContentRows
		{
			get { return _contentRows; }
		}

		public Image GoldImage
		{
			get { return _goldImage; }
		}

		public Image CretidsImage
		{
			get { return _cretidsImage; }
		}

		public CurrencyType CurCurrencyType
		{
			get { return _curCurrencyType; }
			// Only Gold and Credits reconfigure the view; any other value is stored but leaves the
			// icons, item controller and product ID as they were.
			set
			{
				if (value == CurrencyType.Gold)
				{
					CretidsImage.gameObject.SetActive(false);
					GoldImage.gameObject.SetActive(true);
					ItemController = ItemGoldController;
					CreditsPrice.SetActive(false);
					GoldPrice.SetActive(true);
					// Setting ProductID also rewrites TextPrice with the store price for this
					// product, replacing any number Price wrote earlier.
					ProductID = "com.cytavan.inc.evmetra.goldpack01";
				}

				else if (value == CurrencyType.Credits)
				{
					CretidsImage.gameObject.SetActive(true);
					GoldImage.gameObject.SetActive(false);
					ItemController = ItemCretidsController;
					CreditsPrice.SetActive(true);
					GoldPrice.SetActive(false);
					ProductID = "com.cytavan.inc.evmetra.creditspack01";
				}

				_curCurrencyType = value;
			}
		}

		public Text TextPrice
		{
			get { return _textPrice; }
		}

		public Text TextCurrency
		{
			get { return _textCurrency; }
		}

		public Text TextTitle
		{
			get { return _textTitle; }
		}

		public decimal Price
		{
			get { return _price; }
			set
			{
				_price = value;
				// Shows the plain decimal, so 250 appears as "250"; a later ProductID assignment
				// overwrites it with the formatted store price.
				TextPrice.text = _price.ToString();
			}
		}

		public Text VipPoints
		{
			get { return _vipPoints; }
		}

		public MenuHUDController MenuHUDController
		{
			get { return _menuHUDController; }
		}

		public string ProductID
		{
			get { return _productID; }
			set
			{
				_productID = value;
				// The purchase context singleton formats the price for the new product; the second
				// argument is passed as given.
				TextPrice.text = DontDestroyMonoSingleton<CytaVanPurchaseContext>.Instance.GetFormattedPrice(_productID, "Add me to locale");
			}
		}

		public void OnBtnBackClick()
		{
			if (OnBtnBackClickEvent != null)
			{
				OnBtnBackClickEvent();
			}
		}

		public void OnBtnBuyClick()
		{
			if (OnBtnBuyClickEvent != null)
			{
				OnBtnBuyClickEvent();
			}
		}

		public void OnBtnMoreCurrency()
		{
			if (OnBtnMoreCurrencyEvent != null)
			{
				OnBtnMoreCurrencyEvent();
			}
		}

		/// <summary>
		/// A non-positive price falls back to 100: Show(0) and Show(-5) both display 100, while
		/// Show(40) displays 40.
		/// </summary>
		public void Show(int price = 100)
		{
			if (price > 0)
			{
				Price = price;
			}
			else
			{
				Price = 100;
			}

			// Activates only when inactive, so calling Show again on an open popup just refreshes
			// the price.
			if (!this.gameObject.activeSelf)
			{
				this.gameObject.SetActive(true);
			}
		}

		public override void Close()
		{
			// Returns early when already hidden, so a repeated Close, for example one raised
			// through the pending-end event, does nothing.
			if (this.gameObject.activeSelf)
			{
				foreach (KeyValuePair<string, NotEnoughCurrencyItemController> pair in ItemControllers)
				{
					pair.Value.Close();
					// Detaching Close stops a later buy-pending-end from calling it again; using
					// -= leaves the event unchanged if Close was never attached.
					pair.Value.View.BuyController.View.OnBuyPendingEndEvent -= Close;
				}

				this.gameObject.SetActive(false);
			}
		}
	}
}
