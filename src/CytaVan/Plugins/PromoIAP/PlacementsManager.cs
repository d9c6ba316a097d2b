/*
 * Chooses which in-app skin promotion placements to show from PlayFab catalog and inventory data
 * and the player's loadouts. It also keeps a blacklist of placements whose promoted durable items
 * are already owned or bought. OnUpdatePlayFabData builds the promo table once from the
 * non-consumable promo in-apps, then rebuilds the placement list from the unlocked loadouts'
 * primary weapons. Successful purchases from the purchase context add to the blacklist, and each
 * addition also removes the placement from the current list. Callers read the ordered list through
 * PlacementsSkinsCurrentEquippedWeapons and test single placements with PlacementIsBlackList.
 */
using System;
using System.Collections.Generic;
using CytaVan.Common.Utils.Singleton;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.InAppPurchases;
using UnityEngine;
using UnityEngine.Purchasing;
using EvmeTra.UI.Menu.Equipment;
using PlayFab.ClientModels;

namespace CytaVan.Plugins.PromoIAP {
	public class PlacementsManager : MonoBehaviour {
		/// <summary>
		/// One non-consumable promo in-app: its product id, the durable item ids it grants and the
		/// placements that advertise it.
		/// </summary>
		private class PromoInAppData {
			public string ProductID;
			public List<string> ItemsId = new List<string>();
			public List<string> PlacementsId = new List<string>();

			public bool ContainsItemId(string itemId) {
				return ItemsId.Find(itm=> itm == itemId) != null;
			}
		}

		/// <summary>
		/// In tournament mode only the current loadout's placement is offered, as a one-element
		/// list, or null when it is missing or blacklisted. Otherwise the whole list is returned,
		/// with the current loadout's placement first; it is null until the first update.
		/// </summary>
		public List<string> PlacementsSkinsCurrentEquippedWeapons {
			get {
				if (DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings.Tournament.TournamentMode) {
					if (! string.IsNullOrEmpty (placementSkinsCurrentLoadoutWeapon)) {
						return new List<string> () { placementSkinsCurrentLoadoutWeapon };
					}
					return null;
				} else {
					return placementsSkinsCurrentEquippedWeapons;
				}
			}
		}

		private string placementSkinsCurrentLoadoutWeapon;
		private List<string> placementsSkinsCurrentEquippedWeapons;

		private List<string> blackListPlacements = new List<string>();
		private List<PromoInAppData> promoDurableInApps = new List<PromoInAppData>();

		// ---------------------------------------------------------------------------------------------------------------------

		void Awake() {
			DontDestroyMonoSingleton<CytaVanPurchaseContext>.Instance.OnSuccessPurchase += OnSuccessPurchase;
		}

		public void OnUpdatePlayFabData() {
			// The promo table is built only while it is empty, so it is filled once; if no promo
			// qualifies, the build is repeated on the next call.
			if (promoDurableInApps.Count == 0) {
				//--> Poblar promoDurableInApps
				foreach (InAppPurchase inApp in InApps.ALL_INAPPS) {
					if (inApp.IsPromo && inApp.InAppType == ProductType.NonConsumable) {
						// Bundles and containers expand to their item ids; an id missing from the
						// catalog returns null and the in-app is skipped.
						List<string> inAppItemsId = GetAllItemsInContainer (inApp.ProductID);
						if (inAppItemsId != null) {
							PromoInAppData promoInAppData = new PromoInAppData ();
							promoInAppData.ProductID = inApp.ProductID;
							if (inApp.PromoPlacements != null) {
								promoInAppData.PlacementsId = inApp.PromoPlacements;
							}
								
							foreach (string itemId in inAppItemsId) {
								if (ItemIsDurable (itemId)) {
									promoInAppData.ItemsId.Add (itemId);
									// A durable item the player already owns blacklists every
									// placement of its promo while the table is being built.
									if (DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.GetItemFromInventory(itemId) != null && inApp.PromoPlacements != null) {
										foreach (string placement in inApp.PromoPlacements) {
											AddPlacementToBlackList (placement);
										}
									}
								}
							}

							// Promos with no durable items are left out, so
							// AddItemPlacementToBlackList never matches them.
							if (promoInAppData.ItemsId.Count > 0) {
								promoDurableInApps.Add (promoInAppData);
							}
						}
					}
				}
			}

			UpdatePlacementsSkinsCurrentEquipWeapons ();
		}

		void UpdatePlacementsSkinsCurrentEquipWeapons() {
			PlayerSettingsData playerSettings = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayerSettings;
			if (playerSettings == null) {
				return;
			}

			placementSkinsCurrentLoadoutWeapon = null;
			placementsSkinsCurrentEquippedWeapons = new List<string>();

			foreach (PlayerSettingsData.LoadoutData loadoutData in playerSettings.Loadouts) {
				if (!loadoutData.Unlocked) {
					continue;
				}

				int gunId = loadoutData.PrimaryWeaponID;
				foreach (CustomizationCharacter character in EvmeTra.Game.Player.Customization.CharacterData.Characters) {
					string characterName = GetCharacterName (character.Uid);
					// Characters without a mapped name are skipped, and Ash is excluded here
					// although GunIdToPlacementId handles it.
					if (string.IsNullOrEmpty (characterName) || characterName == "Ash") {
						continue;
					}

					List<CustomizationCharacter.Weapon.WeaponItem> weaponItems = character.PrimaryWeapon.Items;
					for (int i = 0; i < weaponItems.Count; i++) {
						if (weaponItems [i].GunID == gunId) {
							// The index is 1-based in the id: character "DD" with the gun at index
							// 2 gives "bannerInappSkinDD3".
							string placementId = "bannerInappSkin" + characterName + (i + 1);
							if (!blackListPlacements.Contains (placementId)) {
								// A reference comparison with the entry at CurrentLoadout picks
								// out the active loadout, whose placement goes to the single
								// field; other loadouts add theirs to the list.
								if (loadoutData == playerSettings.Loadouts [playerSettings.CurrentLoadout]) {
									placementSkinsCurrentLoadoutWeapon = placementId;
								} else {
									placementsSkinsCurrentEquippedWeapons.Add (placementId);
								}
							}

							// Stops at the first item with this gun for this character; the other
							// characters are still checked.
							break;
						}
					}
				}
			}

			// The shuffle runs before the current loadout's placement is inserted, so that
			// placement stays at index 0.
			placementsSkinsCurrentEquippedWeapons = ShuffleList<string>(placementsSkinsCurrentEquippedWeapons);

			if (!string.IsNullOrEmpty (placementSkinsCurrentLoadoutWeapon)) {
				placementsSkinsCurrentEquippedWeapons.Insert (0, placementSkinsCurrentLoadoutWeapon);
			}
		}

		string GetCharacterName(string characterId) {
			string characterName = string.Empty;
			// Maps a character uid to the name fragment used in placement ids; any other uid gives
			// an empty string, which callers skip.
			if (characterId == "Character_01") {
				characterName = "DD";
			} else if (characterId == "Character_03") {
				characterName = "Div";
			} else if (characterId == "Character_13") {
				characterName = "Ash";
			} else if (characterId == "Character_15") {
				characterName = "AVED";
			}

			return characterName;
		}

		bool IsWeaponAvailable(int gunId) {
			PlayerSettingsData playerSettings = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.PlayerSettings;
			List<WeaponState> weaponsSample = playerSettings.Weapons;
			foreach (WeaponState wstate in weaponsSample) {
				if (wstate.GunID == gunId) {
					// A gun with no init setting yields int.MaxValue here, so it counts as
					// available only when assembled.
					int gunBlueprintsNeeded = GetGunBlueprintsNeeded (gunId);
					if (wstate.Assembled || gunBlueprintsNeeded == 0) {
						return true;
					}
					break;
				}
			}

			return false;
		}

		int GetGunBlueprintsNeeded(int gunId) {
			List<GunInitSettings> itemInitSettings = new List<GunInitSettings>();
			if (DontDestroyMonoSingleton<PlayFabManager>.Instance.TryGetItemInitSettings<GunInitSettings>("Weapon", out itemInitSettings)) {
				GunInitSettings sample = itemInitSettings.Find(g => g.GunID == gunId);
				if (sample != null) {
					return sample.BlueprintsNeeded;
				}
			}

			return int.MaxValue;
		}

		void OnSuccessPurchase(string productId) {
			// Only non-consumable products are considered. A promo blacklists its own placements
			// directly, while a regular product is expanded to its durable items so that promos
			// containing any of them are blacklisted too.
			InAppPurchase inAppPurchase = InApps.ALL_INAPPS.Find(obj => obj.ProductID == productId && obj.InAppType == UnityEngine.Purchasing.ProductType.NonConsumable);
			if (inAppPurchase != null) {
				if (inAppPurchase.IsPromo) {
					foreach (string placement in inAppPurchase.PromoPlacements) {
						AddPlacementToBlackList (placement);
					}
				} else {
					List<string> allItemsInContainer = GetAllItemsInContainer (productId);
					if (allItemsInContainer != null) {
						foreach (string itemId in allItemsInContainer) {
							if (ItemIsDurable (itemId)) {
								AddItemPlacementToBlackList (itemId);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the bundle's items, the container's contents, a one-element list with the id
		/// itself for a plain item, or null when the id is not in the catalog.
		/// </summary>
		List<string> GetAllItemsInContainer(string id) {
			List<string> allItemsInContainer = null;
			CatalogItem catalogItem = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.GetItemFromCatalog(id);
			if (catalogItem != null) {
				if (catalogItem.Bundle != null) {
					allItemsInContainer = catalogItem.Bundle.BundledItems;
				} else if (catalogItem.Container != null) {
					allItemsInContainer = catalogItem.Container.ItemContents;
				} else {
					allItemsInContainer = new List<string>() { id };
				}
			}

			return allItemsInContainer;
		}

		bool ItemIsDurable(string itemId) {
			CatalogItem catalogItem = DontDestroyMonoSingleton<PlayFabManager>.Instance.PlayFabStore.GetItemFromCatalog(itemId);
			if (catalogItem != null) {
				CatalogItemConsumableInfo consumableInfo = catalogItem.Consumable;
				// Durable means the catalog item has no usage count, no usage period and no usage
				// period group.
				return !consumableInfo.UsageCount.HasValue && !consumableInfo.UsagePeriod.HasValue && string.IsNullOrEmpty(consumableInfo.UsagePeriodGroup);
			}

			return false;
		}

		public void AddPlacementToBlackList(string placement) {
			if (!blackListPlacements.Contains(placement)) {
				blackListPlacements.Add (placement);
				// Only the list is pruned here; the single tournament-mode placement is recomputed
				// against the blacklist on the next update.
				if (placementsSkinsCurrentEquippedWeapons != null) {
					placementsSkinsCurrentEquippedWeapons.Remove (placement);
				}
			}
		}

		public void AddItemPlacementToBlackList(string itemId) {
			List<PromoInAppData> promoInAppDatas = promoDurableInApps.FindAll (promoInApp => promoInApp.ContainsItemId (itemId));
			if (promoInAppDatas != null) {
				foreach (PromoInAppData promoInAppData in promoInAppDatas) {
					if (promoInAppData.PlacementsId != null) {
						foreach (string placement in promoInAppData.PlacementsId) {
							AddPlacementToBlackList (placement);
						}
					}
				}
			}
		}

		public string GunIdToPlacementId(int gunId) {
			foreach (CustomizationCharacter character in EvmeTra.Game.Player.Customization.CharacterData.Characters) {
				string characterName = GetCharacterName (character.Uid);
				if (string.IsNullOrEmpty (characterName)) {
					continue;
				}

				for (int i = 0; i < character.PrimaryWeapon.Items.Count; i++) {
					if (character.PrimaryWeapon.Items [i].GunID == gunId) {
						// Index 5 of AVED's primary items maps to the luxury placement instead of
						// "bannerInappSkinAVED6".
						if (characterName == "AVED" && i == 5) {
							return "ashLuxuryWeaponSkins";
						} else {
							return "bannerInappSkin" + characterName + (i + 1);
						}
					}
				}

				if (characterName == "Ash") {
					// Starts at 1, so Ash's first melee item never maps to a placement.
					for (int i = 1; i < character.Melee.Items.Count; i++) {
						if (character.Melee.Items [i].GunID == gunId) {
							return "ashLuxuryWeaponSkins";
						}
					}
				}
			}

			return null;
		}

		public bool PlacementIsBlackList(string placementId) {
			return blackListPlacements.Contains (placementId);
		}

		public bool PlacementIsBlackList(Placements placement) {
			return PlacementIsBlackList (placement.ToString ());
		}

		/// <summary>
		/// Fisher–Yates shuffle of a copy, which leaves the input list unchanged. Random.Range with
		/// int bounds excludes the upper bound, so k falls in 0..n and every order is possible.
		/// </summary>
		List<T> ShuffleList<T>(List<T> list) {
			List<T> shuffled_list = new List<T>(list);
			int n = shuffled_list.Count;
			while (n > 1) {
				n--;
				int k = UnityEngine.Random.Range(0, n+1);
				T tmp = shuffled_list[k];
				shuffled_list[k] = shuffled_list[n];
				shuffled_list[n] = tmp;
			}
			return shuffled_list;
		}
	}
}
