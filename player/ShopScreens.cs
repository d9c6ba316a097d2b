/*
 * Builds the main scene's shop objects and links each one into the serialized field of the view or
 * controller that expects it, through Inspector.Set. Build walks the store main page, the shop's
 * five pages, the home boosts widget and three popups, and leans on small helpers, each of which
 * creates a child and links it into its owner's field. Card always calls Buy, so each card carries
 * its own buy control under it, and Page links every page controller into the ShopView field named
 * after the page. String values written into texts are localisation keys. Some steps read links
 * set by earlier ones, so their order matters.
 */
using CytaVan.Core;
using CytaVan.UI.Menu.Shop;
using EvmeTra.UI.Menu;
using EvmeTra.UI.Menu.Shop;
using UnityEngine;
using UnityEngine.UI;

namespace PlayerHost
{
    /// <summary>The main scene's shop, as its inspector holds it: the menu's background canvases,
    /// the store's main page (the featured item, the sale carousel), the shop with its pages, the
    /// home boost widget, and in the shop's popups the rows they clone. Each list or card the code
    /// clones has its template (hidden) with its own buy button and the rows it is laid out in; a
    /// text the code names a localisation key for shows that key.</summary>
    public static class ShopScreens
    {
        public static void Build(GameObject root, GameObject hud, GameObject home)
        {
            var store = Inspector.Child(hud, "StoreMainPage", false, typeof(StoreMainPageView), typeof(StoreMainPageController));
            var focus = Inspector.Child(store, "InFocus", true, typeof(InFocusView), typeof(InFocusController));
            // The name and description take no fixed key here; only the title is given one,
            // main_menu_in_focus.
            Inspector.Localized(focus.GetComponent<InFocusView>(), "_name", "_desc");
            Localized(focus.GetComponent<InFocusView>(), "_title", "main_menu_in_focus");
            // The featured item's buy control is built under this hidden unlock button rather than
            // under the card itself.
            var unlock = Inspector.Child(focus, "BtnUnlock", false);
            Inspector.Set(focus.GetComponent<InFocusView>(), "_btnUnlock", unlock);
            Buy(focus.GetComponent<InFocusView>(), "_buyController", unlock);
            var sale = Inspector.Child(store, "MainSale", true, typeof(MainSaleView), typeof(MainSaleController)).GetComponent<MainSaleView>();
            // The sale carousel is laid out in two rows, Row0 and Row1.
            Rows(sale, "_contentRows", 2);
            // Name drops the underscore and "Controller", so "_mainSaleItemController" makes a
            // card child named "mainSaleItem" and links it back into the same field.
            foreach (var template in new[] { "_mainSaleItemController", "_mainCurrencyItemController", "_mainCratesItemController" })
                Inspector.Set(sale, template, Card<MainSaleItemView, MainSaleItemController>(sale, Name(template), "_title", "_desc"));
            // The crates card leads to the shop's crates and has no buy control (a missing link).
            Object.DestroyImmediate(sale.MainCratesItemController.GetComponentInChildren<BuyController>(true).gameObject);
            // These writes go through the crates card that the loop above linked, so they must
            // follow it; the strings are keys.
            sale.MainCratesItemController.View.Title.text = "main_menu_crates";
            sale.MainCratesItemController.View.Desc.text = "preload_hint_003";

            var shop = Inspector.Child(hud, "Shop", false, typeof(ShopView), typeof(ShopController));
            // Page derives the ShopView field from the name: "BlackMarket" becomes
            // "_blackMarketController".
            var market = Page<BlackMarketView, BlackMarketController>(shop, "BlackMarket", 3);
            Inspector.Set(market, "_blackMarketItemController", Card<BlackMarketItemView, BlackMarketItemController>(market, "Item", "_title"));
            // This ads object is created visible and assigned straight to the property, not
            // through Inspector.Set.
            market.BtnFreeUnlock = Inspector.Child(market.gameObject, "BlackMarketAds", true);
            var currency = Page<CurrencyView, CurrencyController>(shop, "Currency", 2);
            // Both currency cards mark only _bonusCount as localised; their titles get fixed keys
            // just below, which needs the cards linked first.
            Inspector.Set(currency, "_currencyItemControllerGold", Card<CurrencyItemView, CurrencyItemController>(currency, "GoldPack", "_bonusCount"));
            Inspector.Set(currency, "_currencyItemControllerCredits", Card<CurrencyItemView, CurrencyItemController>(currency, "CreditsPack", "_bonusCount"));
            Localized(currency.CurrencyItemControllerGold.View, "_title", "GOLD");
            Localized(currency.CurrencyItemControllerCredits.View, "_title", "CREDITS");
            // AdFree stays visible and holds its own buy control under itself, since it is not
            // made through Card.
            var free = Inspector.Child(currency.gameObject, "AdFree", true, typeof(AdFreeView), typeof(AdFreeController));
            Buy(free.GetComponent<AdFreeView>(), "_buyController", free);
            var boosts = Page<BoostsView, BoostsController>(shop, "Boosts", 3);
            foreach (var template in new[] { "_boostsItemPack", "_boostsItemExp", "_boostsItemDmg" })
                Inspector.Set(boosts, template, Card<BoostsItemView, BoostsItemController>(boosts, Name(template), "_title", "_titleDisable"));
            var crates = Page<CratesView, CratesController>(shop, "Crates", 2);
            foreach (var template in new[] { "_crateItemController", "_crateItemComingSoonController", "_crateFreeItemController" })
            {
                var card = Card<CrateItemView, CrateItemController>(crates, Name(template), "_title", "_description");
                // Each crate card gets four hidden type slots, Type0 to Type3, collected in that
                // order into the view's _itemTypes list.
                var types = new System.Collections.Generic.List<CrateItemTypeController>();
                for (int i = 0; i < 4; i++)
                {
                    var type = Inspector.Child(card.gameObject, "Type" + i, false, typeof(CrateItemTypeView), typeof(CrateItemTypeController));
                    Inspector.Localized(type.GetComponent<CrateItemTypeView>(), "_description");
                    types.Add(type.GetComponent<CrateItemTypeController>());
                }
                Inspector.Set(card.View, "_itemTypes", types);
                // Unlocked, the card shows its buy control; locked, the countdown in its place.
                var locked = Inspector.Child(card.gameObject, "Locked", false);
                // This reads the buy control that Card already built for the card, so it depends
                // on Card having run Buy; the hidden Locked object is what replaces it.
                Inspector.Set(card.View, "_enableObj", card.View.BuyController.gameObject);
                Inspector.Set(card.View, "_disableObj", locked);
                Inspector.Set(card.View, "_timer", Inspector.Child(locked, "timer", true, typeof(Text)).GetComponent<Text>());
                Inspector.Set(crates, template, card);
            }
            // The free crate card gets fixed keys for its title and description.
            crates.CrateFreeItemController.View.Title.text = "crate_free";
            crates.CrateFreeItemController.View.Description.text = "crate_free_desc";
            // The packs page has one row; both of its cards share the same view and controller
            // types.
            var packs = Page<PacksView, PacksController>(shop, "Packs", 1);
            Inspector.Set(packs, "_packsItemController", Card<PacksItemView, PacksItemController>(packs, "Pack", "_title", "_desc"));
            Inspector.Set(packs, "_packsItemCurrencyController", Card<PacksItemView, PacksItemController>(packs, "CurrencyPack", "_title", "_desc"));

            var widget = Inspector.Child(home, "BoostsMain", true, typeof(BoostsMainView), typeof(BoostsMainController));
            // A tap on the home widget's button calls the controller's OnMoveToBoosts directly.
            Inspector.Child(widget, "MoveToBoosts", true, typeof(Button)).GetComponent<Button>().onClick.AddListener(widget.GetComponent<BoostsMainController>().OnMoveToBoosts);

            // Each popup is looked up by its view type's name under root's Popups, so those
            // objects must already exist; a missing one makes Find return null and the
            // GetComponent call throw.
            var popups = root.transform.Find("Popups");
            var notEnough = popups.Find(typeof(PopupNotEnoughCurrencyView).Name).GetComponent<PopupNotEnoughCurrencyView>();
            Rows(notEnough, "_contentRows", 1);
            Localized(notEnough, "_textTitle", "title_not_enough_currency");
            Localized(notEnough, "_textCurrency", "title_you_need");
            // A single Offer card fills all three fields, so they all point at the same
            // controller.
            var offer = Card<NotEnoughCurrencyItemView, NotEnoughCurrencyItemController>(notEnough, "Offer");
            foreach (var template in new[] { "_itemController", "_itemGoldController", "_itemCretidsController" })
                Inspector.Set(notEnough, template, offer);
            var info = popups.Find(typeof(PopupPackInfoView).Name).GetComponent<PopupPackInfoView>();
            Inspector.Localized(info, "_title", "_desc");
            // The pack info row starts hidden and holds one layout per kind of item, each hidden
            // until shown.
            var row = Inspector.Child(info.gameObject, "Row", false, typeof(PopupPackInfoItemView), typeof(PopupPackInfoItemController)).GetComponent<PopupPackInfoItemView>();
            foreach (var layout in new[] { "ItemKillsignData", "ItemEquipmentData", "ItemSkinData" }) Layout(row, layout);
            Inspector.Set(info, "_itemController", row.GetComponent<PopupPackInfoItemController>());
            var reward = popups.Find(typeof(PopupYourRewardView).Name).GetComponent<PopupYourRewardView>();
            Localized(reward, "defaultTitle", "title_your_reward");
            // The tournament skins title is linked but hidden, while defaultTitle stays visible.
            Localized(reward, "tournamentSkinTitle", "tournament_skins").gameObject.SetActive(false);
            var item = Inspector.Child(reward.gameObject, "Reward", false, typeof(RewardItemView), typeof(RewardItemController)).GetComponent<RewardItemView>();
            foreach (var layout in new[] { "RewardItemCurrency", "RewardItemConsumables", "RewardItemGrenadesAndMedikits", "RewardItemKillsign", "RewardItemEquipment", "RewardItemSkin" })
                Layout(item, layout);
            Inspector.Set(reward, "_rewardItemController", item.GetComponent<RewardItemController>());
        }

        /// <summary>A page of the shop, hidden until its tab opens it, laid out in its rows.</summary>
        private static TView Page<TView, TController>(GameObject shop, string name, int rows) where TView : Component
        {
            // A page starts hidden and is laid out in the given number of rows.
            var page = Inspector.Child(shop, name, false, typeof(TView), typeof(TController)).GetComponent<TView>();
            Rows(page, "_contentRows", rows);
            // Only the first letter is lowered: "Crates" gives "_cratesController", "Packs" gives
            // "_packsController".
            Inspector.Set(shop.GetComponent<ShopView>(), "_" + char.ToLowerInvariant(name[0]) + name.Substring(1) + "Controller", page.GetComponent<TController>());
            return page;
        }

        /// <summary>A card the code clones (hidden), with its own buy button.</summary>
        private static TController Card<TView, TController>(Component parent, string name, params string[] localized) where TView : Component where TController : Component
        {
            var card = Inspector.Child(parent.gameObject, name, false, typeof(TView), typeof(TController));
            // The localised names are passed on as they stand; with none given, the call receives
            // an empty list.
            Inspector.Localized(card.GetComponent<TView>(), localized);
            Buy(card.GetComponent<TView>(), "_buyController", card);
            return card.GetComponent<TController>();
        }

        /// <summary>A buy control: a state object for each way of paying and each state of the
        /// purchase, each showing its count, and the button that buys.</summary>
        private static void Buy(Component owner, string field, GameObject parent)
        {
            // The buy object is visible, while each of its state children below starts hidden.
            var buy = Inspector.Child(parent, "Buy", true, typeof(BuyView), typeof(BuyController));
            var view = buy.GetComponent<BuyView>();
            // Each state name becomes a field, for example "Free" links the child Free into
            // _btnFree.
            foreach (var state in new[] { "Currency", "Premium", "Real", "Free", "Bought", "Disable", "Enable", "Pending" })
                Inspector.Set(view, "_btn" + state, Inspector.Child(buy, state, false, typeof(BuyButton)).GetComponent<BuyButton>());
            Inspector.Set(view, "_btnTime", Inspector.Child(buy, "Time", false, typeof(TimeButton)).GetComponent<TimeButton>());
            // BtnFree is read back from the view, so this has to follow the loop that linked
            // _btnFree; its Count text shows title_free.
            Localized(view.BtnFree, "Count", "title_free");
            // The buy button is assigned straight to the view's property, not through
            // Inspector.Set.
            view.Button = Inspector.Child(buy, "BuyBtnBuy", true, typeof(Button)).GetComponent<Button>();
            Inspector.Set(owner, field, buy.GetComponent<BuyController>());
        }

        /// <summary>A text the scene shows in the owner's field, with the localisation key it was given.</summary>
        private static Text Localized(Component owner, string field, string key)
        {
            // The child is named after the field without its leading underscores, so "_title"
            // makes a text named "title" holding the key.
            var text = MenuScreens.Localized(owner.gameObject, field.TrimStart('_'), key);
            Inspector.Set(owner, field, text);
            return text;
        }

        /// <summary>
        /// "_crateFreeItemController" gives "crateFreeItem"; every "Controller" in the rest of the
        /// name is removed, not only a trailing one.
        /// </summary>
        private static string Name(string field) { return field.Substring(1).Replace("Controller", ""); }

        /// <summary>The rows a list is laid out in.</summary>
        private static void Rows(Component owner, string field, int count)
        {
            var rows = Inspector.Child(owner.gameObject, "Rows", true, typeof(ContentRows)).GetComponent<ContentRows>();
            // The Rows array is replaced each time, with count children Row0 to Row(count-1); a
            // count of zero leaves it empty.
            rows.Rows = new GameObject[count];
            for (int i = 0; i < count; i++) rows.Rows[i] = Inspector.Child(rows.gameObject, "Row" + i, true);
            Inspector.Set(owner, field, rows);
        }

        /// <summary>One of a reward row's layouts (hidden until the row shows it).</summary>
        private static void Layout(Component owner, string field)
        {
            // Each layout is hidden and carries its Title, UniverseName and Description texts as
            // localised fields.
            var data = Inspector.Child(owner.gameObject, field, false, typeof(RewardItemData)).GetComponent<RewardItemData>();
            Inspector.Localized(data, "Title", "UniverseName", "Description");
            Inspector.Set(owner, field, data);
        }
    }
}
