/*
 * Fills one real-money currency card with its amount text, its sprite, an optional bonus label
 * read from the PlayFab catalog and the store price, then hands the data to the card's
 * BuyController.
 */
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Common.UI;
using CytaVan.Core;
using CytaVan.InAppPurchases;
using EvmeTra.UI.Menu.MenuHud;
using Newtonsoft.Json;
using PlayFab.ClientModels;
using UnityEngine;

namespace EvmeTra.UI.Menu.Shop
{
	public class CurrencyItemController : UIController<CurrencyItemView>
	{
		public CurrencyItemController() : base()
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

		public void OnFillItem(ShopItemsData itemsData, CurrencyType currencyType)
		{
			if (View.Count != null)
			{
				View.Count.text = itemsData.AllCount.ToString();
			}
			View.Image.sprite = itemsData.itemSprite;
			if (View.BonusCount != null)
			{
				CatalogItem item = new CatalogItem();
				item = PlayFabManager.Instance.PlayFabStore.GetItemFromCatalog(itemsData.purchaseId);
				// The catalog item's CustomData is parsed as JSON into CurrenciesInitSettings;
				// NeedBonus decides whether the bonus label shows the BonusText localization key
				// or is hidden.
				if (item.CustomData != null)
				{
					var curs = new CurrenciesInitSettings();
					curs = JsonConvert.DeserializeObject<CurrenciesInitSettings>(item.CustomData);
					if (curs.NeedBonus)
					{
						View.BonusCount.GetComponent<LocalizationTextUI>().LocalizationKey = curs.BonusText;
					}
					else
					{
						View.BonusCount.gameObject.SetActive(false);
					}
					// These are copied into itemsData before it is given to the BuyController
					// below, so the buy side sees the same bonus values.
					itemsData.NeedBonus = curs.NeedBonus;
					itemsData.BonusText = curs.BonusText;
				}
				else
				{
					View.BonusCount.gameObject.SetActive(false);
				}
			}
			string formattedPrice = CytaVanPurchaseContext.Instance.GetFormattedPrice(itemsData.purchaseId, "Add me to locale");
			View.BuyController.View.CurrencyType = currencyType;
			View.BuyController.View.CurrencyTextCount = formattedPrice;
			View.BuyController.View.ItemData = itemsData;
			// Currency packs are set as not one-time and with a delay, unlike sale cards, which
			// take both flags from buyOneTime.
			View.BuyController.CanBought = false;
			View.BuyController.NeedDelay = true;
		}
	}
}
