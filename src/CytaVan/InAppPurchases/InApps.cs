/*
 * Defines the game's store catalogue as static lists of InAppPurchase entries, grouped by kind:
 * gold and credit currency packs, boosters, bundle packs, promotional skins, supply banners, and
 * one list with no entries. Each entry is built from a store product id, a Unity IAP product type,
 * a category, the market, a callback and a title key. An object initializer then adds values such
 * as a currency amount, a sprite name, the IsPromo flag and the promo placement keys that group
 * entries together. ALL_INAPPS joins six of the lists into one shared list the first time it is
 * read, and returns that same list on every later read.
 */
using System.Collections.Generic;

namespace CytaVan.InAppPurchases
{
    /// <summary>
    /// Holds only static data. Its field initializers run in declaration order during type
    /// initialization, so every list below exists before any of its members is first used.
    /// </summary>
    public static class InApps
    {
        /// <summary>
        /// This is a getter, not a field, so the list initializers below get GoogleMarket even
        /// though they run during static initialization. A static field declared after those lists
        /// would not yet be assigned when they read it.
        /// </summary>
        public static InAppMarket market {
            get {
                // Every entry in this type passes this value to its constructor. Changing it here
                // changes the market for all of them at once.
                return InAppMarket.GoogleMarket;
            }
        }
        /// <summary>
        /// Backing store for ALL_INAPPS. It starts empty, and an empty list is the only signal that
        /// it still needs to be filled.
        /// </summary>
        private static List<InAppPurchase> _allInAPPS = new List<InAppPurchase>();
        /// <summary>
        /// Returns the list object itself, not a copy. An Add or Remove by any caller is seen by
        /// every later caller, and if a caller empties it, the next read fills it again from the
        /// source lists. BLASTERS_INAPPS is not among the lists merged here.
        /// </summary>
        public static List<InAppPurchase> ALL_INAPPS {
            get {
                // The Count check is the only guard. With the current data the first read adds 87
                // entries and later reads skip this block. The source lists are read only when the
                // property runs, after static initialization has assigned them. Reaching this
                // getter from an initializer placed above those lists would pass null to AddRange,
                // which throws.
                if (_allInAPPS.Count == 0)
                {
                    // The order of these six calls fixes index ranges in the merged list: gold 0
                    // to 5, credits 6 to 11, boosts 12 to 19, packs 20 to 26, skins 27 to 77 and
                    // supply 78 to 86.
                    _allInAPPS.AddRange(GOLD_INAPPS);
                    _allInAPPS.AddRange(CREDITS_INAPPS);
                    _allInAPPS.AddRange(BOOST_INAPPS);
                    _allInAPPS.AddRange(PACK_INAPPS);
                    _allInAPPS.AddRange(PROMO_SKINS_INAPPS);
                    _allInAPPS.AddRange(PROMO_BANNER_INAPP_SUPPLY);
                }
                return _allInAPPS;
            }
        }

        /// <summary>
        /// Six consumable gold packs in rising order of GoldValue, 400 to 25000. Consumable means
        /// Unity IAP allows the same product to be bought again. readonly fixes only the field's
        /// reference; the list and its entries can still be changed in place.
        /// </summary>
        public static readonly List<InAppPurchase> GOLD_INAPPS = new List<InAppPurchase>()
        {
            new InAppPurchase("com.cytavan.inc.evmetra.goldpack02", UnityEngine.Purchasing.ProductType.Consumable, InAppPurchase.InAppCategory.Coins, market, (int expirationTimeStamp) =>
            {

            }, "400_gc_title")
            {
                // GoldValue holds the amount for this pack, and the title key repeats the same
                // number, 400. Product id goldpack02 pairs with sprite item_gold_03, so the id and
                // sprite numbers are offset by one across the whole gold list.
                GoldValue = 400,
                StoreSpriteName = "item_gold_03"
            },
            new InAppPurchase("com.cytavan.inc.evmetra.goldpack03", UnityEngine.Purchasing.ProductType.Consumable, InAppPurchase.InAppCategory.Coins, market, (int expirationTimeStamp) =>
            {

            }, "1000_gc_title")
            {
                // 1000 gold, index 1 of ALL_INAPPS. The title key 1000_gc_title carries the same
                // figure as GoldValue.
                GoldValue = 1000,
                StoreSpriteName = "item_gold_04"
            },
            new InAppPurchase("com.cytavan.inc.evmetra.goldpack04", UnityEngine.Purchasing.ProductType.Consumable, InAppPurchase.InAppCategory.Coins, market, (int expirationTimeStamp) =>
            {

            }, "2000_gc_title")
            {
                // 2000 gold, twice the previous pack. The sprite number keeps its one-step offset
                // from the goldpack id.
                GoldValue = 2000,
                StoreSpriteName = "item_gold_05"
            },
            new InAppPurchase("com.cytavan.inc.evmetra.goldpack05", UnityEngine.Purchasing.ProductType.Consumable, InAppPurchase.InAppCategory.Coins, market, (int expirationTimeStamp) =>
            {

            }, "5000_gc_title")
            {
                // 5000 gold. Only GoldValue and the sprite distinguish the gold entries beyond
                // their ids; none of them sets IsPromo or placements.
                GoldValue = 5000,
                StoreSpriteName = "item_gold_06"
            },
            new InAppPurchase("com.cytavan.inc.evmetra.goldpack06", UnityEngine.Purchasing.ProductType.Consumable, InAppPurchase.InAppCategory.Coins, market, (int expirationTimeStamp) =>
            {

            }, "10000_gc_title")
            {
                // 10000 gold, paired with item_gold_07 and product id goldpack06.
                GoldValue = 10000,
                StoreSpriteName = "item_gold_07"
            },
            new InAppPurchase("com.cytavan.inc.evmetra.goldpack07", UnityEngine.Purchasing.ProductType.Consumable, InAppPurchase.InAppCategory.Coins, market, (int expirationTimeStamp) =>
            {

            }, "25000_gc_title")
            {
                // Largest gold pack and last in this list, so it ends the gold range at index 5 of
                // ALL_INAPPS.
                GoldValue = 25000,
                StoreSpriteName = "item_gold_08"
            }
        };
        /// <summary>
        /// Six consumable credit packs in the Credits category, amounts 2000 to 120000. They follow
        /// the same offset as gold: creditspack02 uses item_credits_03.
        /// </summary>
        public static readonly List<InAppPurchase> CREDITS_INAPPS = new List<InAppPurchase>()
        {
            new InAppPurchase("com.cytavan.inc.evmetra.creditspack02", UnityEngine.Purchasing.ProductType.Consumable, InAppPurchase.InAppCategory.Credits, market, (int expirationTimeStamp) =>
            {

            }, "2000_cr_title")
            {
                // Credit entries set CreditValue rather than GoldValue, matching the Credits
                // category passed to the constructor. Its title key 2000_cr_title repeats the
                // amount.
                CreditValue = 2000,
                StoreSpriteName = "item_credits_03"
            },
            new InAppPurchase("com.cytavan.inc.evmetra.creditspack03", UnityEngine.Purchasing.ProductType.Consumable, InAppPurchase.InAppCategory.Credits, market, (int expirationTimeStamp) =>
            {

            }, "5000_cr_title")
            {
                // 5000 credits, at index 7 of ALL_INAPPS.
                CreditValue = 5000,
                StoreSpriteName = "item_credits_04"
            },
            new InAppPurchase("com.cytavan.inc.evmetra.creditspack04", UnityEngine.Purchasing.ProductType.Consumable, InAppPurchase.InAppCategory.Credits, market, (int expirationTimeStamp) =>
            {

            }, "10000_cr_title")
            {
                // 10000 credits. Its sprite item_credits_05 keeps the one-step offset from
                // creditspack04.
                CreditValue = 10000,
                StoreSpriteName = "item_credits_05"
            },
            new InAppPurchase("com.cytavan.inc.evmetra.creditspack05", UnityEngine.Purchasing.ProductType.Consumable, InAppPurchase.InAppCategory.Credits, market, (int expirationTimeStamp) =>
            {

            }, "25000_cr_title")
            {
                // 25000 credits, the same figure as the largest gold pack but with a credits
                // sprite and category.
                CreditValue = 25000,
                StoreSpriteName = "item_credits_06"
            },
            new InAppPurchase("com.cytavan.inc.evmetra.creditspack06", UnityEngine.Purchasing.ProductType.Consumable, InAppPurchase.InAppCategory.Credits, market, (int expirationTimeStamp) =>
            {

            }, "50000_cr_title")
            {
                // 50000 credits, paired with creditspack06 and item_credits_07.
                CreditValue = 50000,
                StoreSpriteName = "item_credits_07"
            },
            new InAppPurchase("com.cytavan.inc.evmetra.creditspack07", UnityEngine.Purchasing.ProductType.Consumable, InAppPurchase.InAppCategory.Credits, market, (int expirationTimeStamp) =>
            {

            }, "120000_cr_title")
            {
                // The only credit amount above 50000. At index 11 it closes the credit range in
                // ALL_INAPPS.
                CreditValue = 120000,
                StoreSpriteName = "item_credits_08"
            }
        };
        /// <summary>
        /// Eight consumable entries in the Boosts category, all flagged IsPromo and all using
        /// sprite item_gold_01, with no currency value set. The two regions split single boosters
        /// from packs. Regions only fold code in the editor and do not change list order.
        /// </summary>
        public static readonly List<InAppPurchase> BOOST_INAPPS = new List<InAppPurchase>()
        {
			#region Boosters
			new InAppPurchase("com.cytavan.inc.evmetra.doublexp01", UnityEngine.Purchasing.ProductType.Consumable, InAppPurchase.InAppCategory.Boosts, market, (int expirationTimeStamp) =>
            {

            }, "boost_exp_title_1")
            {
                // The three doublexp entries share placement key dexpBoostPacks01, so that key
                // groups them with the two boost packs further down.
                StoreSpriteName = "item_gold_01",
                IsPromo = true,
                PromoPlacements = new List<string>()
                {
                    "dexpBoostPacks01"
                }
            },
            new InAppPurchase("com.cytavan.inc.evmetra.doublexp02", UnityEngine.Purchasing.ProductType.Consumable, InAppPurchase.InAppCategory.Boosts, market, (int expirationTimeStamp) =>
            {

            }, "boost_exp_title_2")
            {
                // Second doublexp entry. Its title key boost_exp_title_2 is also used by
                // doubldmg02.
                StoreSpriteName = "item_gold_01",
                IsPromo = true,
                PromoPlacements = new List<string>()
                {
                    "dexpBoostPacks01"
                }
            },
            new InAppPurchase("com.cytavan.inc.evmetra.doublexp03", UnityEngine.Purchasing.ProductType.Consumable, InAppPurchase.InAppCategory.Boosts, market, (int expirationTimeStamp) =>
            {

            }, "boost_exp_title_3")
            {
                // Last doublexp entry. boost_exp_title_3 is also used by doubldmg03 and by both
                // boost packs.
                StoreSpriteName = "item_gold_01",
                IsPromo = true,
                PromoPlacements = new List<string>()
                {
                    "dexpBoostPacks01"
                }
            },
            new InAppPurchase("com.cytavan.inc.evmetra.doubldmg01", UnityEngine.Purchasing.ProductType.Consumable, InAppPurchase.InAppCategory.Boosts, market, (int expirationTimeStamp) =>
            {

            }, "boost_exp_title_1")
            {
                // Uses the same title key, boost_exp_title_1, as doublexp01. Only the product id
                // and the placement key ddBoostPacks01 tell the two apart.
                StoreSpriteName = "item_gold_01",
                IsPromo = true,
                PromoPlacements = new List<string>()
                {
                    "ddBoostPacks01"
                }
            },
            new InAppPurchase("com.cytavan.inc.evmetra.doubldmg02", UnityEngine.Purchasing.ProductType.Consumable, InAppPurchase.InAppCategory.Boosts, market, (int expirationTimeStamp) =>
            {

            }, "boost_exp_title_2")
            {
                // Second of the three ddBoostPacks01 single boosters.
                StoreSpriteName = "item_gold_01",
                IsPromo = true,
                PromoPlacements = new List<string>()
                {
                    "ddBoostPacks01"
                }
            },
            new InAppPurchase("com.cytavan.inc.evmetra.doubldmg03", UnityEngine.Purchasing.ProductType.Consumable, InAppPurchase.InAppCategory.Boosts, market, (int expirationTimeStamp) =>
            {

            }, "boost_exp_title_3")
            {
                // Last single booster. The Boost Packs region starts after it, at index 18 of
                // ALL_INAPPS.
                StoreSpriteName = "item_gold_01",
                IsPromo = true,
                PromoPlacements = new List<string>()
                {
                    "ddBoostPacks01"
                }
            },
			#endregion
			#region Boost Packs
            new InAppPurchase("com.cytavan.inc.evmetra.boostpack01", UnityEngine.Purchasing.ProductType.Consumable, InAppPurchase.InAppCategory.Boosts, market, (int expirationTimeStamp) =>
            {

            }, "boost_exp_title_3")
            {
                // Listed under both placement keys, so this pack belongs to the dexpBoostPacks01
                // group and the ddBoostPacks01 group alike. With the single boosters, each of
                // those keys groups five entries.
                StoreSpriteName = "item_gold_01",
                IsPromo = true,
                PromoPlacements = new List<string>()
                {
                    "dexpBoostPacks01",
                    "ddBoostPacks01"

                }
            },
            new InAppPurchase("com.cytavan.inc.evmetra.boostpack01sale", UnityEngine.Purchasing.ProductType.Consumable, InAppPurchase.InAppCategory.Boosts, market, (int expirationTimeStamp) =>
            {

            }, "boost_exp_title_3")
            {
                // The sale variant is a separate product id with the same title key, sprite and
                // placements as boostpack01. The two differ only in the store product they map to.
                StoreSpriteName = "item_gold_01",
                IsPromo = true,
                PromoPlacements = new List<string>()
                {
                    "dexpBoostPacks01",
                    "ddBoostPacks01"
                }
            }
			#endregion
		};

		/// <summary>
		/// Seven bundles in the Packs category, all using title key pack_currency_title. Only
		/// packcurrency01 is consumable. The other six are NonConsumable, which Unity IAP treats as
		/// bought once and then owned.
		/// </summary>
		public static readonly List<InAppPurchase> PACK_INAPPS = new List<InAppPurchase>()
		{
			new InAppPurchase("com.cytavan.inc.evmetra.packcurrency01", UnityEngine.Purchasing.ProductType.Consumable, InAppPurchase.InAppCategory.Packs, market, (int expirationTimeStamp) =>
            {

            }, "pack_currency_title")
            {

                // The only consumable pack in this list. otherPacks01 is its sole placement.
                IsPromo = true,
                PromoPlacements = new List<string>()
                {
                    "otherPacks01"
                }
            },
			new InAppPurchase("com.cytavan.inc.evmetra.packcustomization01new", UnityEngine.Purchasing.ProductType.NonConsumable, InAppPurchase.InAppCategory.Packs, market, (int expirationTimeStamp) =>
			{

			}, "pack_currency_title")
			{
				// NonConsumable, with otherPacks01 as its only placement, the same as the
				// consumable currency pack above.
				IsPromo = true,
				PromoPlacements = new List<string>()
								{
					"otherPacks01"
				}
			},
			new InAppPurchase("com.cytavan.inc.evmetra.packavedluxuryskins01", UnityEngine.Purchasing.ProductType.NonConsumable, InAppPurchase.InAppCategory.Packs, market, (int expirationTimeStamp) =>
			{

			}, "pack_currency_title")
			{
				// Three placement keys, the most of any entry in the file: otherPacks01,
				// ashLuxuryWeaponSkins and avedPacks012. No other entry uses ashLuxuryWeaponSkins.
				IsPromo = true,
				PromoPlacements = new List<string>()
								{
					"otherPacks01"
					,"ashLuxuryWeaponSkins"
					,"avedPacks012"
				}
			},
			new InAppPurchase("com.cytavan.inc.evmetra.packavedalternativemelee01", UnityEngine.Purchasing.ProductType.NonConsumable, InAppPurchase.InAppCategory.Packs, market, (int expirationTimeStamp) =>
			{

			}, "pack_currency_title")
			{
				// Its only key is avedPacks01, so it is not in the avedPacks012 group that the
				// next two packs share with packavedluxuryskins01.
				IsPromo = true,
				PromoPlacements = new List<string>()
								{
					"avedPacks01"
				}
			},
			new InAppPurchase("com.cytavan.inc.evmetra.packavedasharmor01", UnityEngine.Purchasing.ProductType.NonConsumable, InAppPurchase.InAppCategory.Packs, market, (int expirationTimeStamp) =>
			{

			}, "pack_currency_title")
			{
				// In both avedPacks01 and avedPacks012. With the next entry, it forms the overlap
				// of the two groups.
				IsPromo = true,
				PromoPlacements = new List<string>()
								{
					"avedPacks01"
					,"avedPacks012"
				}
			},
			new InAppPurchase("com.cytavan.inc.evmetra.packavedpossession01", UnityEngine.Purchasing.ProductType.NonConsumable, InAppPurchase.InAppCategory.Packs, market, (int expirationTimeStamp) =>
			{

			}, "pack_currency_title")
			{
				// Same placements as packavedasharmor01. Each of the two aved keys therefore
				// groups three packs.
				IsPromo = true,
				PromoPlacements = new List<string>()
								{
					"avedPacks01"
					,"avedPacks012"
				}
			},
			new InAppPurchase("com.cytavan.inc.evmetra.packjwcustom01", UnityEngine.Purchasing.ProductType.NonConsumable, InAppPurchase.InAppCategory.Packs, market, (int expirationTimeStamp) =>
			{

			}, "pack_currency_title")
			{
				// The only entry that sets IsPromo to false explicitly; gold and credit entries
				// leave it unset. It is still given an empty placement list, so it belongs to no
				// placement group.
				IsPromo = false,
				PromoPlacements = new List<string>()
			}
		};
        /// <summary>
        /// Fifty-one NonConsumable skins in the Skins category, with an empty title key and no
        /// sprite name. They come in 17 adjacent runs of three, each sharing one placement key:
        /// bannerInappSkinDD1, DD2 and DD4 to DD8, Div1 to Div6, and AVED1 to AVED4.
        /// </summary>
        public static readonly List<InAppPurchase> PROMO_SKINS_INAPPS = new List<InAppPurchase>()
        {
			new InAppPurchase("com.cytavan.inc.evmetra.bannerskinflamesdd101", UnityEngine.Purchasing.ProductType.NonConsumable,
				InAppPurchase.InAppCategory.Skins, market, (int expirationTimeStamp) =>
				{

				}, string.Empty){
                // Group membership comes only from this placement key. To add a skin to a banner,
                // add that banner's key here, whatever digits the product id carries.
                IsPromo = true,
				PromoPlacements = new List<string>()
				{
					"bannerInappSkinDD1"
				}
			},
			new InAppPurchase("com.cytavan.inc.evmetra.bannerskinreddragdd102", UnityEngine.Purchasing.ProductType.NonConsumable,
				InAppPurchase.InAppCategory.Skins, market, (int expirationTimeStamp) =>
				{

				}, string.Empty){
				// Second skin in the DD1 run. Same flags and key as its neighbours; only the
				// product id differs.
				IsPromo = true,
				PromoPlacements = new List<string>()
				{
					"bannerInappSkinDD1"
				}
			},
			new InAppPurchase("com.cytavan.inc.evmetra.bannerskingamblerdd103", UnityEngine.Purchasing.ProductType.NonConsumable,
				InAppPurchase.InAppCategory.Skins, market, (int expirationTimeStamp) =>
				{

				}, string.Empty){
				// Closes the DD1 run. The list then alternates between DD and Div runs until DD8.
				IsPromo = true,
				PromoPlacements = new List<string>()
				{
					"bannerInappSkinDD1"
				}
			},
			new InAppPurchase("com.cytavan.inc.evmetra.bannerskinflamesdiv101", UnityEngine.Purchasing.ProductType.NonConsumable,
				InAppPurchase.InAppCategory.Skins, market, (int expirationTimeStamp) =>
				{

				}, string.Empty){
				// Starts the Div1 run. Its three ids end in 101 to 103, like the DD1 run, but they
				// use a different key.
				IsPromo = true,
				PromoPlacements = new List<string>()
				{
					"bannerInappSkinDiv1"
				}
			},
			new InAppPurchase("com.cytavan.inc.evmetra.bannerskinreddragdiv102", UnityEngine.Purchasing.ProductType.NonConsumable,
				InAppPurchase.InAppCategory.Skins, market, (int expirationTimeStamp) =>
				{

				}, string.Empty){
				IsPromo = true,
				PromoPlacements = new List<string>()
				{
					"bannerInappSkinDiv1"
				}
			},
			new InAppPurchase("com.cytavan.inc.evmetra.bannerskingamblerdiv103", UnityEngine.Purchasing.ProductType.NonConsumable,
				InAppPurchase.InAppCategory.Skins, market, (int expirationTimeStamp) =>
				{

				}, string.Empty){
				IsPromo = true,
				PromoPlacements = new List<string>()
				{
					"bannerInappSkinDiv1"
				}
			},

			new InAppPurchase("com.cytavan.inc.evmetra.bannerskinreddragdd201", UnityEngine.Purchasing.ProductType.NonConsumable,
				InAppPurchase.InAppCategory.Skins, market, (int expirationTimeStamp) =>
				{

				}, string.Empty){
				// Starts the DD2 run. The DD key after this run is DD4.
				IsPromo = true,
				PromoPlacements = new List<string>()
				{
					"bannerInappSkinDD2"
				}
			},
			new InAppPurchase("com.cytavan.inc.evmetra.bannerskinflamesdd202", UnityEngine.Purchasing.ProductType.NonConsumable,
				InAppPurchase.InAppCategory.Skins, market, (int expirationTimeStamp) =>
				{

				}, string.Empty){
				IsPromo = true,
				PromoPlacements = new List<string>()
				{
					"bannerInappSkinDD2"
				}
			},
			new InAppPurchase("com.cytavan.inc.evmetra.bannerskingamblerdd203", UnityEngine.Purchasing.ProductType.NonConsumable,
				InAppPurchase.InAppCategory.Skins, market, (int expirationTimeStamp) =>
				{

				}, string.Empty){
				IsPromo = true,
				PromoPlacements = new List<string>()
				{
					"bannerInappSkinDD2"
				}
			},
			new InAppPurchase("com.cytavan.inc.evmetra.bannerskinpurpledragdiv201", UnityEngine.Purchasing.ProductType.NonConsumable,
				InAppPurchase.InAppCategory.Skins, market, (int expirationTimeStamp) =>
				{

				}, string.Empty){
				// Starts the Div2 run, three skins under bannerInappSkinDiv2.
				IsPromo = true,
				PromoPlacements = new List<string>()
				{
					"bannerInappSkinDiv2"
				}
			},
			new InAppPurchase("com.cytavan.inc.evmetra.bannerskinflamesdiv202", UnityEngine.Purchasing.ProductType.NonConsumable,
				InAppPurchase.InAppCategory.Skins, market, (int expirationTimeStamp) =>
				{

				}, string.Empty){
				IsPromo = true,
				PromoPlacements = new List<string>()
				{
					"bannerInappSkinDiv2"
				}
			},
			new InAppPurchase("com.cytavan.inc.evmetra.bannerskingamblerdiv203", UnityEngine.Purchasing.ProductType.NonConsumable,
				InAppPurchase.InAppCategory.Skins, market, (int expirationTimeStamp) =>
				{

				}, string.Empty){
				IsPromo = true,
				PromoPlacements = new List<string>()
				{
					"bannerInappSkinDiv2"
				}
			},

			new InAppPurchase("com.cytavan.inc.evmetra.bannerskinflamesdd401", UnityEngine.Purchasing.ProductType.NonConsumable,
				InAppPurchase.InAppCategory.Skins, market, (int expirationTimeStamp) =>
				{

				}, string.Empty){
				// Starts the DD4 run, which sits between the Div2 and Div3 runs.
				IsPromo = true,
				PromoPlacements = new List<string>()
				{
					"bannerInappSkinDD4"
				}
			},
			new InAppPurchase("com.cytavan.inc.evmetra.bannerskinreddragdd402", UnityEngine.Purchasing.ProductType.NonConsumable,
				InAppPurchase.InAppCategory.Skins, market, (int expirationTimeStamp) =>
				{

				}, string.Empty){
				IsPromo = true,
				PromoPlacements = new List<string>()
				{
					"bannerInappSkinDD4"
				}
			},
			new InAppPurchase("com.cytavan.inc.evmetra.bannerskingamblerdd403", UnityEngine.Purchasing.ProductType.NonConsumable,
				InAppPurchase.InAppCategory.Skins, market, (int expirationTimeStamp) =>
				{

				}, string.Empty)
			{
				IsPromo = true,
				PromoPlacements = new List<string>()
				{
					"bannerInappSkinDD4"
				}
			},
			new InAppPurchase("com.cytavan.inc.evmetra.bannerskinreddragdiv301", UnityEngine.Purchasing.ProductType.NonConsumable,
				InAppPurchase.InAppCategory.Skins, market, (int expirationTimeStamp) =>
				{

				}, string.Empty){
				// Starts the Div3 run. The list order follows the DD and Div alternation, not the
				// key number.
				IsPromo = true,
				PromoPlacements = new List<string>()
				{
					"bannerInappSkinDiv3"
				}
			},
			new InAppPurchase("com.cytavan.inc.evmetra.bannerskinpurpledragdiv302", UnityEngine.Purchasing.ProductType.NonConsumable,
				InAppPurchase.InAppCategory.Skins, market, (int expirationTimeStamp) =>
				{

				}, string.Empty){
				IsPromo = true,
				PromoPlacements = new List<string>()
				{
					"bannerInappSkinDiv3"
				}
			},
			new InAppPurchase("com.cytavan.inc.evmetra.bannerskingamblerdiv303", UnityEngine.Purchasing.ProductType.NonConsumable,
				InAppPurchase.InAppCategory.Skins, market, (int expirationTimeStamp) =>
				{

				}, string.Empty){
				IsPromo = true,
				PromoPlacements = new List<string>()
				{
					"bannerInappSkinDiv3"
				}
			},

			new InAppPurchase("com.cytavan.inc.evmetra.bannerskincobrahexdd501", UnityEngine.Purchasing.ProductType.NonConsumable,
				InAppPurchase.InAppCategory.Skins, market, (int expirationTimeStamp) =>
				{

				}, string.Empty){
				// Starts the DD5 run, three skins under bannerInappSkinDD5.
				IsPromo = true,
				PromoPlacements = new List<string>()
				{
					"bannerInappSkinDD5"
				}
			},
			new InAppPurchase("com.cytavan.inc.evmetra.bannerskingettodd502", UnityEngine.Purchasing.ProductType.NonConsumable,
				InAppPurchase.InAppCategory.Skins, market, (int expirationTimeStamp) =>
				{

				}, string.Empty){
				IsPromo = true,
				PromoPlacements = new List<string>()
				{
					"bannerInappSkinDD5"
				}
			},
			new InAppPurchase("com.cytavan.inc.evmetra.bannerskinpurpledragdd503", UnityEngine.Purchasing.ProductType.NonConsumable,
				InAppPurchase.InAppCategory.Skins, market, (int expirationTimeStamp) =>
				{

				}, string.Empty){
				IsPromo = true,
				PromoPlacements = new List<string>()
				{
					"bannerInappSkinDD5"
				}
			},
			new InAppPurchase("com.cytavan.inc.evmetra.bannerskincobrahexdiv401", UnityEngine.Purchasing.ProductType.NonConsumable,
				InAppPurchase.InAppCategory.Skins, market, (int expirationTimeStamp) =>
				{

				}, string.Empty){
				// Starts the Div4 run. Its ids end in 401 to 403 while its key is Div4.
				IsPromo = true,
				PromoPlacements = new List<string>()
				{
					"bannerInappSkinDiv4"
				}
			},
			new InAppPurchase("com.cytavan.inc.evmetra.bannerskingettodiv402", UnityEngine.Purchasing.ProductType.NonConsumable,
				InAppPurchase.InAppCategory.Skins, market, (int expirationTimeStamp) =>
				{

				}, string.Empty){
				IsPromo = true,
				PromoPlacements = new List<string>()
				{
					"bannerInappSkinDiv4"
				}
			},
			new InAppPurchase("com.cytavan.inc.evmetra.bannerskinpurpledragdiv403", UnityEngine.Purchasing.ProductType.NonConsumable,
				InAppPurchase.InAppCategory.Skins, market, (int expirationTimeStamp) =>
				{

				}, string.Empty){
				IsPromo = true,
				PromoPlacements = new List<string>()
				{
					"bannerInappSkinDiv4"
				}
			},

			new InAppPurchase("com.cytavan.inc.evmetra.bannerskincamo2dd601", UnityEngine.Purchasing.ProductType.NonConsumable,
				InAppPurchase.InAppCategory.Skins, market, (int expirationTimeStamp) =>
				{

				}, string.Empty){
				// Starts the DD6 run under bannerInappSkinDD6.
				IsPromo = true,
				PromoPlacements = new List<string>()
				{
					"bannerInappSkinDD6"
				}
			},
			new InAppPurchase("com.cytavan.inc.evmetra.bannerskinreddragdd602", UnityEngine.Purchasing.ProductType.NonConsumable,
				InAppPurchase.InAppCategory.Skins, market, (int expirationTimeStamp) =>
				{

				}, string.Empty){
				IsPromo = true,
				PromoPlacements = new List<string>()
				{
					"bannerInappSkinDD6"
				}
			},
			new InAppPurchase("com.cytavan.inc.evmetra.bannerskingamblerdd603", UnityEngine.Purchasing.ProductType.NonConsumable,
				InAppPurchase.InAppCategory.Skins, market, (int expirationTimeStamp) =>
				{

				}, string.Empty){
				IsPromo = true,
				PromoPlacements = new List<string>()
				{
					"bannerInappSkinDD6"
				}
			},
			new InAppPurchase("com.cytavan.inc.evmetra.bannerskincamo2dd501", UnityEngine.Purchasing.ProductType.NonConsumable,
				InAppPurchase.InAppCategory.Skins, market, (int expirationTimeStamp) =>
				{

				}, string.Empty){
				// Belongs to the Div5 run because of its key, even though its id reads dd501.
				IsPromo = true,
				PromoPlacements = new List<string>()
				{
					"bannerInappSkinDiv5"
				}
			},
			new InAppPurchase("com.cytavan.inc.evmetra.bannerskinreddragdiv502", UnityEngine.Purchasing.ProductType.NonConsumable,
				InAppPurchase.InAppCategory.Skins, market, (int expirationTimeStamp) =>
				{

				}, string.Empty){
				IsPromo = true,
				PromoPlacements = new List<string>()
				{
					"bannerInappSkinDiv5"
				}
			},
			new InAppPurchase("com.cytavan.inc.evmetra.bannerskingamblerdiv503", UnityEngine.Purchasing.ProductType.NonConsumable,
				InAppPurchase.InAppCategory.Skins, market, (int expirationTimeStamp) =>
				{

				}, string.Empty){
				IsPromo = true,
				PromoPlacements = new List<string>()
				{
					"bannerInappSkinDiv5"
				}
			},

			new InAppPurchase("com.cytavan.inc.evmetra.bannerskinreddragdd701", UnityEngine.Purchasing.ProductType.NonConsumable,
				InAppPurchase.InAppCategory.Skins, market, (int expirationTimeStamp) =>
				{

				}, string.Empty){
				// Starts the DD7 run under bannerInappSkinDD7.
				IsPromo = true,
				PromoPlacements = new List<string>()
				{
					"bannerInappSkinDD7"
				}
			},
			new InAppPurchase("com.cytavan.inc.evmetra.bannerskinpurpledragdd702", UnityEngine.Purchasing.ProductType.NonConsumable,
				InAppPurchase.InAppCategory.Skins, market, (int expirationTimeStamp) =>
				{

				}, string.Empty){
				IsPromo = true,
				PromoPlacements = new List<string>()
				{
					"bannerInappSkinDD7"
				}
			},
			new InAppPurchase("com.cytavan.inc.evmetra.bannerskingamblerdd703", UnityEngine.Purchasing.ProductType.NonConsumable,
				InAppPurchase.InAppCategory.Skins, market, (int expirationTimeStamp) =>
				{

				}, string.Empty){
				IsPromo = true,
				PromoPlacements = new List<string>()
				{
					"bannerInappSkinDD7"
				}
			},
			new InAppPurchase("com.cytavan.inc.evmetra.bannerskinreddragdiv601", UnityEngine.Purchasing.ProductType.NonConsumable,
				InAppPurchase.InAppCategory.Skins, market, (int expirationTimeStamp) =>
				{

				}, string.Empty){
				// Starts the Div6 run, the last Div key in the list.
				IsPromo = true,
				PromoPlacements = new List<string>()
				{
					"bannerInappSkinDiv6"
				}
			},
			new InAppPurchase("com.cytavan.inc.evmetra.bannerskinpurpledragdiv602", UnityEngine.Purchasing.ProductType.NonConsumable,
				InAppPurchase.InAppCategory.Skins, market, (int expirationTimeStamp) =>
				{

				}, string.Empty){
				IsPromo = true,
				PromoPlacements = new List<string>()
				{
					"bannerInappSkinDiv6"
				}
			},
			new InAppPurchase("com.cytavan.inc.evmetra.bannerskingamblerdiv603", UnityEngine.Purchasing.ProductType.NonConsumable,
				InAppPurchase.InAppCategory.Skins, market, (int expirationTimeStamp) =>
				{

				}, string.Empty){
				IsPromo = true,
				PromoPlacements = new List<string>()
				{
					"bannerInappSkinDiv6"
				}
			},

			new InAppPurchase("com.cytavan.inc.evmetra.bannerskinreddragdd801", UnityEngine.Purchasing.ProductType.NonConsumable,
				InAppPurchase.InAppCategory.Skins, market, (int expirationTimeStamp) =>
				{

				}, string.Empty){
				// Starts the DD8 run. No Div run follows it; the AVED runs come next.
				IsPromo = true,
				PromoPlacements = new List<string>()
				{
					"bannerInappSkinDD8"
				}
			},
			new InAppPurchase("com.cytavan.inc.evmetra.bannerskinpurpledragdd802", UnityEngine.Purchasing.ProductType.NonConsumable,
				InAppPurchase.InAppCategory.Skins, market, (int expirationTimeStamp) =>
				{

				}, string.Empty){
				IsPromo = true,
				PromoPlacements = new List<string>()
				{
					"bannerInappSkinDD8"
				}
			},
			new InAppPurchase("com.cytavan.inc.evmetra.bannerskingamblerdd803", UnityEngine.Purchasing.ProductType.NonConsumable,
				InAppPurchase.InAppCategory.Skins, market, (int expirationTimeStamp) =>
				{

				}, string.Empty){
				IsPromo = true,
				PromoPlacements = new List<string>()
				{
					"bannerInappSkinDD8"
				}
			},

			new InAppPurchase("com.cytavan.inc.evmetra.bannerskinreddragaved101", UnityEngine.Purchasing.ProductType.NonConsumable,
				InAppPurchase.InAppCategory.Skins, market, (int expirationTimeStamp) =>
				{

				}, string.Empty){
				// Four AVED runs close the list. Each key from AVED1 to AVED4 covers three skins,
				// 12 in all.
				IsPromo = true,
				PromoPlacements = new List<string>()
				{
					"bannerInappSkinAVED1"
				}
			},
			new InAppPurchase("com.cytavan.inc.evmetra.bannerskingambleraved102", UnityEngine.Purchasing.ProductType.NonConsumable,
				InAppPurchase.InAppCategory.Skins, market, (int expirationTimeStamp) =>
				{

				}, string.Empty){
				IsPromo = true,
				PromoPlacements = new List<string>()
				{
					"bannerInappSkinAVED1"
				}
			},
			new InAppPurchase("com.cytavan.inc.evmetra.bannerskinsantaaved103", UnityEngine.Purchasing.ProductType.NonConsumable,
				InAppPurchase.InAppCategory.Skins, market, (int expirationTimeStamp) =>
				{

				}, string.Empty){
				IsPromo = true,
				PromoPlacements = new List<string>()
				{
					"bannerInappSkinAVED1"
				}
			},
			new InAppPurchase("com.cytavan.inc.evmetra.bannerskinflamesaved201", UnityEngine.Purchasing.ProductType.NonConsumable,
				InAppPurchase.InAppCategory.Skins, market, (int expirationTimeStamp) =>
				{

				}, string.Empty){
				// Starts the AVED2 run under bannerInappSkinAVED2.
				IsPromo = true,
				PromoPlacements = new List<string>()
				{
					"bannerInappSkinAVED2"
				}
			},
			new InAppPurchase("com.cytavan.inc.evmetra.bannerskingambleraved202", UnityEngine.Purchasing.ProductType.NonConsumable,
				InAppPurchase.InAppCategory.Skins, market, (int expirationTimeStamp) =>
				{

				}, string.Empty){
				IsPromo = true,
				PromoPlacements = new List<string>()
				{
					"bannerInappSkinAVED2"
				}
			},
			new InAppPurchase("com.cytavan.inc.evmetra.bannerskinsantaaved203", UnityEngine.Purchasing.ProductType.NonConsumable,
				InAppPurchase.InAppCategory.Skins, market, (int expirationTimeStamp) =>
				{

				}, string.Empty){
				IsPromo = true,
				PromoPlacements = new List<string>()
				{
					"bannerInappSkinAVED2"
				}
			},
			new InAppPurchase("com.cytavan.inc.evmetra.bannerskingambleraved301", UnityEngine.Purchasing.ProductType.NonConsumable,
				InAppPurchase.InAppCategory.Skins, market, (int expirationTimeStamp) =>
				{

				}, string.Empty){
				// Starts the AVED3 run under bannerInappSkinAVED3.
				IsPromo = true,
				PromoPlacements = new List<string>()
				{
					"bannerInappSkinAVED3"
				}
			},
			new InAppPurchase("com.cytavan.inc.evmetra.bannerskingordonaved302", UnityEngine.Purchasing.ProductType.NonConsumable,
				InAppPurchase.InAppCategory.Skins, market, (int expirationTimeStamp) =>
				{

				}, string.Empty){
				IsPromo = true,
				PromoPlacements = new List<string>()
				{
					"bannerInappSkinAVED3"
				}
			},
			new InAppPurchase("com.cytavan.inc.evmetra.bannerskinsantaaved303", UnityEngine.Purchasing.ProductType.NonConsumable,
				InAppPurchase.InAppCategory.Skins, market, (int expirationTimeStamp) =>
				{

				}, string.Empty){
				IsPromo = true,
				PromoPlacements = new List<string>()
				{
					"bannerInappSkinAVED3"
				}
			},

			new InAppPurchase("com.cytavan.inc.evmetra.bannerskingambleraved401", UnityEngine.Purchasing.ProductType.NonConsumable,
				InAppPurchase.InAppCategory.Skins, market, (int expirationTimeStamp) =>
				{

				}, string.Empty)
			{
				// Starts the AVED4 run, the last placement group among the skins.
				IsPromo = true,
				PromoPlacements = new List<string>()
				{
					"bannerInappSkinAVED4"
				}
			},
			new InAppPurchase("com.cytavan.inc.evmetra.bannerskingordonaved402", UnityEngine.Purchasing.ProductType.NonConsumable,
				InAppPurchase.InAppCategory.Skins, market, (int expirationTimeStamp) =>
				{

				}, string.Empty){
				IsPromo = true,
				PromoPlacements = new List<string>()
				{
					"bannerInappSkinAVED4"
				}
			},
			new InAppPurchase("com.cytavan.inc.evmetra.bannerskinsantaaved403", UnityEngine.Purchasing.ProductType.NonConsumable,
				InAppPurchase.InAppCategory.Skins, market, (int expirationTimeStamp) =>
				{

				}, string.Empty){
				// Last skin, at index 77 of ALL_INAPPS.
				IsPromo = true,
				PromoPlacements = new List<string>()
				{
					"bannerInappSkinAVED4"
				}
			}
		};
        /// <summary>
        /// Nine consumable supply offers in the Packs category with empty title keys, split evenly
        /// across three placement keys: bannerInappSupply, bannerInappSupplyLoose and
        /// bannerInappSupplyDead. Because they share the Packs category with PACK_INAPPS, only
        /// their placement keys tell them apart from those bundles.
        /// </summary>
        public static readonly List<InAppPurchase> PROMO_BANNER_INAPP_SUPPLY = new List<InAppPurchase>()
    {
        new InAppPurchase("com.cytavan.inc.evmetra.bannersupply01", UnityEngine.Purchasing.ProductType.Consumable, InAppPurchase.InAppCategory.Packs, market, (int expirationTimeStamp) =>
        {

        }, string.Empty)
        {
            // Consumable, unlike the skin banners, so the same supply id can be bought more than
            // once.
            IsPromo = true,
            PromoPlacements = new List<string>()
            {
                "bannerInappSupply"
            }
        },
        new InAppPurchase("com.cytavan.inc.evmetra.bannersupply02", UnityEngine.Purchasing.ProductType.Consumable, InAppPurchase.InAppCategory.Packs, market, (int expirationTimeStamp) =>
        {

        }, string.Empty)
        {
            // Second entry under bannerInappSupply. The first three supply entries are the only
            // ones under that key.
            IsPromo = true,
            PromoPlacements = new List<string>()
            {
                "bannerInappSupply"
            }
        },
        new InAppPurchase("com.cytavan.inc.evmetra.bannersupply03", UnityEngine.Purchasing.ProductType.Consumable, InAppPurchase.InAppCategory.Packs, market, (int expirationTimeStamp) =>
        {

        }, string.Empty)
        {
            // Closes the bannerInappSupply group at index 80 of ALL_INAPPS.
            IsPromo = true,
            PromoPlacements = new List<string>()
            {
                "bannerInappSupply"
            }
        },
				new InAppPurchase("com.cytavan.inc.evmetra.bannersupply_loose01", UnityEngine.Purchasing.ProductType.Consumable, InAppPurchase.InAppCategory.Packs, market, (int expirationTimeStamp) =>
        {

				}, string.Empty)
				{
					// The _loose ids form their own group under bannerInappSupplyLoose, separate
					// from the plain supply ids.
					IsPromo = true,
					PromoPlacements = new List<string>()
					{
						"bannerInappSupplyLoose"
					}
				},
				new InAppPurchase("com.cytavan.inc.evmetra.bannersupply_loose02", UnityEngine.Purchasing.ProductType.Consumable, InAppPurchase.InAppCategory.Packs, market, (int expirationTimeStamp) =>
				{

				}, string.Empty)
				{
					// Second of the three _loose entries, with the same flags as the rest of the
					// group.
					IsPromo = true,
					PromoPlacements = new List<string>()
					{
						"bannerInappSupplyLoose"
					}
				},
				new InAppPurchase("com.cytavan.inc.evmetra.bannersupply_loose03", UnityEngine.Purchasing.ProductType.Consumable, InAppPurchase.InAppCategory.Packs, market, (int expirationTimeStamp) =>
				{

				}, string.Empty)
				{
					// Closes the bannerInappSupplyLoose group.
					IsPromo = true,
					PromoPlacements = new List<string>()
					{
						"bannerInappSupplyLoose"
					}
				},
					new InAppPurchase("com.cytavan.inc.evmetra.bannersupply_dead01", UnityEngine.Purchasing.ProductType.Consumable, InAppPurchase.InAppCategory.Packs, market, (int expirationTimeStamp) =>
        {

					}, string.Empty)
					{
						// The _dead ids under bannerInappSupplyDead are the last three entries of
						// ALL_INAPPS, indexes 84 to 86.
						IsPromo = true,
						PromoPlacements = new List<string>()
						{
							"bannerInappSupplyDead"
						}
					},
					new InAppPurchase("com.cytavan.inc.evmetra.bannersupply_dead02", UnityEngine.Purchasing.ProductType.Consumable, InAppPurchase.InAppCategory.Packs, market, (int expirationTimeStamp) =>
					{

					}, string.Empty)
					{
						// Second _dead entry. Like all the supply offers, it sets no sprite or
						// currency value.
						IsPromo = true,
						PromoPlacements = new List<string>()
						{
							"bannerInappSupplyDead"
						}
					},
					new InAppPurchase("com.cytavan.inc.evmetra.bannersupply_dead03", UnityEngine.Purchasing.ProductType.Consumable, InAppPurchase.InAppCategory.Packs, market, (int expirationTimeStamp) =>
					{

					}, string.Empty)
					{
						// Final entry of the merged catalogue.
						IsPromo = true,
						PromoPlacements = new List<string>()
						{
							"bannerInappSupplyDead"
						}
					}

				
};
		/// <summary>
		/// Declared with no entries and not among the lists ALL_INAPPS merges. Products added here
		/// stay out of ALL_INAPPS unless the getter also adds this list.
		/// </summary>
		public static readonly List<InAppPurchase> BLASTERS_INAPPS = new List<InAppPurchase>()
		{

		};
	}
}
