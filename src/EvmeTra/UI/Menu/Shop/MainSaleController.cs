/*
 * Runs the main-menu sale carousel by turning the PlayFab store's pack settings into scroll-snap
 * cards, each with a matching paginator dot. The cards are kept in the view's dictionary by item
 * ID, and one-time packs are removed after purchase. Player-settings loads and PlayFab
 * combined-info results rerun UpdateScroll, which builds cards for the entries of each pack whose
 * ItemId is "MainMenuPack" and then one fixed crates card. A repeating invoke turns the page every
 * five seconds while the carousel is enabled. Clicks on the shared buy button go to the card on
 * the current page, and successful purchases come back through OnPackBuy.
 */
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Common.UI;
using CytaVan.Core;
using CytaVan.InAppPurchases;
using CytaVan.Plugins.Analytics;
using EvmeTra.App;
using EvmeTra.UI.Menu;
using EvmeTra.UI.Menu.MenuHud;
using Facebook.Unity;
using Newtonsoft.Json;
using PlayFab;
using PlayFab.ClientModels;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.UI.Menu.Shop
{
	public class MainSaleController : UIController<MainSaleView>
	{
		public Dictionary<string, List<object>> ItemInitSettings
		{
			get
			{
				// The store's settings are fetched again while the cached reference is null or
				// empty, so data that arrives later is picked up.
				if (_itemInitSettings == null || _itemInitSettings.Count == 0)
				{
					_itemInitSettings = PlayFabManager.Instance.PlayFabStore.ItemInitSettings;
				}
				return _itemInitSettings;
			}
		}
		public List<PackInitSettings> Packs
		{
			get
			{
				// Each read builds a new list by casting every entry of the store's "Packs" list,
				// so its order matches ItemInitSettings["Packs"] index for index; OnPackBuy relies
				// on that.
				_packs = new List<PackInitSettings>();
				if (ItemInitSettings != null)
				{
					foreach (var item in ItemInitSettings["Packs"])
					{
						_packs.Add((PackInitSettings)item);
					}
				}
				return _packs;
			}
		}

		public List<ItemInstance> UserInventory
		{
			get
			{
				// This always reads through to the store, so ownership changes made there show up
				// on the next CreateItem.
				_userInventory = PlayFabManager.Instance.PlayFabStore.UserInventory;
				return _userInventory;
			}
			set
			{
				PlayFabManager.Instance.PlayFabStore.UserInventory = value;
			}
		}

		[SerializeField]
		private Dictionary<string, List<object>> _itemInitSettings;
		[SerializeField]
		private List<PackInitSettings> _packs;
		[SerializeField]
		private List<ItemInstance> _userInventory;
		private MainSceneConnection photonConnection;

		protected override void OnCreate()
		{
			base.OnCreate();
			// The connection must be on the root object, because _OnEnable and _OnDisable use it
			// without a null check.
			photonConnection = transform.root.GetComponent<MainSceneConnection>();
		}

		protected override void OnStart()
		{
			base.OnStart();
		}

		protected override void _OnEnable()
		{
			base._OnEnable();
			photonConnection._playerSettingsStorage.OnDataLoaded += GetLoadedData;
			View.OnItemClickEvent += OnItemClick;
			PlayFabManager.Instance.PlayFabStore.OnGetCombinedInfoSuccess += GetLoadedDataNoParam;
			CytaVanPurchaseContext.Instance.OnSuccessPurchase += OnPackBuy;
			// The cards are built or reactivated each time the menu is enabled, not just once.
			StartCoroutine(UpdateScroll());
			// The guard keeps a second enable from stacking another repeat; the first page turn
			// comes 3 s after enable, then one every 5 s.
			if (!IsInvoking("NextScreenAnimation"))
			{
				InvokeRepeating("NextScreenAnimation", 3f, 5f);
			}
		}

		private void NextScreenAnimation()
		{
			// With fewer than two pages there is nothing to rotate.
			if (View.ScrollSnap.Initialized && View.ScrollSnap.NumPages > 1)
			{
				// The rotation wraps around: with 3 pages, pages 0 and 1 advance and page 2 jumps
				// back to 0.
				if (View.ScrollSnap.CurrentPage < View.ScrollSnap.NumPages - 1)
				{
					View.ScrollSnap.NextScreen();
				}
				else
				{
					View.ScrollSnap.GoToScreen(0);
				}
			}
		}

		protected override void _OnDisable()
		{
			base._OnDisable();
			photonConnection._playerSettingsStorage.OnDataLoaded -= GetLoadedData;
			PlayFabManager.Instance.PlayFabStore.OnGetCombinedInfoSuccess -= GetLoadedDataNoParam;
			CytaVanPurchaseContext.Instance.OnSuccessPurchase -= OnPackBuy;
			View.OnItemClickEvent -= OnItemClick;
			// Stopping the rotation here lets it restart with a fresh delay on the next enable.
			CancelInvoke("NextScreenAnimation");
		}

		private void OnShopBackBtn()
		{
			gameObject.SetActive(false);
		}

		private void GetLoadedDataNoParam()
		{
			// This is ignored while the object is hidden, because Unity cannot start a coroutine
			// on an inactive object; _OnEnable rebuilds the cards anyway.
			if (gameObject.activeInHierarchy)
			{
				StartCoroutine(UpdateScroll());
			}
		}

		public void GetLoadedDataNoParamTrnament()
		{
			// This does the same build as UpdateScroll but in one frame, without disabling the
			// button or re-snapping the scroll.
			foreach (var item in Packs)
			{
				if (item.ItemId == "MainMenuPack")
				{
					CreateItem((PackInitSettings)item);
				}
			}
			CreateCratesItem();
		}

		private void GetLoadedData(PlayerSettingsData playerSettings)
		{
			if (gameObject.activeInHierarchy)
			{
				StartCoroutine(UpdateScroll());
			}
		}


		private IEnumerator UpdateScroll()
		{
			// The shared buy button stays off until the cards are in place and the scroll has
			// re-snapped.
			View.Button.interactable = false;
			yield return null;
			foreach (var item in Packs)
			{
				if (item.ItemId == "MainMenuPack")
				{
					CreateItem((PackInitSettings)item);
					// Yielding one frame per pack spreads card creation over several frames.
					yield return null;
				}
			}
			CreateCratesItem();
			yield return null;
			// Going to the current page again re-aligns the snap after children were added.
			View.ScrollSnap.GoToScreen(View.ScrollSnap.CurrentPage);
			View.Button.interactable = true;
		}

		public void KillItem(string id)
		{
			if (View.MainSaleItemControllers.ContainsKey(id))
			{
				MainSaleItemController item = View.MainSaleItemControllers[id];
				// Only one-time packs are removed; other cards stay on the carousel.
				if (item.View.BuyController.View.ItemData.buyOneTime)
				{
					View.MainSaleItemControllers.Remove(id);
					Destroy(item.View.Paginator.gameObject);
					View.ScrollSnap.RemoveChild(item.gameObject);
					// Row 0's layout group, if there is one, is switched back on.
					HorizontalLayoutGroup horizontalLayout = View.ContentRows.Rows[0].transform.GetComponent<HorizontalLayoutGroup>();
					if (horizontalLayout != null)
					{
						horizontalLayout.enabled = true;
					}
				}
			}
			// The button is re-enabled whatever the outcome.
			View.Button.interactable = true;
		}

		private void CreateItem(PackInitSettings item)
		{
			PackInitSettings itemInitSettings = null;
			// Each entry of the pack's Items is a pack ID that becomes its own card, unless the
			// user already owns an item with that ID.
			foreach (string id in item.Items)
			{
				bool userHasItem = false;
				foreach (ItemInstance userIt in UserInventory)
				{
					if (userIt.ItemId == id)
					{
						userHasItem = true;
						break;
					}
				}
				if (userHasItem)
				{
					continue;
				}
				// itemInitSettings is declared outside the loop, so if no pack matches this id it
				// still holds the previous id's match, or null for the first id.
				foreach (PackInitSettings packItem in Packs)
				{
					if (packItem.ItemId == id)
					{
						itemInitSettings = packItem;
						break;
					}
				}

				MainSaleItemController mainSaleItemController = null;
				GameObject paginator = null;
				if (!View.MainSaleItemControllers.ContainsKey(id))
				{
					Transform controllerTransform = View.MainSaleItemController.transform;
					// Packs that grant gold or credits use the currency template and show both
					// amounts; other packs use the plain sale template.
					if (itemInitSettings.GoldsCount > 0 || itemInitSettings.CreditsCount > 0)
					{
						controllerTransform = View.MainCurrencyItemController.transform;
						mainSaleItemController = Instantiate(View.MainCurrencyItemController);
						mainSaleItemController.View.GoldCount.text = itemInitSettings.GoldsCount.ToString();
						mainSaleItemController.View.CreditsCount.text = itemInitSettings.CreditsCount.ToString();
					}
					else
					{
						mainSaleItemController = Instantiate(View.MainSaleItemController);
					}
					View.ScrollSnap.AddChild(mainSaleItemController.gameObject);
					mainSaleItemController.transform.localScale = controllerTransform.localScale;
					// The local z is forced to 0 after AddChild, while x and y are kept.
					Vector3 vector = new Vector3(mainSaleItemController.transform.localPosition.x, mainSaleItemController.transform.localPosition.y, 0f);
					mainSaleItemController.transform.localPosition = vector;
					mainSaleItemController.gameObject.SetActive(true);

					Transform paginatorTransform = View.PaginatorItem.transform;
					paginator = Instantiate(View.PaginatorItem);
					// Each card gets a paginator dot under row 1, stored on the card so that
					// OnPackBuy and KillItem can destroy it along with the card.
					paginator.transform.SetParent(View.ContentRows.Rows[1].transform, false);
					paginator.transform.localScale = paginatorTransform.localScale;
					Vector3 vectorPaginator = new Vector3(paginator.transform.localPosition.x, paginator.transform.localPosition.y, 0f);
					paginator.transform.localPosition = vectorPaginator;
					paginator.gameObject.SetActive(true);
					mainSaleItemController.View.Paginator = paginator;
					View.MainSaleItemControllers.Add(id, mainSaleItemController);
				}
				else if (View.MainSaleItemControllers.TryGetValue(id, out mainSaleItemController))
				{
					mainSaleItemController.gameObject.SetActive(true);
					mainSaleItemController.View.Paginator.SetActive(true);
				}

				if (mainSaleItemController != null && itemInitSettings != null)
				{
					ShopItemsData itemsData = new ShopItemsData();
					itemsData.itemID = itemInitSettings.ItemId;
					itemsData.itemName = itemInitSettings.DisplayName;
					itemsData.itemDesc = itemInitSettings.Description;
					itemsData.ItemSpriteName = itemInitSettings.PreviewIcon;
					itemsData.type = "Pack";
					itemsData.Tag = "Pack";
					itemsData.CurrencyPrices = itemInitSettings.VirtualCurrencyPrices;
					itemsData.isFree = itemInitSettings.IsFree;
					itemsData.buyOneTime = itemInitSettings.BuyOneTime;

					itemsData.itemsType = new List<ItemsTypeCount>();
					// Builds a summary of this pack's contents from the PlayFab catalog.
					foreach (string iId in itemInitSettings.Items)
					{
						CatalogItem itemclass = PlayFabManager.Instance.PlayFabStore.GetItemFromCatalog(iId);
						string itemType = string.Empty;
						// An ID missing from the catalog gets an empty type, which still passes
						// the "Null" check below.
						if (itemclass != null)
						{
							if (itemclass.Tags.Contains("Weapon"))
							{
								itemType = "Weapon";
							}
							else
							{
								itemType = itemclass.ItemClass;
							}
						}
						if (itemType != "Null")
						{
							ItemsTypeCount itemsTypeCount = new ItemsTypeCount();
							itemsTypeCount.itemId = iId;
							itemsTypeCount.itemType = itemType;
							itemsTypeCount.itemCount = 1;

							bool isNew = false;
							// Repeated IDs are merged, so Items [a, a, b] ends as a×2 and b×1; the
							// flag is set when an entry for iId already exists.
							foreach (var itype in itemsData.itemsType)
							{
								if (itype.itemId == iId)
								{
									isNew = true;
									itype.itemCount++;
									break;
								}
							}
							if (!isNew)
							{
								itemsData.itemsType.Add(itemsTypeCount);
							}
						}
					}

					itemsData.GoldsCount = itemInitSettings.GoldsCount;
					itemsData.CreditsCount = itemInitSettings.CreditsCount;
					// purchaseId is the pack ID, so MainSaleItemController.OnFillItem prices a
					// non-free pack through the purchase context.
					itemsData.purchaseId = itemInitSettings.ItemId;
					mainSaleItemController.View.Title.GetComponent<LocalizationTextUI>().LocalizationKey = itemInitSettings.DisplayName;
					mainSaleItemController.View.Desc.GetComponent<LocalizationTextUI>().LocalizationKey = itemInitSettings.Description;
					mainSaleItemController.View.Image.sprite = itemsData.itemSprite;
					mainSaleItemController.OnFillItem(itemsData);
					AppController.Instance.Model.Wallet.OnPackBuyEvent += OnPackBuy;
				}

			}
		}

		private void CreateCratesItem()
		{
			Transform controllerTransform = View.MainSaleItemController.transform;
			controllerTransform = View.MainCratesItemController.transform;
			GameObject paginator = null;
			// The crates card uses this fixed key, so there is at most one, built once and
			// reactivated later.
			string id = "MainCratesItemController1";
			MainSaleItemController mainSaleItemController = null;
			if (!View.MainSaleItemControllers.ContainsKey(id))
			{
				mainSaleItemController = Instantiate(View.MainCratesItemController);
				View.ScrollSnap.AddChild(mainSaleItemController.gameObject);
				mainSaleItemController.transform.localScale = controllerTransform.localScale;
				Vector3 vector = new Vector3(mainSaleItemController.transform.localPosition.x, mainSaleItemController.transform.localPosition.y, 0f);
				mainSaleItemController.transform.localPosition = vector;
				mainSaleItemController.gameObject.SetActive(true);

				Transform paginatorTransform = View.PaginatorItem.transform;
				paginator = Instantiate(View.PaginatorItem);
				paginator.transform.SetParent(View.ContentRows.Rows[1].transform, false);
				paginator.transform.localScale = paginatorTransform.localScale;
				Vector3 vectorPaginator = new Vector3(paginator.transform.localPosition.x, paginator.transform.localPosition.y, 0f);
				paginator.transform.localPosition = vectorPaginator;
				paginator.gameObject.SetActive(true);
				mainSaleItemController.View.Paginator = paginator;

				// The crates card is not passed through OnFillItem, and its data carries only the
				// ID.
				ShopItemsData itemsData = new ShopItemsData();
				itemsData.itemID = id;
				mainSaleItemController.View.ShopItemsData = itemsData;
				View.MainSaleItemControllers.Add(id, mainSaleItemController);
			}
			else if (View.MainSaleItemControllers.TryGetValue(id, out mainSaleItemController))
			{
				mainSaleItemController.gameObject.SetActive(true);
				mainSaleItemController.View.Paginator.SetActive(true);
			}
		}

		private void OnPackBuy(string id)
		{
			// There is nothing to do before any card exists.
			if (id == null || View.MainSaleItemControllers == null || View.MainSaleItemControllers.Count == 0)
			{
				return;
			}

			if (View.MainSaleItemControllers.ContainsKey(id))
			{
				MainSaleItemController item = View.MainSaleItemControllers[id];
				if (item == null)
				{
					return;
				}
				if (item.View.BuyController.View.ItemData.buyOneTime)
				{
					View.MainSaleItemControllers.Remove(id);
					if (View.ContentRows.Rows.Length == 0)
					{
						return;
					}
					// Row 0's layout group, if there is one, is switched back on, as in KillItem.
					HorizontalLayoutGroup horizontalLayout = View.ContentRows.Rows[0].transform.GetComponent<HorizontalLayoutGroup>();
					if (horizontalLayout != null)
					{
						horizontalLayout.enabled = true;
					}
					// The index found in Packs is removed from ItemInitSettings["Packs"], which
					// has the same order; for example, a bought pack at index 2 removes entry 2,
					// so it drops out of Packs.
					for (int i = 0; i < Packs.Count; i++)
					{
						if (Packs[i].ItemId == id)
						{
							if (ItemInitSettings["Packs"].Count >= i)
							{
								ItemInitSettings["Packs"].RemoveAt(i);
							}
							break;
						}
					}
					
					Destroy(item.View.Paginator);
					View.ScrollSnap.RemoveChild(item.gameObject);
				}
				// The purchase is tracked for any id that has a card, whether or not the card was
				// removed.
				AnalyticsManager.Instance.TrackPurchase("Ad Banner Main");
			}
			// The button is re-enabled once the purchase is handled, as KillItem does.
			if (View.Button != null)
				View.Button.interactable = true;
		}

		private void OnItemClick()
		{
			GameObject curItem = View.ScrollSnap.CurrentItem;
			MainSaleItemController mainSaleItemController = null;
			if (curItem != null)
			{
				mainSaleItemController = curItem.GetComponent<MainSaleItemController>();
			}
			if (mainSaleItemController != null)
			{
				// The crates card has no buy controller: it leads to the crates, as its ShowInfo does.
				if (mainSaleItemController.View.BuyController == null)
				{
					mainSaleItemController.OnCratesClick();
					return;
				}
				// The card's buy controller is given this view's shared button before the buy
				// click.
				mainSaleItemController.View.BuyController.View.Button = View.Button;
				mainSaleItemController.View.BuyController.View.OnBuyBtnBuyClick();
			}
		}
	}
}
