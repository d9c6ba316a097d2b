/*
 * Holds the currency page's card templates, its content rows and the button callbacks that
 * CurrencyController subscribes to.
 */
using System;
using System.Collections.Generic;
using CytaVan.Common.UI;
using CytaVan.Core;
using CytaVan.InAppPurchases;
using EvmeTra.UI.Menu.MenuHud;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Shop
{
	public class CurrencyView : UIView
	{
		public Action OnShopBtnBackClickEvent;
		public Action OnWatchVideoForFreeCreditsClickEvent;
		// Dependencies
		[SerializeField]
		private CurrencyItemController _currencyItemControllerGold;
		/// <summary>
		/// This template is cloned for each credits product, and the gold template is cloned for
		/// each gold product.
		/// </summary>
		[SerializeField]
		private CurrencyItemController _currencyItemControllerCredits;
		// Fields
		[SerializeField]
		private ContentRows _contentRows;
		/// <summary>
		/// Unity does not serialize Dictionary fields, so this starts null and the getter creates
		/// it on first read; CurrencyController uses its count to build the cards only once.
		/// </summary>
		[SerializeField]
		private Dictionary<string, CurrencyItemController> _currencyItemControllers;

		public CurrencyItemController CurrencyItemControllerGold
		{
			get
			{
				return _currencyItemControllerGold;
			}
		}

		public CurrencyItemController CurrencyItemControllerCredits
		{
			get
			{
				return _currencyItemControllerCredits;
			}
		}

		public ContentRows ContentRows
		{
			get
			{
				return _contentRows;
			}
		}

		public Dictionary<string, CurrencyItemController> CurrencyItemControllers
		{
			get
			{
				if (_currencyItemControllers == null)
				{
					_currencyItemControllers = new Dictionary<string, CurrencyItemController>();
				}
				return _currencyItemControllers;
			}
		}

		/// <summary>
		/// This hides the page directly, without raising OnShopBtnBackClickEvent.
		/// </summary>
		public void OnShopBtnHideClick()
		{
			gameObject.SetActive(false);
		}

		public void OnWatchVideoForFreeCreditsClick()
		{
			// No handler is attached while CurrencyController is disabled, so this check keeps the
			// click from throwing.
			if (OnWatchVideoForFreeCreditsClickEvent != null)
			{
				OnWatchVideoForFreeCreditsClickEvent();
			}
		}
	}
}
