/*
 * Fills a pack-info popup with one row per entry in the view's ShopItemsData.itemsType. Rows are
 * built from a template on first use and cached by item ID, so later redraws reuse them. On
 * enable, the controller subscribes to the view's show/hide events, redraws, and increments an
 * analytics counter when the pack ID is one of three listed IDs. On disable, it unsubscribes and
 * calls ShowBannerAvedPacks012(false) when that counter is a multiple of 3, 7 or 10. Each row's
 * look comes from the PlayFab catalog entry's CustomData, parsed as BlueprintInitSettings,
 * together with the entry's item type string.
 */
using System;
using System.Collections.Generic;
using CytaVan.Common.UI;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Core;
using CytaVan.Plugins.Analytics;
using CytaVan.Plugins.PromoIAP;
using EvmeTra.App;
using EvmeTra.UI.Menu.Shop;
using Newtonsoft.Json;
using PlayFab.ClientModels;
using UnityEngine;

namespace CytaVan.UI.Menu.Shop
{
	public class PopupPackInfoController : UIController<PopupPackInfoView>
	{
		private int curItem;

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

			// These subscriptions are paired with the removals in _OnDisable, so handlers do not
			// pile up across enable cycles.
			View.OnShowClickEvent += OnShow;
			View.OnHideClickEvent += OnHide;
			Redraw();

			// ShopItemsData must already be assigned when the object is enabled; Redraw above
			// reads it as well.
			string id = View.ShopItemsData.purchaseId;

			if (id == "com.cytavan.inc.evmetra.packavedluxuryskins01" ||
			    id == "com.cytavan.inc.evmetra.packavedpossession01" ||
			    id == "com.cytavan.inc.evmetra.packavedasharmor01")
			{
				DontDestroyMonoSingleton<AnalyticsManager>.Instance.CheckAEDLuxuryPackCount++;
			}
		}

		protected override void _OnDisable()
		{
			base._OnDisable();

			View.OnShowClickEvent -= OnShow;
			View.OnHideClickEvent -= OnHide;
			int captureCheckCount = DontDestroyMonoSingleton<AnalyticsManager>.Instance.CheckAEDLuxuryPackCount;

			// Example: counts 3, 6, 7, 10, 14 and 20 trigger the banner call, while 1, 2, 4 and 11
			// do not; 0 also triggers it, because 0 is divisible by every divisor.
			if (captureCheckCount % 3 == 0 || captureCheckCount % 7 == 0 || captureCheckCount % 10 == 0)
			{
				DontDestroyMonoSingleton<PromoIapManager>.Instance.ShowBannerAvedPacks012(false);
			}
		}

		private void OnFail()
		{
			OnHide();
		}

		private void OnShow()
		{
			this.gameObject.SetActive(true);
		}

		private void OnHide()
		{
			this.gameObject.SetActive(false);
		}

		public void Redraw()
		{
			// The price label copies the buy view's currency text rather than computing a price
			// here.
			View.Price.text = View.BuyController.View.CurrencyTextCount;
			View.Title.GetComponent<LocalizationTextUI>().LocalizationKey = View.ShopItemsData.itemName;
			View.Desc.GetComponent<LocalizationTextUI>().LocalizationKey = View.ShopItemsData.itemDesc;
			View.Image.sprite = View.ShopItemsData.itemSprite;
			// Every cached row is hidden first, so rows belonging to items outside this pack stay
			// hidden; only rows matched in the loop below are reactivated.
			HideAllItemControllers();
			// Resets the content to its origin, so the list starts from the top on each redraw.
			View.Content.GetComponent<RectTransform>().localPosition = new Vector3(0, 0, 0);

			foreach (ItemsTypeCount itemsType in View.ShopItemsData.itemsType)
			{
				PopupPackInfoItemController control = null;

				if (!View.ItemControllers.ContainsKey(itemsType.itemId))
				{
					// SetParent keeps the world transform by default, so the template's local
					// scale is copied back afterwards and the z position is zeroed to keep the row
					// in the canvas plane.
					Transform templateTransform = View.ItemController.transform;
					control = Instantiate(View.ItemController);
					control.transform.SetParent(View.Content.transform);
					control.transform.localScale = templateTransform.localScale;

					control.transform.localPosition = new Vector3(control.transform.localPosition.x,
						control.transform.localPosition.y, 0);

					control.gameObject.SetActive(true);
					// Rows are keyed by item ID, so an ID listed twice in a pack shares one row,
					// and the second pass overwrites the first.
					View.ItemControllers.Add(itemsType.itemId, control);
				}

				else { View.ItemControllers.TryGetValue(itemsType.itemId, out control); }

				if (control != null)
				{
					control.gameObject.SetActive(true);

					var itemCatalog =
						DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.GetItemFromCatalog(
							itemsType.itemId);

					// A missing catalog item gets the fallback title before CustomData is read.
					if (itemCatalog == null)
					{
						control.View.HideAllItemDatas();
						control.View.Title.GetComponent<LocalizationTextUI>().LocalizationKey = "title_not_fount";
						continue;
					}

					// The fields read from the parsed CustomData are PreviewIcon, ColorArr/Color
					// and Rarity.
					BlueprintInitSettings settings =
						JsonConvert.DeserializeObject<BlueprintInitSettings>(itemCatalog.CustomData);

					// The ShopItemsData here serves only as a holder: ItemSpriteName is set from
					// PreviewIcon, and itemSprite is read later for the row image.
					ShopItemsData data = new ShopItemsData();
					data.ItemSpriteName = settings.PreviewIcon;

					// The tint is copied only when ColorArr is present; the same condition guards
					// the .Value read further down.
					if (settings.ColorArr != null)
					{
						data.itemSpriteColor = settings.Color;
					}

					control.View.HideAllItemDatas();

					// Killsign items use the killsign layout, Golds and Credits use the equipment
					// layout, and Skin uses the skin layout; any other type also uses the
					// equipment layout and is the only case that shows a rarity.
					if (itemsType.itemType == "Killsign")
					{
						control.View.CurItemData = control.View.ItemKillsignData;
					}

					else if (itemsType.itemType == "Golds" || itemsType.itemType == "Credits")
					{
						control.View.CurItemData = control.View.ItemEquipmentData;
					}

					else if (itemsType.itemType == "Skin")
					{
						control.View.CurItemData = control.View.ItemSkinData;
					}

					else
					{
						control.View.CurItemData = control.View.ItemEquipmentData;
						control.View.CurItemData.RarityView.UpdateView(settings.Rarity);
					}

					// This shows only the chosen layout, because HideAllItemDatas ran above.
					control.View.CurItemData.gameObject.SetActive(true);
					control.View.CurItemData.Title.GetComponent<LocalizationTextUI>().LocalizationKey =
						itemCatalog.DisplayName;
					control.View.CurItemData.Image.sprite = data.itemSprite;

					if (settings.ColorArr != null)
					{
						control.View.CurItemData.Image.color = data.itemSpriteColor.Value;
					}

					// The universe line applies only to layouts that have one: currency rows hide
					// TempObj and keep the existing key, while other rows show TempObj and take
					// their universe key from the catalog tags.
					if (control.View.CurItemData.UniverseName != null)
					{
						if (itemsType.itemType == "Golds" || itemsType.itemType == "Credits")
						{
							if (control.View.CurItemData.TempObj != null)
							{
								control.View.CurItemData.TempObj.gameObject.SetActive(false);
							}
						}

						else
						{
							if (control.View.CurItemData.TempObj != null)
							{
								control.View.CurItemData.TempObj.gameObject.SetActive(true);
							}

							control.View.CurItemData.UniverseName.GetComponent<LocalizationTextUI>().LocalizationKey =
								GetUniverseName(itemCatalog.Tags);
						}
					}

					// For a skin, the row's ID is a skin ID. The wallet maps it to the owning
					// item's ID, whose catalog entry supplies the description and the main image.
					// ImageSkin keeps the skin's own preview even when that owning entry is
					// missing.
					if (itemsType.itemType == "Skin")
					{
						string skinId = itemsType.itemId;

						string itemId =
							DontDestroyMonoSingleton<AppController>.Instance.Model.Wallet.GetItemIdBySkinId(
								skinId);

						var itemCatalogSkin =
							DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.GetItemFromCatalog(
								itemId);

						if (itemCatalogSkin != null)
						{
							BlueprintInitSettings settingsSkin =
								JsonConvert.DeserializeObject<BlueprintInitSettings>(itemCatalogSkin.CustomData);

							ShopItemsData dataSkin = new ShopItemsData();
							dataSkin.ItemSpriteName = settingsSkin.PreviewIcon;

							control.View.CurItemData.Description.GetComponent<LocalizationTextUI>().LocalizationKey =
								itemCatalogSkin.DisplayName;

							control.View.CurItemData.Image.sprite = dataSkin.itemSprite;
						}
						control.View.CurItemData.ImageSkin.sprite = data.itemSprite;
					}
				}
			}
		}

		/// <summary>
		/// Rows are only deactivated, never destroyed, so the cache keeps them for reuse.
		/// </summary>
		private void HideAllItemControllers()
		{
			foreach (KeyValuePair<string, PopupPackInfoItemController> pair in View.ItemControllers)
			{
				pair.Value.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Tags are checked in a fixed priority order: ["Aved","Divergent"] returns
		/// ip_title_divergent, and a list with none of these tags gives an empty key.
		/// </summary>
		private string GetUniverseName(List<string> tags)
		{
			if (tags.Contains("Awesome") || tags.Contains("EvmeTra"))
			{
				return "ip_title_awesome";
			}

			if (tags.Contains("Divergent"))
			{
				return "ip_title_divergent";
			}

			if (tags.Contains("Aved"))
			{
				return "ip_title_ash_vs_evil_dead";
			}

			return string.Empty;
		}
	}
}
