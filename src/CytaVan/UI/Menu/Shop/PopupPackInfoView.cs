/*
 * Holds the references that the pack-info controller reads: labels, the image, the row template
 * and its per-item-ID cache, the content container, the BuyController and the pack's
 * ShopItemsData. The show and hide buttons only raise OnShowClickEvent and OnHideClickEvent for
 * the controller to handle. The buy button instead drives the purchase directly through
 * BuyController and then closes the popup.
 */
using System;
using System.Collections.Generic;
using CytaVan.Common.UI;
using EvmeTra.UI.Menu.MenuHud;
using EvmeTra.UI.Menu.Shop;
using UnityEngine;
using UnityEngine.UI;

namespace CytaVan.UI.Menu.Shop
{
	public class PopupPackInfoView : PopupView
	{
		public Action OnShowClickEvent;
		public Action OnHideClickEvent;

		[SerializeField] private MenuHUDController _menuHUDController;
		[SerializeField] private Text _title;
		[SerializeField] private Text _desc;
		[SerializeField] private Text _price;
		[SerializeField] private Image _image;
		[SerializeField] private EvmeTra.UI.Menu.Shop.PopupPackInfoItemController _itemController;
		[SerializeField] private Dictionary<string, PopupPackInfoItemController> _itemControllers;
		[SerializeField] private GameObject _content;
		[SerializeField] private ScrollRect _scroll;
		[SerializeField] private EvmeTra.UI.Menu.Shop.BuyController _buyController;
		[SerializeField] private EvmeTra.UI.Menu.Shop.ShopItemsData _shopItemsData;

		public MenuHUDController MenuHUDController
		{
			get
			{
				// When no HUD is assigned, this searches the scene and caches the result; if none
				// is found, each later call searches again and returns null.
				if (_menuHUDController == null)
				{
					_menuHUDController = FindObjectOfType<MenuHUDController>();
				}

				return _menuHUDController;
			}
		}

		public Text Title
		{
			get { return _title; }
		}

		public Text Desc
		{
			get { return _desc; }
		}

		public Text Price
		{
			get { return _price; }
		}

		public Image Image
		{
			get { return _image; }
		}

		public PopupPackInfoItemController ItemController
		{
			get { return _itemController; }
		}

		/// <summary>
		/// Never null; keys are catalog item IDs, and the values are row instances cloned from
		/// ItemController.
		/// </summary>
		public Dictionary<string, EvmeTra.UI.Menu.Shop.PopupPackInfoItemController> ItemControllers
		{
			get
			{
				if (_itemControllers == null)
				{
					_itemControllers = new Dictionary<string, PopupPackInfoItemController>();
				}

				return _itemControllers;
			}
		}

		public GameObject Content
		{
			get { return _content; }
		}

		public ScrollRect Scroll
		{
			get { return _scroll; }
		}

		public EvmeTra.UI.Menu.Shop.BuyController BuyController
		{
			get { return _buyController; }
			set { _buyController = value; }
		}

		public EvmeTra.UI.Menu.Shop.ShopItemsData ShopItemsData
		{
			get { return _shopItemsData; }
			set { _shopItemsData = value; }
		}

		public override void Close()
		{
			if (this.gameObject.activeSelf)
			{
				this.gameObject.SetActive(false);
			}
		}

		public void OnShowClick()
		{
			if (OnShowClickEvent != null)
			{
				OnShowClickEvent();
			}
		}

		public void OnHideClick()
		{
			if (OnHideClickEvent != null)
			{
				OnHideClickEvent();
			}
		}

		public void OnBuyClick()
		{
			// The purchase is started first, then the pending state is shown, then the popup
			// closes; without a BuyController the click does nothing and the popup stays open.
			if (BuyController != null)
			{
				BuyController.OnBuyBtnBuyClick();
				BuyController.ShowPending();
				Close();
			}
		}
	}
}
