/*
 * Builds the shop's real-money currency cards and wires up the page's back and free-credits
 * buttons. CreateItems clones the view's credits template once for each product in
 * InApps.CREDITS_INAPPS under row 1, and its gold template once for each product in
 * InApps.GOLD_INAPPS under row 0. Each card is filled through CurrencyItemController.OnFillItem
 * and recorded in the view's dictionary by product ID. That dictionary is the only guard against
 * rebuilding: once it holds an entry, later calls return at once. Handlers are attached on enable
 * and removed on disable, so each enable adds one subscription.
 */
using CytaVan.Common.Utils.Singleton;
using CytaVan.Common.UI;
using CytaVan.InAppPurchases;
using System.Collections.Generic;
using UnityEngine;

namespace EvmeTra.UI.Menu.Shop
{
	public class CurrencyController : UIController<CurrencyView>
	{
		public CurrencyController() : base()
		{
		}

		protected override void OnCreate()
		{
			base.OnCreate();
			// This runs before the first enable, so the cards usually exist already when _OnEnable
			// calls CreateItems again, and that second call returns early.
			CreateItems();
		}

		protected override void OnStart()
		{
			base.OnStart();
		}

		protected override void _OnEnable()
		{
			base._OnEnable();
			View.OnShopBtnBackClickEvent += OnShopBackBtn;
			View.OnWatchVideoForFreeCreditsClickEvent += OnWatchVideoForFreeCredits;
			CreateItems();
		}

		protected override void _OnDisable()
		{
			base._OnDisable();
			View.OnShopBtnBackClickEvent -= OnShopBackBtn;
			View.OnWatchVideoForFreeCreditsClickEvent -= OnWatchVideoForFreeCredits;
		}

		private void OnShopBackBtn()
		{
			// Deactivating the object triggers _OnDisable, which detaches both button handlers.
			gameObject.SetActive(false);
		}

		private void CreateItems()
		{
			// If both product lists are empty the dictionary stays empty, so the build is tried
			// again on every enable.
			if (View.CurrencyItemControllers.Count > 0)
			{
				return;
			}

			List<InAppPurchase> iaps = InApps.GOLD_INAPPS;
			List<InAppPurchase> iapsCredits = InApps.CREDITS_INAPPS;
			GameObject rowGold = View.ContentRows.Rows[0];
			GameObject rowCredits = View.ContentRows.Rows[1];

			foreach (InAppPurchase item in iapsCredits)
			{
				Transform controllerTransform = View.CurrencyItemControllerGold.transform;
				CurrencyItemController crrControllerCredits = Instantiate(View.CurrencyItemControllerCredits);
				crrControllerCredits.transform.SetParent(rowCredits.transform);
				crrControllerCredits.transform.localScale = controllerTransform.localScale;
				crrControllerCredits.transform.position = controllerTransform.position;
				crrControllerCredits.gameObject.SetActive(true);
				// AllCount shows the gold amount unless GoldValue is -1, in which case it shows
				// the credit amount; for example GoldValue -1 and CreditValue 200 shows 200.
				ShopItemsData itemsData = new ShopItemsData
				{
					itemName = item.TitleLocalizationKey,
					AllCount = item.GoldValue != -1 ? item.GoldValue : item.CreditValue,
					ItemSpriteName = item.StoreSpriteName,
					purchaseId = item.ProductID,
					CreditsCount = item.CreditValue,
					type = "Consumable"
				};
				crrControllerCredits.OnFillItem(itemsData, CurrencyType.Real);

				// A repeated ProductID still gets its own card in the row, but only the first card
				// is kept in the dictionary.
				if (!View.CurrencyItemControllers.ContainsKey(item.ProductID))
				{
					View.CurrencyItemControllers.Add(item.ProductID, crrControllerCredits);
				}
			}

			foreach (InAppPurchase item in iaps)
			{
				Transform controllerTransform = View.CurrencyItemControllerGold.transform;
				CurrencyItemController crrControllerGold = Instantiate(View.CurrencyItemControllerGold);
				crrControllerGold.transform.SetParent(rowGold.transform);
				crrControllerGold.transform.localScale = controllerTransform.localScale;
				crrControllerGold.transform.position = controllerTransform.position;
				crrControllerGold.gameObject.SetActive(true);
				ShopItemsData itemsData = new ShopItemsData
				{
					itemName = item.TitleLocalizationKey,
					AllCount = item.GoldValue != -1 ? item.GoldValue : item.CreditValue,
					ItemSpriteName = item.StoreSpriteName,
					purchaseId = item.ProductID,
					GoldsCount = item.GoldValue,
					type = "Consumable"
				};
				crrControllerGold.OnFillItem(itemsData, CurrencyType.Real);

				if (!View.CurrencyItemControllers.ContainsKey(item.ProductID))
				{
					View.CurrencyItemControllers.Add(item.ProductID, crrControllerGold);
				}
			}
		}

		private void OnWatchVideoForFreeCredits()
		{
			// The free credits are the page's AdFree offer: the video is asked for through it, so
			// it pays once per cooldown.
			AdFreeView adFree = GetComponentInChildren<AdFreeView>();
			if (adFree != null)
			{
				adFree.OnBuyBtnClick();
			}
		}
	}
}
