using System;
using System.Linq;
using CytaVan.Common.UI;
using CytaVan.UI.Menu.Shop;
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
            typeof(CytaVan.InAppPurchases.UnityIapStrategy).GetField("storeController", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
            var g = new Game(() =>
            {
                PlayerPrefs.SetInt("TutorialComplete", 1);
                PlayerPrefs.SetInt("DAndDGDPRIsRead", 1);
                var a = Backend.AddAccount("Falcon");
                a.Logins["Google"] = "standin-server-auth-code-1";
                a.Data["Progress"] = new UserDataRecord { Value = "{\"CurrentLevel\":1,\"TrainingCompleted\":true}" };
                a.Currencies["GD"] = gold;
                a.Currencies["CS"] = credits;
                if (before != null) before();
            });
            g.Do("wait 10");
            return g;
        }

        /// <summary>The shop opened from the menu on one of its tabs.</summary>
        private static void Tab(Game g, string tab)
        {
            g.Do("click BtnShop");
            g.Do("click ShopBtn" + tab);
            g.Do("wait 1");
        }

        private static int Gold { get { return Backend.Current.Currencies["GD"]; } }

        private static int Credits { get { return Backend.Current.Currencies["CS"]; } }

        private static bool Owns(string itemId) { return Backend.Current.Inventory.Any(i => i.ItemId == itemId); }

        private static T Popup<T>() where T : PopupView { return PopupManager.Instance.GetRegisteredPopup<T>(); }

        /// <summary>The screen's lines under the active object of that name (the object's own
        /// line first), as one text.</summary>
        private static string Part(Game g, string name)
        {
            var lines = g.Screen().Split('\n');
            int at = Array.FindIndex(lines, l => l.TrimStart().StartsWith(name, StringComparison.Ordinal));
            if (at < 0) return string.Empty;
            int indent = lines[at].Length - lines[at].TrimStart().Length;
            var part = lines.Skip(at).TakeWhile((l, i) => i == 0 || l.Length - l.TrimStart().Length > indent);
            return string.Join("\n", part);
        }

        // ---------------------------------------------------------------- E1. shop shell, tabs, store page

        [Fact]
        public void StoreAndShopOpenFromTheMenuAndShowOnePageAtATime()
        {
            using (var g = Menu())
            {
                g.Do("click BtnStore");
                var store = Part(g, "StoreMainPage");
                Assert.Contains("InFocus", store);
                Assert.Contains("MainSale", store);
                Assert.DoesNotContain("Home", Part(g, "MenuHUD"));
                g.Do("click StoreMainPage/BtnCrates");
                Assert.Contains("crate_weapons", Part(g, "Crates"));
                Assert.Equal(string.Empty, Part(g, "StoreMainPage"));
                g.Do("click ShopBtnPacks");
                Assert.Equal(string.Empty, Part(g, "Crates"));
                Assert.Contains("pack_free_title", Part(g, "Packs"));
                g.Do("click ShopBtnBack");
                Assert.Contains("InFocus", Part(g, "StoreMainPage"));
                Assert.Equal(string.Empty, Part(g, "Shop"));
                g.Do("click StoreMainPage/BtnBack");
                Assert.Contains("Home", Part(g, "MenuHUD"));
                Assert.Empty(Engine.Exceptions);
            }
        }

        // ---------------------------------------------------------------- E2, F1. currency packs, in-app purchases

        [Fact]
        public void AGoldPackBoughtWithRealMoneyEndsInTheStoresRefusal()
        {
            using (var g = Menu())
            {
                Tab(g, "Currency");
                Assert.Contains("count \"400\"", Part(g, "GoldPack(Clone)"));
                Assert.Contains("Count \"$0.99\"", Part(g, "GoldPack(Clone)"));
                g.Do("click Row0/GoldPack(Clone)/Buy/BuyBtnBuy");
                g.Do("wait 1");
                Assert.Contains("Unable to finish Your purchase", g.Screen());
                Assert.Contains("PaymentDeclined", g.Screen());
                Assert.Equal(50, Gold);
                Assert.DoesNotContain(Backend.Calls, c => c.Api == "ValidateGooglePlayPurchase");
                Assert.Contains("Real", Part(g, "GoldPack(Clone)"));
            }
        }

        [Fact]
        public void APaidPurchaseIsGrantedOnceTheBackEndValidatesItsReceipt()
        {
            using (var g = Menu())
            {
                Tab(g, "Currency");
                StandInStore.ApproveNextPurchase();
                g.Do("click Row0/GoldPack(Clone)/Buy/BuyBtnBuy");
                g.Do("wait 1");
                Assert.Contains("Pending", Part(g, "GoldPack(Clone)"));
                Assert.Contains(Backend.Calls, c => c.Api == "ValidateGooglePlayPurchase");
                Assert.Equal(450, Gold);
                g.Do("wait 6");
                Assert.Contains("count \"400\"", Part(g, "PopupYourRewardView"));
                Assert.Contains("goldsText \"450\"", g.Screen());
                Assert.Contains("Real", Part(g, "GoldPack(Clone)"));
                Assert.Single(StandInStore.Confirmed);

                // A receipt the back-end refuses is closed with the store and grants nothing.
                g.Do("click PopupYourRewardView/Hide");
                Backend.FailNext("ValidateGooglePlayPurchase", PlayFab.PlayFabErrorCode.InvalidReceipt);
                StandInStore.ApproveNextPurchase();
                g.Do("click Row0/GoldPack(Clone)/Buy/BuyBtnBuy");
                g.Do("wait 7");
                Assert.Equal(450, Gold);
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
                Assert.Equal(575, Credits);
                Assert.Contains("count \"75\"", Part(g, "PopupYourRewardView"));
                Assert.Contains("creditsText \"575\"", g.Screen());
                Assert.Equal(1f, AudioListener.volume);
            }
        }

        [Fact]
        public void CurrencyCardsShowTheBonusTheCatalogsCustomDataAsksFor()
        {
            using (var g = Menu())
            {
                Tab(g, "Currency");
                Assert.Contains("bonusCount \"gold_99_free\"", Part(g, "CreditsPack(Clone)"));
                Assert.DoesNotContain("bonusCount", Part(g, "GoldPack(Clone)"));
            }
        }

        // ---------------------------------------------------------------- E3, E4, E9. packs, pack info, sale carousel

        [Fact]
        public void AFreePackIsClaimedOnceAndLeavesTheList()
        {
            using (var g = Menu())
            {
                Tab(g, "Packs");
                g.Do("click CurrencyPack(Clone)/Buy/BuyBtnBuy#2");
                g.Do("wait 3");
                Assert.Equal(60, Gold);
                Assert.Equal(600, Credits);
                Assert.True(Owns("image_killsign_01"));
                Assert.Contains("count \"100\"", Part(g, "PopupYourRewardView"));
                Assert.DoesNotContain("pack_free_title", Part(g, "Packs"));
                g.Do("click ShopBtnCrates");
                g.Do("click ShopBtnPacks");
                Assert.DoesNotContain("pack_free_title", Part(g, "Packs"));
                Assert.Contains("Currency pack", Part(g, "Packs"));
            }
        }

        [Fact]
        public void PackInfoListsThePacksContentsAndBuysIt()
        {
            using (var g = Menu())
            {
                Tab(g, "Packs");
                g.Do("click ShowInfo");
                var info = Part(g, "PopupPackInfoView");
                Assert.Contains("title \"Currency pack\"", info);
                Assert.Contains("price \"$0.99\"", info);
                Assert.Contains("Title \"skin_gold\"", info);
                Assert.Contains("Title \"item_gold\"", info);
                Assert.Contains("Title \"item_credits\"", info);
                g.Do("click PopupPackInfoView/Buy");
                g.Do("wait 1");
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
                Assert.Equal(3, snap.NumPages);
                g.Do("click MainSale/ShowInfo");
                Assert.Contains("title \"Currency pack\"", Part(g, "PopupPackInfoView"));
                g.Do("click PopupPackInfoView/Hide");
                g.Do("wait 3");
                Assert.Equal(1, snap.CurrentPage);
                g.Do("click MainSale/Item");
                g.Do("wait 3");
                Assert.Equal(60, Gold);
                Assert.Equal(2, snap.NumPages);
            }
        }

        // ---------------------------------------------------------------- E5. crates

        [Fact]
        public void CratesArePaidInGoldAndTheFreeCrateOpensByVideoThenLocks()
        {
            using (var g = Menu())
            {
                Tab(g, "Crates");
                g.Do("click crateItem(Clone)/Buy/BuyBtnBuy");
                g.Do("wait 3");
                Assert.Contains(Gold, new[] { 5, 10 });
                Assert.Contains("Title \"weapon_kits\"", Part(g, "PopupYourRewardView"));
                g.Do("click PopupYourRewardView/Hide");
                g.Do("click crateFreeItem/Buy/BuyBtnBuy");
                g.Do("wait 4");
                Assert.Equal(550, Credits);
                Assert.True(Owns("Crate_free_1"));
                Assert.Contains("timer \"11:59:5", Part(g, "crateFreeItem"));
                g.Do("click PopupYourRewardView/Hide");
                g.Do("click ShopBtnPacks");
                g.Do("click ShopBtnCrates");
                g.Do("wait 1");
                Assert.Contains("BuyBtnBuy [button, off]", Part(g, "crateFreeItem"));
                Assert.Contains("timer \"11:59:", Part(g, "crateFreeItem"));
            }
        }
    }
}
