/*
 * Fills a carousel card's BuyController with its price and buy rules, and sends the crates card to
 * the store's crates page.
 */
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Common.UI;
using CytaVan.InAppPurchases;
using EvmeTra.UI.Menu.MenuHud;
using PlayFab.ClientModels;
using UnityEngine;

namespace EvmeTra.UI.Menu.Shop
{
	public class MainSaleItemController : UIController<MainSaleItemView>
	{
		public MainSaleItemController() : base()
		{
		}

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

		public void OnFillItem(ShopItemsData data)
		{
			View.ShopItemsData = data;
			CurrencyType currencyType = CurrencyType.Free;
			string CurrencyStringType = string.Empty;
			uint CurrencyCount = 0;

			// The first price above zero sets the currency: "GD" gives Gold, "CS" gives Credits
			// and other keys give Free, so {GD: 0, CS: 50} gives Credits 50. If no price is
			// positive the type ends as Free, with the last key kept.
			if (data.CurrencyPrices != null)
			{
				foreach (var item in data.CurrencyPrices)
				{
					currencyType = item.Key == "GD" ? CurrencyType.Gold : item.Key == "CS" ? CurrencyType.Credits : CurrencyType.Free;
					CurrencyStringType = item.Key;
					if (item.Value > 0)
					{
						CurrencyCount = item.Value;
						break;
					}
					else
					{
						currencyType = CurrencyType.Free;
					}
				}
			}

			string realCurrencyText = "0.00 Rub";
			// A purchase ID on a non-free item switches it to real money and replaces the default
			// price text with the store price.
			if (data.purchaseId != string.Empty && !data.isFree)
			{
				currencyType = CurrencyType.Real;
				realCurrencyText = CytaVanPurchaseContext.Instance.GetFormattedPrice(data.purchaseId, "Add me to locale");
			}

			View.BuyController.View.CurrencyType = currencyType;
			View.BuyController.View.CurrencyStringType = CurrencyStringType;
			View.BuyController.View.CurrencyTextCount = realCurrencyText;
			View.BuyController.View.CurrencyCount = CurrencyCount;
			View.BuyController.View.ItemData = data;
			// CanBought follows buyOneTime, and NeedDelay is its opposite.
			View.BuyController.CanBought = data.buyOneTime;
			View.BuyController.NeedDelay = !data.buyOneTime;
		}

		public void OnCratesClick()
		{
			// The store screen is opened first, then its crates page.
			View.MenuHUDController.View.OnBtnStoreClick();
			View.MenuHUDController.View.StoreMainPageController.View.OnBtnCratesClick();
		}
	}
}
