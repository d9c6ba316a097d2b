/*
 * Drives the game's shop screens end to end through text commands ("click", "wait") on a Game,
 * then checks the result in two places: the back end's balances, inventory and call log, and the
 * screen dump the Part helper slices by indentation. Menu builds a fresh signed-in account with a
 * given gold and credit balance, and each test disposes its Game through using. Shared state is
 * Backend.Current for the account, PlayerPrefs for local flags, and Engine for scene queries,
 * stepping, logs and exceptions. Purchases, ad rewards, cooldowns, refreshes and refusals are each
 * checked against exact balances derived from the default 50 gold and 500 credits.
 */
using System;
using System.Linq;
using CytaVan.Common.UI;
using CytaVan.UI.Menu.Shop;
using EvmeTra.UI.Menu.Shop;
using PlayFab.ClientModels;
using PlayFab.StandIn;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.StandIn;
using Xunit;

namespace EvmeTra.Tests
{
    /// <summary>The shop (store page, tabs, currency, packs, crates, boosts, black market, free
    /// offers, the buy flow and its popups), in-app purchases with the back-end's receipt check,
    /// the promo banners and rewarded videos.</summary>
    public class ShopTests
    {
        // ---------------------------------------------------------------- helpers

        /// <summary>A player who signed in before (consent read, tutorial done) with the balance,
        /// at the main menu.</summary>
        private static Game Menu(int gold = 50, int credits = 500, Action before = null)
        {
            // Everything the launch needs is set inside the callback handed to Game, and the
            // optional before callback runs last, so a test can add grants or prefs on top of the
            // default account.
            var g = new Game(() =>
            {
                PlayerPrefs.SetInt("TutorialComplete", 1);
                PlayerPrefs.SetInt("DAndDGDPRIsRead", 1);
                // Tests' own before callbacks reach this same account through
                // Backend.Accounts.Last(), since it is the one just added.
                var a = Backend.AddAccount("Falcon");
                // The account gets a Google login entry; the helpers below read balances from
                // Backend.Current, which the tests expect to be this account once the launch has
                // signed in.
                a.Logins["Google"] = "standin-server-auth-code-1";
                // Progress is stored as a JSON string in user data, here level 1 with training
                // completed.
                a.Data["Progress"] = new UserDataRecord { Value = "{\"CurrentLevel\":1,\"TrainingCompleted\":true}" };
                // The default 50 gold and 500 credits are the base of every worked balance below,
                // for example 50 + 400 = 450 after a gold pack.
                a.Currencies["GD"] = gold;
                a.Currencies["CS"] = credits;
                if (before != null) before();
            });
            // Ten seconds of game time let the launch reach the main menu before the test acts;
            // the crate test waits the same after each Relaunch.
            g.Do("wait 10");
            return g;
        }

        /// <summary>The shop opened from the menu on one of its tabs.</summary>
        private static void Tab(Game g, string tab)
        {
            // The store is not opened first here, so the shop is reached straight from the menu's
            // BtnShop button and then switched to the named tab.
            g.Do("click BtnShop");
            g.Do("click ShopBtn" + tab);
            // One second lets the tab's cards appear before asserts read the screen.
            g.Do("wait 1");
        }

        /// <summary>
        /// Gold and Credits read the live back-end balance, not the HUD, so a balance assert checks
        /// what the server holds; HUD text such as goldsText is asserted separately.
        /// </summary>
        private static int Gold { get { return Backend.Current.Currencies["GD"]; } }

        private static int Credits { get { return Backend.Current.Currencies["CS"]; } }

        /// <summary>
        /// Owns is true when any inventory entry has that ItemId, whatever its count or instance
        /// id.
        /// </summary>
        private static bool Owns(string itemId) { return Backend.Current.Inventory.Any(i => i.ItemId == itemId); }

        /// <summary>
        /// The popup is fetched from the registry, and tests wait on its gameObject.activeSelf to
        /// know when it is showing.
        /// </summary>
        private static T Popup<T>() where T : PopupView { return PopupManager.Instance.GetRegisteredPopup<T>(); }

        /// <summary>The screen's lines under the (nth) active object of that name (the object's
        /// own line first), as one text.</summary>
        private static string Part(Game g, string name, int nth = 1)
        {
            var lines = g.Screen().Split('\n');
            int at = -1;
            // Each search resumes one line past the previous hit, so nth = 2 finds the second line
            // whose trimmed text starts with name; the match is a prefix test, so "Item(Clone)"
            // also matches longer names that begin the same way.
            for (int i = 0; i < nth; i++) at = Array.FindIndex(lines, at + 1, l => l.TrimStart().StartsWith(name, StringComparison.Ordinal));
            // FindIndex gives -1 on no match, and the empty string returned here is what tests
            // compare against to assert that a view is gone.
            if (at < 0) return string.Empty;
            // Indent is the count of leading whitespace characters on the matched line.
            int indent = lines[at].Length - lines[at].TrimStart().Length;
            // TakeWhile keeps the matched line and the lines after it that are strictly deeper;
            // with indents 4, 6, 6, 4 it takes three lines and stops at the sibling.
            var part = lines.Skip(at).TakeWhile((l, i) => i == 0 || l.Length - l.TrimStart().Length > indent);
            return string.Join("\n", part);
        }

        // ---------------------------------------------------------------- shop shell, tabs, store page

        [Fact]
        public void StoreAndShopOpenFromTheMenuAndShowOnePageAtATime()
        {
            using (var g = Menu())
            {
                g.Do("click BtnStore");
                var store = Part(g, "StoreMainPage");
                Assert.Contains("title \"In focus\"", Part(g, "InFocus"));
                Assert.Contains("MainSale", store);
                // While the store page is open, the menu HUD has no Home entry; it returns once
                // the store is closed.
                Assert.DoesNotContain("Home", Part(g, "MenuHUD"));
                g.Do("click StoreMainPage/BtnCrates");
                Assert.Contains("Weapon crate", Part(g, "Crates"));
                // Opening the crates hides the store page, and later switching to packs hides the
                // crates, so only one page shows at a time.
                Assert.Equal(string.Empty, Part(g, "StoreMainPage"));
                g.Do("click ShopBtnPacks");
                Assert.Equal(string.Empty, Part(g, "Crates"));
                Assert.Contains("Free pack", Part(g, "Packs"));
                g.Do("click ShopBtnBack");
                Assert.Contains("InFocus", Part(g, "StoreMainPage"));
                // The shop's back button leads to the store main page rather than the menu, and
                // the shop is gone from the screen.
                Assert.Equal(string.Empty, Part(g, "Shop"));
                g.Do("click StoreMainPage/BtnBack");
                Assert.Contains("Home", Part(g, "MenuHUD"));
                // No exception may be recorded anywhere during the navigation.
                Assert.Empty(Engine.Exceptions);
            }
        }

        // ---------------------------------------------------------------- currency packs, in-app purchases

        [Fact]
        public void AGoldPackBoughtWithRealMoneyEndsInTheStoresRefusal()
        {
            using (var g = Menu())
            {
                Tab(g, "Currency");
                // The first gold pack gives 400 gold for $0.99.
                Assert.Contains("count \"400\"", Part(g, "GoldPack(Clone)"));
                Assert.Contains("Count \"$0.99\"", Part(g, "GoldPack(Clone)"));
                // No purchase has been approved, so the store declines it.
                g.Do("click Row0/GoldPack(Clone)/Buy/BuyBtnBuy");
                g.Do("wait 1");
                Assert.Contains("Unable to finish Your purchase", g.Screen());
                // The error popup carries the store's decline reason.
                Assert.Contains("PaymentDeclined", g.Screen());
                Assert.Equal(50, Gold);
                // A declined purchase has no receipt, so the back end is never asked to validate
                // one and the balance stays at 50.
                Assert.DoesNotContain(Backend.Calls, c => c.Api == "ValidateGooglePlayPurchase");
                // After the failure the card's buy button is back in its real-money state.
                Assert.Contains("Real", Part(g, "GoldPack(Clone)"));
            }
        }

        [Fact]
        public void APaidPurchaseIsGrantedOnceTheBackEndValidatesItsReceipt()
        {
            using (var g = Menu())
            {
                Tab(g, "Currency");
                // Approval covers only the next purchase, which is why the second purchase below
                // approves again.
                StandInStore.ApproveNextPurchase();
                g.Do("click Row0/GoldPack(Clone)/Buy/BuyBtnBuy");
                g.Do("wait 1");
                // While the receipt is checked the card shows Pending, yet after one second the
                // back end has already credited 50 + 400 = 450.
                Assert.Contains("Pending", Part(g, "GoldPack(Clone)"));
                Assert.Contains(Backend.Calls, c => c.Api == "ValidateGooglePlayPurchase");
                Assert.Equal(450, Gold);
                // Six more seconds bring up the reward popup showing the 400 gold, and the HUD
                // shows the new 450.
                g.Do("wait 6");
                Assert.Contains("count \"400\"", Part(g, "PopupYourRewardView"));
                Assert.Contains("goldsText \"450\"", g.Screen());
                Assert.Contains("Real", Part(g, "GoldPack(Clone)"));
                // Exactly one transaction has been confirmed with the store.
                Assert.Single(StandInStore.Confirmed);

                // A receipt the back-end refuses is closed with the store and grants nothing.
                g.Do("click PopupYourRewardView/Hide");
                // The next receipt check is made to fail with InvalidReceipt.
                Backend.FailNext("ValidateGooglePlayPurchase", PlayFab.PlayFabErrorCode.InvalidReceipt);
                StandInStore.ApproveNextPurchase();
                g.Do("click Row0/GoldPack(Clone)/Buy/BuyBtnBuy");
                g.Do("wait 7");
                Assert.Equal(450, Gold);
                // The refused purchase is still confirmed with the store, bringing the count to 2,
                // while gold stays 450 and no reward popup appears.
                Assert.Equal(2, StandInStore.Confirmed.Count);
                Assert.Equal(string.Empty, Part(g, "PopupYourRewardView"));
            }
        }

        [Fact]
        public void WatchingAVideoOnTheCurrencyPageGivesFreeCredits()
        {
            using (var g = Menu())
            {
                Tab(g, "Currency");
                g.Do("click WatchVideoForFreeCredits");
                g.Do("wait 3");
                // One video on the currency page gives 75 credits: 500 + 75 = 575, shown both in
                // the reward popup and on the HUD.
                Assert.Equal(575, Credits);
                Assert.Contains("count \"75\"", Part(g, "PopupYourRewardView"));
                Assert.Contains("creditsText \"575\"", g.Screen());
                // Audio volume is back at 1 after the video.
                Assert.Equal(1f, AudioListener.volume);
            }
        }

        [Fact]
        public void CurrencyCardsShowTheBonusTheCatalogsCustomDataAsksFor()
        {
            using (var g = Menu())
            {
                Tab(g, "Currency");
                // Only the credits pack shows a bonus line; the gold pack has none at all.
                Assert.Contains("bonusCount \"+99 gold free\"", Part(g, "CreditsPack(Clone)"));
                Assert.DoesNotContain("bonusCount", Part(g, "GoldPack(Clone)"));
                Assert.Contains("title \"Gold\"", Part(g, "GoldPack(Clone)"));
                Assert.Contains("title \"Credits\"", Part(g, "CreditsPack(Clone)"));
            }
        }

        // ---------------------------------------------------------------- packs, pack info, sale carousel

        [Fact]
        public void AFreePackIsClaimedOnceAndLeavesTheList()
        {
            using (var g = Menu())
            {
                g.Do("click BtnStore");
                g.Do("click StoreMainPage/BtnPacks");
                // The buy button picked here is the free pack's, since it is that pack which
                // leaves the list afterwards.
                g.Do("click CurrencyPack(Clone)/Buy/BuyBtnBuy#2");
                g.Do("wait 3");
                // The free pack pays 10 gold and 100 credits: 50 + 10 = 60 and 500 + 100 = 600,
                // plus the kill sign item.
                Assert.Equal(60, Gold);
                Assert.Equal(600, Credits);
                Assert.True(Owns("image_killsign_01"));
                Assert.Contains("count \"100\"", Part(g, "PopupYourRewardView"));
                Assert.Contains("Title \"Veteran kill sign\"", Part(g, "PopupYourRewardView"));
                Assert.Contains("defaultTitle \"Your reward\"", Part(g, "PopupYourRewardView"));
                // The reward popup uses its default title, not the tournament skin title.
                Assert.DoesNotContain("tournamentSkinTitle", Part(g, "PopupYourRewardView"));
                Assert.DoesNotContain("Free pack", Part(g, "Packs"));
                g.Do("click ShopBtnCrates");
                // The pack stays gone after a tab switch rebuilds the list, and the paid currency
                // pack is still offered.
                g.Do("click ShopBtnPacks");
                Assert.DoesNotContain("Free pack", Part(g, "Packs"));
                Assert.Contains("Currency pack", Part(g, "Packs"));
                // The store's carousel has dropped the claimed pack: it is nowhere to tap again.
                g.Do("click PopupYourRewardView/Hide");
                g.Do("click ShopBtnBack");
                // The store page's carousel no longer offers the claimed pack anywhere.
                Assert.DoesNotContain("Free pack", g.Screen());
            }
        }

        [Fact]
        public void PackInfoListsThePacksContentsAndBuysIt()
        {
            using (var g = Menu())
            {
                Tab(g, "Packs");
                g.Do("click ShowInfo");
                // The info popup lists the pack's title, price and its three rewards.
                var info = Part(g, "PopupPackInfoView");
                Assert.Contains("title \"Currency pack\"", info);
                Assert.Contains("price \"$0.99\"", info);
                Assert.Contains("Title \"Golden skin\"", info);
                Assert.Contains("Title \"Gold\"", info);
                Assert.Contains("Title \"Credits\"", info);
                g.Do("click PopupPackInfoView/Buy");
                g.Do("wait 1");
                // Buying from the info popup closes it and runs the real-money purchase, which is
                // declined with no approval, so gold stays 50.
                Assert.Equal(string.Empty, Part(g, "PopupPackInfoView"));
                Assert.Contains("Unable to finish Your purchase", g.Screen());
                Assert.Equal(50, Gold);
            }
        }

        [Fact]
        public void SaleCarouselTurnsItsPagesAndOffersEachPack()
        {
            using (var g = Menu())
            {
                g.Do("click BtnStore");
                g.Do("wait 1");
                var snap = Engine.FindAll<UnityEngine.UI.Extensions.HorizontalScrollSnap>().Single();
                // The store page's carousel starts with three pages.
                Assert.Equal(3, snap.NumPages);
                g.Do("click MainSale/ShowInfo");
                Assert.Contains("title \"Currency pack\"", Part(g, "PopupPackInfoView"));
                g.Do("click PopupPackInfoView/Hide");
                g.Do("wait 3");
                // After the info popup is closed and three seconds pass, the carousel sits on page
                // 1.
                Assert.Equal(1, snap.CurrentPage);
                g.Do("click MainSale/Item");
                g.Do("wait 3");
                // Tapping the item on that page claims the free pack: 50 + 10 = 60 gold, and the
                // carousel drops to two pages.
                Assert.Equal(60, Gold);
                Assert.Equal(2, snap.NumPages);
                // The last page, the crates card, leads to the shop's crates, by its info or by a tap.
                Assert.Matches("title \"Crates\"\\s+desc \"Open crates to find skins, blueprints and kits.\"", Part(g, "mainCratesItem(Clone)"));
                g.Do("click MainSale/ShowInfo");
                Assert.Contains("Weapon crate", Part(g, "Crates"));
                g.Do("click ShopBtnBack");
                g.Do("click MainSale/Item");
                Assert.Contains("Weapon crate", Part(g, "Crates"));
            }
        }

        // ---------------------------------------------------------------- crates

        [Fact]
        public void CratesArePaidInGoldAndTheFreeCrateOpensByVideoThenLocks()
        {
            using (var g = Menu())
            {
                Tab(g, "Crates");
                // The regex wants the title followed by the description, then "Free" anywhere
                // later in the card; [\s\S]* spans line breaks.
                Assert.Matches("title \"Supply crate\"\\s+description \"A free crate with credits and parts.\"[\\s\\S]*Count \"Free\"", Part(g, "crateFreeItem"));
                g.Do("click crateItem(Clone)/Buy/BuyBtnBuy");
                g.Do("wait 3");
                // The gold crate's price leaves either 5 or 10 of the 50 gold, and either is
                // accepted.
                Assert.Contains(Gold, new[] { 5, 10 });
                Assert.Contains("Title \"Weapon kits\"", Part(g, "PopupYourRewardView"));
                g.Do("click PopupYourRewardView/Hide");
                g.Do("click crateFreeItem/Buy/BuyBtnBuy");
                g.Do("wait 4");
                // The free crate, opened by a video, pays 50 credits: 500 + 50 = 550, and the
                // crate itself lands in the inventory.
                Assert.Equal(550, Credits);
                Assert.True(Owns("Crate_free_1"));
                // The timer reads 11:59:5x, a twelve-hour lockout only seconds old.
                Assert.Contains("timer \"11:59:5", Part(g, "crateFreeItem"));
                // Locked, no tap on the card claims again, in this launch or the next.
                for (int i = 0; i < 2; i++)
                {
                    g.Do("click PopupYourRewardView/Hide");
                    g.Do("click crateFreeItem/Buy/BuyBtnBuy");
                    g.Do("click crateFreeItem/BuyBtn");
                    g.Do("wait 4");
                    Assert.Equal(550, Credits);
                }
                // After a relaunch the card has no buy button at all and the lockout timer is
                // still running, so the lockout outlives the launch.
                g.Relaunch();
                g.Do("wait 10");
                Tab(g, "Crates");
                Assert.DoesNotContain("BuyBtnBuy", Part(g, "crateFreeItem"));
                Assert.Contains("timer \"11:59:", Part(g, "crateFreeItem"));
                // Once the lockout is over it opens again.
                g.Relaunch(() => Backend.ClockOffset = TimeSpan.FromHours(13));
                g.Do("wait 10");
                Tab(g, "Crates");
                g.Do("click crateFreeItem/Buy/BuyBtnBuy");
                g.Do("wait 4");
                Assert.Equal(600, Credits);
            }
        }

        // ---------------------------------------------------------------- boosts

        [Fact]
        public void ABoostBoughtWithRealMoneyRunsOnItsCardAndTheHomeWidget()
        {
            using (var g = Menu())
            {
                Tab(g, "Boosts");
                // The first tap has no approval and fails; the card returns to its real-money
                // state.
                g.Do("click boostsItemExp(Clone)/Buy/BuyBtnBuy");
                g.Do("wait 1");
                Assert.Contains("Unable to finish Your purchase", g.Screen());
                Assert.Contains("Real", Part(g, "boostsItemExp(Clone)"));
                StandInStore.ApproveNextPurchase();
                g.Do("click boostsItemExp(Clone)/Buy/BuyBtnBuy");
                // The approved purchase, given fourteen seconds, grants the double XP boost item.
                g.Do("wait 14");
                Assert.True(Owns("com.cytavan.inc.evmetra.doublexp01"));
                // The card now counts down from 23:59, a 24-hour boost, while the damage boost
                // card still offers a purchase.
                Assert.Contains("Count \"23:59:", Part(g, "boostsItemExp(Clone)"));
                Assert.Contains("Real", Part(g, "boostsItemDmg(Clone)"));
                g.Do("click ShopBtnBack");
                g.Do("click StoreMainPage/BtnBack");
                var widget = Engine.FindAll<BoostsMainView>().Single();
                // The home screen's boost widget switches to its active view.
                Assert.True(widget.Active.activeSelf && !widget.Inactive.activeSelf);
                // The widget's fill is between 0.99 and 1 for a boost only seconds into its run.
                Assert.InRange(widget.Progress.fillAmount, 0.99f, 1f);
                // The widget's button opens the shop's boosts tab with the running boost's card.
                g.Do("click MoveToBoosts");
                Assert.Contains("boostsItemExp(Clone)", Part(g, "Boosts"));
            }
        }

        // ---------------------------------------------------------------- black market, not enough currency

        [Fact]
        public void BlackMarketSellsItsOffersAndRefreshesForGold()
        {
            using (var g = Menu(gold: 300, before: () =>
            {
                // An item the catalog no longer lists, held before the market's container.
                Backend.Accounts.Last().Inventory.Add(new ItemInstance { ItemId = "retired_item", ItemClass = "Weapon", ItemInstanceId = "00000000000000AA" });
                Backend.Grant(Backend.Accounts.Last(), "bm_container_1", 1, false);
            }))
            {
                Tab(g, "BlackMarket");
                // The market uses the container already held, so no new one is asked for from
                // cloud script.
                Assert.DoesNotContain(Backend.Calls, c => c.ToString() == "ExecuteCloudScript/blackMarketAddNew");
                var market = Part(g, "BlackMarket");
                Assert.Contains("title \"Combat shotgun\"", market);
                Assert.Contains("Count \"300\"", market);
                Assert.Contains("TimeTextRemain \"23:59:", market);
                // The free item's video pays that item alone: no paid refresh.
                g.Do("click Row0/Item(Clone)/Buy/BuyBtnBuy#1");
                g.Do("wait 3");
                Assert.DoesNotContain(Backend.Calls, c => c.Api == "PurchaseItem");
                Assert.Contains("title \"Combat shotgun\"", Part(g, "BlackMarket"));
                Assert.Contains("Title \"Heavy armor\"", Part(g, "PopupYourRewardView"));
                g.Do("click PopupYourRewardView/Hide");
                g.Do("click Row0/Item(Clone)/Buy/BuyBtnBuy#2");
                g.Do("wait 3");
                // The second offer, the shotgun, costs 300 credits: 500 - 300 = 200, and its buy
                // button is then switched off.
                Assert.Equal(200, Credits);
                Assert.True(Owns("evmeTra_weapon_2"));
                Assert.Contains("BuyBtnBuy [button, off]", Part(g, "Item(Clone)", 2));
                Assert.Contains("Title \"Combat shotgun\"", Part(g, "PopupYourRewardView"));
                g.Do("click PopupYourRewardView/Hide");
                // The balance is taken before refreshing, so the refresh's cost is checked as a
                // difference.
                int gold = Gold;
                g.Do("click BlackMarketRefresh");
                g.Do("wait 2");
                // A paid refresh costs 100 gold and brings a new offer, the double-barrel shotgun.
                Assert.Equal(gold - 100, Gold);
                Assert.Contains("title \"Double-barrel shotgun\"", Part(g, "BlackMarket"));
                // The refresh's video refreshes for free and grants no item.
                g.Do("click BlackMarketAds");
                g.Do("wait 2");
                // The video refresh costs nothing and grants no item, so exactly two addItem calls
                // remain, one for each item taken.
                Assert.Equal(gold - 100, Gold);
                Assert.Contains("title \"Combat shotgun\"", Part(g, "BlackMarket"));
                Assert.Equal(2, Backend.Calls.Count(c => c.ToString() == "ExecuteCloudScript/addItem"));
                // The free refresh sets a future time in the player's progress, and until then the
                // video button is hidden.
                Assert.True(CytaVan.Common.Utils.PlayFab.PlayFabManager.Instance.PlayerSettings.Progress.FreeBMRefreshTime > DateTime.Now);
                Assert.DoesNotContain("BlackMarketAds", Part(g, "BlackMarket"));
                g.Do("click BlackMarketRefresh");
                g.Do("wait 2");
                // The next refresh is paid again, another 100 gold.
                Assert.Equal(gold - 200, Gold);
            }
        }

        [Fact]
        public void ABuyTheServerRefusesIsNotShownAsBought()
        {
            using (var g = Menu(gold: 125, before: () => Backend.Grant(Backend.Accounts.Last(), "bm_container_2", 1, false)))
            {
                Tab(g, "BlackMarket");
                // Two quick taps: the medkits leave too little gold for the weapon.
                g.Do("click Row0/Item(Clone)/Buy/BuyBtnBuy#3");
                g.Do("click Row0/Item(Clone)/Buy/BuyBtnBuy#2");
                g.Do("wait 3");
                // Only the medkits are paid, 125 - 10 = 115; the weapon is refused, the error
                // shows, and its card returns to its premium-price state.
                Assert.Equal(115, Gold);
                Assert.False(Owns("evmeTra_weapon_38"));
                Assert.Contains("Add new item fail", g.Screen());
                Assert.Contains("Premium", Part(g, "Item(Clone)", 2));
                var reward = Part(g, "PopupYourRewardView");
                Assert.Contains("Title \"Medkit pack\"", reward);
                Assert.Contains("count \"5\"", reward);
                // The reward popup lists only the five medkits, nothing for the refused weapon.
                Assert.DoesNotContain("Double-barrel shotgun", reward);
            }
        }

        [Fact]
        public void TheBlackMarketsFreeBlueprintIsGivenForAVideoAndCostsNothing()
        {
            using (var g = Menu(before: () => Backend.Grant(Backend.Accounts.Last(), "bm_container_1", 1, false)))
            {
                Tab(g, "BlackMarket");
                Assert.Contains("title \"Heavy armor\"", Part(g, "Item(Clone)"));
                g.Do("click Row0/Item(Clone)/Buy/BuyBtnBuy");
                g.Do("wait 3");
                // The blueprint is given for a video, so gold stays at 50.
                Assert.Equal(50, Gold);
                // The blueprint is recorded in the Items user data JSON under its item ID with a
                // count of 1, and its buy button is then off.
                Assert.Contains("\"BodyArmor::ash_heavy\":{\"ItemID\":\"BodyArmor::ash_heavy\",\"Blueprints\":1}", Backend.Current.Data["Items"].Value);
                Assert.Contains("BuyBtnBuy [button, off]", Part(g, "Item(Clone)"));
            }
        }

        [Fact]
        public void NotEnoughCurrencyOffersTheSmallestPacksThatCoverTheShortfall()
        {
            using (var g = Menu(gold: 30))
            {
                g.Do("click BtnStore");
                g.Do("click StoreMainPage/BtnBuy");
                var offer = Part(g, "PopupNotEnoughCurrencyView");
                // With 30 gold, buying the featured item shows a shortfall of 10, which matches
                // its price of 40 (shown in the featured-skin test) less the 30 held.
                Assert.Contains("textPrice \"10\"", offer);
                Assert.Contains("count \"400\"", offer);
                Assert.Contains("count \"1000\"", offer);
                // The gold variant offers the 400 and 1000 packs but not the 2000 one, and shows
                // no bonus.
                Assert.DoesNotContain("count \"2000\"", offer);
                Assert.DoesNotContain("bonus", offer);
                Assert.Contains("textTitle \"Not enough currency\"", offer);
                Assert.Contains("textCurrency \"You need\"", offer);
                Assert.Equal(30, Gold);
                g.Do("click PopupNotEnoughCurrencyView/BtnBack");
                // The credits button opens the same popup for credits, with the 2000 and 5000
                // packs and the catalog's bonus line.
                g.Do("click BtnAddCredits");
                offer = Part(g, "PopupNotEnoughCurrencyView");
                Assert.DoesNotContain("count \"400\"", offer);
                Assert.Contains("title \"CREDITS PACK\"", offer);
                Assert.Contains("count \"2000\"", offer);
                Assert.Contains("count \"5000\"", offer);
                Assert.Contains("bonus \"+99 gold free\"", offer);
                g.Do("click Offer(Clone)/Buy/BuyBtnBuy");
                g.Do("wait 1");
                // Buying from the offer closes the popup and runs the real-money purchase, which
                // is declined without an approval.
                Assert.Equal(string.Empty, Part(g, "PopupNotEnoughCurrencyView"));
                Assert.Contains("Unable to finish Your purchase", g.Screen());
            }
        }

        // ---------------------------------------------------------------- free offer, rewarded video

        [Fact]
        public void TheFreeCreditsOfferPaysOncePerCooldown()
        {
            using (var g = Menu())
            {
                Tab(g, "Currency");
                g.Do("click AdFree/BuyBtn");
                g.Do("wait 3");
                // The free offer pays 75 credits, 500 + 75 = 575, and starts a cooldown that reads
                // 03:59:5x.
                Assert.Equal(575, Credits);
                Assert.Contains("timer \"03:59:5", Part(g, "AdFree"));
                g.Do("click PopupYourRewardView/Hide");
                g.Do("click AdFree/BuyBtn");
                g.Do("wait 3");
                // During the cooldown a second tap pays nothing and opens no reward popup.
                Assert.Equal(575, Credits);
                Assert.Equal(string.Empty, Part(g, "PopupYourRewardView"));
                g.Do("click WatchVideoForFreeCredits");
                g.Do("wait 3");
                // The currency page's video button pays nothing either during this cooldown.
                Assert.Equal(575, Credits);
            }
        }

        [Fact]
        public void WithoutAnAdToShowTheOfferSaysSoAndGivesNothing()
        {
            using (var g = Menu())
            {
                // The ad is set to have no fill after launch, before the crates tab is opened.
                UnityEngine.Advertisements.Advertisement.StandInNoFill = true;
                Tab(g, "Crates");
                g.Do("click crateFreeItem/Buy/BuyBtnBuy");
                g.Do("wait 2");
                Assert.Contains("Advertising is not available now. Try again later", g.Screen());
                Assert.False(Owns("Crate_free_1"));
                // Without an ad, the message appears, the crate is not granted, credits stay at
                // 500, and volume stays at 1.
                Assert.Equal(500, Credits);
                Assert.Equal(1f, AudioListener.volume);
            }
        }

        // ---------------------------------------------------------------- featured item, your reward

        [Fact]
        public void TheFeaturedSkinIsBoughtForGoldFromTheStorePage()
        {
            using (var g = Menu(gold: 100))
            {
                g.Do("click BtnStore");
                // The store page is left and opened again before the purchase.
                g.Do("click StoreMainPage/BtnBack");
                g.Do("click BtnStore");
                var focus = Part(g, "InFocus");
                Assert.Contains("name \"Golden skin\"", focus);
                Assert.Contains("Count \"40\"", focus);
                g.Do("click StoreMainPage/BtnBuy");
                g.Do("wait 3");
                // The golden skin costs 40 gold: 100 - 40 = 60.
                Assert.Equal(60, Gold);
                Assert.True(Owns("skin_weapon_1_gold"));
                Assert.Contains("Title \"Golden skin\"", Part(g, "PopupYourRewardView"));
                // The next featured item is not for sale here, and a tap on it buys nothing.
                focus = Part(g, "InFocus");
                // The next featured item, the double-barrel shotgun, shows no gold price, and
                // tapping it leaves gold at 60.
                Assert.Contains("name \"Double-barrel shotgun\"", focus);
                Assert.DoesNotContain("Count \"40\"", focus);
                g.Do("click PopupYourRewardView/Hide");
                g.Do("click InFocus/Item");
                g.Do("wait 3");
                Assert.Equal(60, Gold);
            }
        }

        [Fact]
        public void RewardsAreRevealedOneByOne()
        {
            using (var g = Menu())
            {
                Tab(g, "Packs");
                g.Do("click CurrencyPack(Clone)/Buy/BuyBtnBuy#2");
                // The test steps the engine until the reward popup is active, with a limit of 5.
                Engine.RunUntil(() => Popup<PopupYourRewardView>().gameObject.activeSelf, 5);
                // Counts the reward items that are active in the hierarchy.
                Func<int> shown = () => Engine.FindAll<EvmeTra.UI.Menu.Shop.RewardItemController>().Count(r => r.gameObject.activeInHierarchy);
                Assert.Equal(0, shown());
                for (int n = 1; n <= 3; n++)
                {
                    // Each half second reveals one more reward, 1, 2, then 3.
                    Engine.StepSeconds(0.5f);
                    Assert.Equal(n, shown());
                }
                g.Do("click PopupYourRewardView/Hide");
                // Hiding the popup deactivates every revealed item.
                Assert.Equal(0, shown());
            }
        }

        [Fact]
        public void RewardsHiddenMidRevealAreNotShownWithTheNextCrate()
        {
            using (var g = Menu())
            {
                Tab(g, "Crates");
                g.Do("click crateItem(Clone)/Buy/BuyBtnBuy");
                Assert.True(Engine.RunUntil(() => Popup<PopupYourRewardView>().gameObject.activeSelf, 10));
                // The popup is hidden 0.6 seconds in, with its reveal only partly done.
                g.Do("wait 0.6");
                g.Do("click PopupYourRewardView/Hide");
                g.Do("click crateFreeItem/Buy/BuyBtnBuy");
                g.Do("wait 4");
                // The free crate's popup shows its credits and nothing left over from the gold
                // crate.
                Assert.Contains("Title \"Credits\"", Part(g, "PopupYourRewardView"));
                Assert.DoesNotContain("Title \"Gold\"", Part(g, "PopupYourRewardView"));
            }
        }

        // ---------------------------------------------------------------- promo banners

        [Fact]
        public void EveryThirdMenuEntryOffersTheBoostThePlayerLacks()
        {
            // The case runs twice, once without and once with the double XP boost already owned.
            foreach (var expOwned in new[] { false, true })
            {
                using (var g = Menu(before: () =>
                {
                    // Two impressions are recorded before launch, so this menu entry is the third.
                    PlayerPrefs.SetInt("TotalAdImpressionsCount", 2);
                    PlayerPrefs.SetString("LatestVersionPopupWhatIsNew" + "Show", "1.0");
                    if (expOwned) Backend.Grant(Backend.Accounts.Last(), "com.cytavan.inc.evmetra.doublexp01", 1, false);
                }))
                {
                    // The promo placement logged for the launch depends on the boost owned:
                    // dexpBoostPacks01 without the double XP boost, ddBoostPacks01 with it.
                    Assert.Contains("IAP Promo: Show Placement: " + (expOwned ? "ddBoostPacks01" : "dexpBoostPacks01"), string.Join("\n", Engine.LogLines));
                    // The impression count rises from 2 to 3 on this entry.
                    Assert.Equal(3, PlayerPrefs.GetInt("TotalAdImpressionsCount"));
                }
            }
            // With no impression count set before launch, no promo is shown.
            using (var g = Menu(before: () => PlayerPrefs.SetString("LatestVersionPopupWhatIsNewShow", "1.0")))
                Assert.DoesNotContain("IAP Promo: Show", string.Join("\n", Engine.LogLines));
        }
    }
}
