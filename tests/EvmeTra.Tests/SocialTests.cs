/*
 * Drives the leaderboard, league browser, new-league popup, player profile, kill sign, Facebook
 * link, friends list and nickname screens the way a player would. Each test builds a menu through
 * Menu, whose setup lambda edits the back-end accounts before the game starts, then sends text
 * commands such as clicks, waits, typing and key presses to Game.Do. Results are checked in two
 * ways: in the text of g.Screen(), cut down to one element's subtree by Block, and in back-end
 * state read through Backend.Current, Player, Progress and Called. Several tests also assert that
 * Engine.Exceptions stayed empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;
using PlayFab.StandIn;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace EvmeTra.Tests
{
    /// <summary>Leaderboards, leagues, the player's profile and the social jobs, from the menu a
    /// returning player reaches.</summary>
    public class SocialTests
    {
        // ---------------------------------------------------------------- helpers

        /// <summary>The menu of Falcon, a returning level-7 player with no rating yet who has seen
        /// this version's news, after the start; the setup runs on the back-end before it.</summary>
        private static Game Menu(Action<Account> setup = null)
        {
            // The lambda runs before the game starts. That ordering lets the prefs and account
            // data below be in place when the start reads them.
            var g = new Game(() =>
            {
                PlayerPrefs.SetInt("TutorialComplete", 1);
                PlayerPrefs.SetInt("DAndDGDPRIsRead", 1);
                // Storing the running Application.version, rather than a fixed string, keeps this
                // pref matching whatever version the game reports.
                PlayerPrefs.SetString("LatestVersionPopupWhatIsNewShow", Application.version);
                var a = Backend.AddAccount("Falcon");
                a.Logins["Google"] = "standin-server-auth-code-1";
                // Only level, experience and training are set. Rating and the other statistics
                // stay unset unless a test's setup writes them, which is why the leaderboard shows
                // Falcon at rating 0.
                a.Data["Progress"] = Data("{\"CurrentLevel\":7,\"Experience\":6100,\"TrainingCompleted\":true}");
                // Setup runs last, so it can overwrite any of the defaults above, such as
                // replacing the Progress record.
                if (setup != null) setup(a);
            });
            // Nine seconds covers the start up to the menu. Tests that need a popup raised after
            // the start wait longer themselves.
            g.Do("wait 9");
            return g;
        }

        private static UserDataRecord Data(string json)
        {
            return new UserDataRecord { Value = json };
        }

        /// <summary>
        /// First throws when no account has that display name, so a misspelt name fails the test at
        /// once.
        /// </summary>
        private static Account Player(string name)
        {
            return Backend.Accounts.First(a => a.DisplayName == name);
        }

        /// <summary>
        /// Each side gets an empty tag list, the plain accepted-friend form. The later tests look
        /// for "incoming" or "blocker" in these lists after the game changes a friendship.
        /// </summary>
        private static void Befriend(Account a, string name)
        {
            a.Friends[Player(name).PlayFabId] = new List<string>();
            // Both directions are written, so either account sees the other as a friend.
            Player(name).Friends[a.PlayFabId] = new List<string>();
        }

        private static JObject Progress(Account a)
        {
            // The record is parsed again on every call, so a read after a click sees what the game
            // saved, not a copy from before it.
            return JObject.Parse(a.Data["Progress"].Value);
        }

        private static bool Called(string api)
        {
            // A call matches when its ToString equals api exactly, as in
            // "ExecuteCloudScript/addLeagueCrateItems", where the function name follows the API
            // name.
            return Backend.Calls.Any(c => c.ToString() == api);
        }

        /// <summary>The screen's line that starts with head, with the lines under it.</summary>
        private static string Block(string screen, string head)
        {
            var lines = screen.Split('\n');
            // The head is compared after leading spaces are trimmed, and the search stops at the
            // first match. A screen holding the same head twice yields only the upper block.
            int i = Array.FindIndex(lines, l => l.TrimStart().StartsWith(head, StringComparison.Ordinal));
            // A missing head gives an empty string rather than throwing. DoesNotContain checks
            // then pass, and Contains or Matches checks fail.
            if (i < 0) return string.Empty;
            // The indent is the count of leading whitespace characters on the head line.
            int indent = lines[i].Length - lines[i].TrimStart().Length;
            var sb = new StringBuilder(lines[i]);
            // The block takes every following line indented deeper than the head and stops at the
            // first line indented the same or less. For example, with the head at indent 2 and the
            // next lines at indents 4, 6 and 2, the block holds the head and the first two of
            // them.
            for (int j = i + 1; j < lines.Length && lines[j].Length - lines[j].TrimStart().Length > indent; j++) sb.Append('\n').Append(lines[j]);
            return sb.ToString();
        }

        private static string Shown(Game g, string head)
        {
            return Block(g.Screen(), head);
        }

        private static void OpenProfile(Game g, string tab = null)
        {
            g.Do("click BtnPlayerInfo");
            g.Do("wait 2");
            // With no tab, the profile stays on whichever tab it opens on.
            if (tab == null) return;
            g.Do("click Tab" + tab);
            g.Do("wait 1");
        }

        private static void OpenLeaderboard(Game g)
        {
            g.Do("click BtnLeaderboard");
            // Six seconds is the time the leaderboard gets to fill its rows before the tests read
            // them.
            g.Do("wait 6");
        }

        private static void NewLeague(Account a, bool opened)
        {
            // The league browser test shows 600 inside Silver's 500 to 999 range, so this puts the
            // player in Silver.
            a.Statistics["Rating"] = 600;
            // The Silver flag in LeagueWasOpened decides whether the new-league popup should
            // appear. It must be false to see the popup and true to check that the popup is
            // skipped.
            a.Data["Progress"] = Data("{\"CurrentLevel\":7,\"TrainingCompleted\":true,\"LeagueWasOpened\":{\"Silver\":" + (opened ? "true" : "false") + "}}");
        }

        // ---------------------------------------------------------------- G. leaderboards and leagues

        [Fact]
        public void LeaderboardListsTheTopPlayersTheFriendsAndTheSurvivalScores()
        {
            using (var g = Menu(a => Befriend(a, "Kestrel")))
            {
                OpenLeaderboard(g);
                var board = Shown(g, "Leaderboards");
                // The top row must be Raven with rating 1250 at level 09. The level is shown with
                // two digits.
                Assert.Matches("Position1\\s+Text \"1\"\\s+MoreOptions \\[button\\]\\s+nickname \"Raven\"\\s+rating \"1250\"\\s+currentLevel \"09\"", board);
                // Falcon has no Rating statistic, so the global tab shows Falcon's own row with
                // rating 0.
                Assert.Matches("nickname \"Falcon\"\\s+rating \"0\"\\s+currentLevel \"07\"", Block(board, "globalTab"));
                Assert.Matches("leagueName \"Bronze league\"\\s+title \"League\"", board);
                // The friends list is not on screen until its tab is chosen.
                Assert.DoesNotContain("friendsList", board);
                g.Do("click BtnFriendsTab");
                Assert.Matches("nickname \"Kestrel\"\\s+rating \"740\"", Shown(g, "friendsList"));
                // After the switch only friends are listed, so Raven, who is not befriended here,
                // disappears.
                Assert.DoesNotContain("Raven", Shown(g, "Leaderboards"));
                Assert.Contains("nickname \"Falcon\"", Shown(g, "friendsTab"));

                // Two backs return from the leaderboard to the leagues view and from there to the
                // menu, before the survival-mode board opens.
                g.Do("click Leaderboards/BtnBack");
                g.Do("click Leagues/BtnBack");
                g.Do("click BtnDeaditesMode");
                g.Do("wait 6");
                // The survival board shows a separate score for the same player, 5200 rather than
                // the 1250 rating.
                Assert.Matches("nickname \"Raven\"\\s+rating \"5200\"", Shown(g, "LeaderboardsSurvival"));
                Assert.Empty(Engine.Exceptions);
            }
        }

        [Fact]
        public void LeaderboardGivesPlayersBelowTheTop25TheirPercentOfThe25thScoreAndOffersFacebookWithoutFriends()
        {
            using (var g = Menu(a =>
            {
                a.Statistics["Rating"] = 500;
                // These 25 accounts, rated 2000 to 2024, outrank the other players, so they fill
                // the top 25 and the 25th score is 2000. Falcon's 500 is 500 / 2000 = 25 % of it.
                for (int i = 0; i < 25; i++) Backend.AddAccount("P" + i).Statistics["Rating"] = 2000 + i;
            }))
            {
                OpenLeaderboard(g);
                Assert.Matches("Percentile\\s+Text \"25 %\"", Block(Shown(g, "Leaderboards"), "globalTab"));
                g.Do("click BtnFriendsTab");
                var friends = Shown(g, "friendsTab");
                // With no friends, the friends tab shows the Facebook connect button and no player
                // rows.
                Assert.Contains("BtnFacebookConnect", friends);
                Assert.DoesNotContain("nickname", friends);
                Assert.DoesNotContain("friendsList", g.Screen());
            }
        }

        [Fact]
        public void LeagueBrowserOpensOnThePlayersLeagueAndPagesThroughTheOthers()
        {
            using (var g = Menu(a => a.Statistics["Rating"] = 600))
            {
                g.Do("click LeaguesBtn");
                var leagues = Shown(g, "Leagues");
                // For rating 600 the browser must open on Silver, with range 500 to 999, a match
                // bonus of 10 and a weapon crate as the welcome reward.
                foreach (var text in new[] { "CurrentLeagueName \"Silver\"", "CurrentMin \"500\"", "CurrentMax \"999\"", "MatchBonusValue \"10\"", "WelcomeRewardText \"WEAPON CRATE\"", "CurrentRating \"600\"" })
                    Assert.Contains(text, leagues);
                // The second league is the selected one, and the scrollbar sits at 0.2 for it.
                Assert.Matches("League2 \\[button\\]\\s+ScrollbarProgress \\[bar: 0.2\\]", leagues);

                g.Do("click BtnNext");
                // One step after the click lets the page change before the screen is read.
                g.Do("step");
                // The next league has no upper bound, so its maximum reads "Unlimited", and its
                // bonus rises to 20.
                Assert.Contains("CurrentMax \"Unlimited\"", Shown(g, "Leagues"));
                Assert.Contains("MatchBonusValue \"20\"", Shown(g, "Leagues"));
                g.Do("click League1");
                g.Do("step");
                leagues = Shown(g, "Leagues");
                Assert.Contains("CurrentLeagueName \"Bronze\"", leagues);
                // Bronze, the first league, shows neither a match bonus nor a welcome reward.
                Assert.DoesNotContain("MatchBonusValue", leagues);
                Assert.DoesNotContain("WelcomeReward", leagues);
                Assert.Empty(Engine.Exceptions);
            }
        }

        [Fact]
        public void NewLeaguePopupShowsTheLeagueAndItsCrateGivesTheItems()
        {
            using (var g = Menu(a => NewLeague(a, false)))
            {
                // The extra three seconds after the menu give the new-league popup time to appear.
                g.Do("wait 3");
                var popup = Shown(g, "PopupNewLeagueView");
                Assert.Contains("bigTitle \"Silver\"", popup);
                Assert.Contains("ratingText \"600\"", popup);
                g.Do("click TapToOpen");
                g.Do("wait 2");
                // Opening the crate must go through the cloud script. The lines after it check
                // what that script saved to the account.
                Assert.True(Called("ExecuteCloudScript/addLeagueCrateItems"));
                Assert.True((int)Progress(Backend.Current)["WeaponKits"] >= 1);
                UserDataRecord weapons;
                // The crate must add at least three blueprints to some weapon in the saved Weapons
                // array, and the record must exist at all.
                Assert.True(Backend.Current.Data.TryGetValue("Weapons", out weapons) && JArray.Parse(weapons.Value).Any(w => (int)w["Blueprints"] >= 3));
                Assert.Matches("RewardItemEquipment\\s+Title \"Double-barrel shotgun\"", Shown(g, "PopupYourRewardView"));
            }
        }

        [Fact]
        public void NewLeaguePopupIsOnlyForALeagueNotYetOpenedAndAFailedCrateSaysSo()
        {
            // FailNext makes the crate's cloud script call fail once.
            using (var g = Menu(a => { NewLeague(a, false); Backend.FailNext("addLeagueCrateItems"); }))
            {
                g.Do("wait 3");
                g.Do("click TapToOpen");
                g.Do("wait 2");
                Assert.Contains("Add new item fail", g.Screen());
                // WeaponKits may be missing from Progress. The null then counts as 0 through ?? 0,
                // so the check passes whether the key is absent or zero.
                Assert.Equal(0, (int?)Progress(Backend.Current)["WeaponKits"] ?? 0);
            }
            // A second menu, with the Silver league already marked as opened, checks that the
            // popup stays away.
            using (var g = Menu(a => NewLeague(a, true)))
            {
                g.Do("wait 3");
                Assert.DoesNotContain("PopupNewLeagueView", g.Screen());
            }
        }

        // ---------------------------------------------------------------- J. profile and social

        [Fact]
        public void ProfileShowsTheStatisticsLevelAndRankAndCopiesTheNickname()
        {
            using (var g = Menu(a =>
            {
                a.Statistics["Rating"] = 300;
                a.Statistics["NumOfKills"] = 30;
                a.Statistics["NumOfDeaths"] = 20;
                a.Statistics["NumOfWins"] = 6;
            }))
            {
                OpenProfile(g);
                var profile = Shown(g, "PlayerProfile");
                // The K/D ratio is kills over deaths: 30 / 20 = 1.5.
                Assert.Matches("RatingKD\\s+countText \"1.5\"", profile);
                Assert.Matches("NumOfWins\\s+countText \"6\"", profile);
                // Level 7 shows as "07" and the next level as "08". The progress bar value is read
                // as printed.
                foreach (var text in new[] { "Nickname \"Falcon\"", "CurLevelText \"07\"", "NextLevelText \"08\"", "NeededTotalProgressText \"8500\"", "progressBar [bar: 0.04]" })
                    Assert.Contains(text, profile);
                Assert.Matches("rank4_100\\s+rank1_100Text \"4\"", profile);
                g.Do("click BtnCopyNickname");
                // The copy button must put the bare nickname on the clipboard.
                Assert.Equal("Falcon", UniClipboard.GetText());
                Assert.Empty(Engine.Exceptions);
            }
        }

        [Fact]
        public void ProfileInTournamentModeCountsTheTournamentStatistics()
        {
            using (var g = Menu(a =>
            {
                // A current tournament in the Tournament record makes the profile count tournament
                // statistics instead of the plain ones.
                a.Data["Tournament"] = Data("{\"currentTournament\":\"tournament-1\",\"isNeedShowPopupInfo\":false}");
                a.Statistics["NumOfWins"] = 9;
                a.Statistics["TNM_NumOfWins"] = 4;
            }))
            {
                OpenProfile(g);
                var profile = Shown(g, "PlayerProfile");
                // The shown wins are 4, taken from TNM_NumOfWins, not the plain NumOfWins of 9.
                Assert.Matches("NumOfWins\\s+countText \"4\"", profile);
                Assert.Contains("tournamentState", profile);
            }
        }

        [Fact]
        public void AnotherPlayersProfileOpensFromTheirRowAndAddsThemAsFriend()
        {
            using (var g = Menu(a =>
            {
                var wren = Backend.AddAccount("Wren");
                wren.Statistics["Rating"] = 300;
                wren.Statistics["NumOfWins"] = 12;
                wren.Data["Progress"] = Data("{\"CurrentLevel\":4,\"Experience\":1600}");
            }))
            {
                OpenLeaderboard(g);
                // The fourth row's options button is expected to belong to Wren, because the popup
                // below must show Wren's profile.
                g.Do("click MoreOptions#4");
                g.Do("wait 2");
                var popup = Shown(g, "PopupPlayerProfileView");
                foreach (var text in new[] { "Nickname \"Wren\"", "leagueName \"Bronze league\"", "ratingText \"300\"", "CurLevelText \"04\"" })
                    Assert.Contains(text, popup);
                Assert.Matches("NumOfWins\\s+countText \"12\"", popup);
                // Wren's rank element shows 4, the same as Falcon's in the profile test.
                Assert.Matches("rank4_100\\s+rank1_100Text \"4\"", popup);
                g.Do("click BtnAddToFriends");
                g.Do("wait 2");
                // A friend request leaves an "incoming" tag on Wren's side of the link to Falcon.
                Assert.Contains("incoming", Player("Wren").Friends[Backend.Current.PlayFabId]);
                // After the request, the popup must swap the add button for a remove button.
                Assert.Contains("BtnRemoveFromFriends", Shown(g, "PopupPlayerProfileView"));
                Assert.Empty(Engine.Exceptions);
            }
        }

        [Fact]
        public void RemovingAndBlockingAPlayerAskFirstAndAFailedLookupSaysTheProfileIsUnavailable()
        {
            using (var g = Menu(a => Befriend(a, "Raven")))
            {
                var raven = Player("Raven");
                OpenLeaderboard(g);
                g.Do("click MoreOptions#1");
                g.Do("wait 2");
                g.Do("click BtnRemoveFromFriends");
                // The first click only asks for confirmation. The link is removed after
                // DeleteButton confirms it.
                Assert.True(raven.Friends.ContainsKey(Backend.Current.PlayFabId), "nothing is removed before the player confirms");
                g.Do("click DeleteButton");
                g.Do("wait 2");
                Assert.False(raven.Friends.ContainsKey(Backend.Current.PlayFabId));
                g.Do("click BtnBlockFriend");
                g.Do("click BlockButton");
                g.Do("wait 2");
                // Blocking also goes through a confirm button, then tags Raven's side with
                // "blocker".
                Assert.Contains("blocker", raven.Friends[Backend.Current.PlayFabId]);
                Assert.Contains("BtnUnblockFriend", Shown(g, "PopupPlayerProfileView"));
                // Escape closes the profile popup before another row is opened.
                g.Do("key Escape");

                // The next player-info lookup fails, so the second row's popup must report the
                // profile as unavailable.
                Backend.FailNext("getPlayerInfo");
                g.Do("click MoreOptions#2");
                g.Do("wait 2");
                Assert.Contains("Player profile is unavailable now.", g.Screen());
            }
        }

        [Fact]
        public void KillSignIsBoughtChosenTintedAndSavedWhenTheTabCloses()
        {
            using (var g = Menu())
            {
                OpenProfile(g, "Killsign");
                g.Do("click KillsignItem(Clone)#2");
                // The second kill sign costs 20 gold.
                Assert.Contains("GetNowPrice \"20\"", Shown(g, "PlayerProfile"));
                g.Do("click BtnPremiumUnlock");
                g.Do("wait 2");
                // The gold shown drops to 30 after paying 20. Together with the paid nickname
                // test, which spends 50 and leaves 0, this implies Falcon starts with 50 gold.
                Assert.Contains("goldsText \"30\"", g.Screen());
                g.Do("slide slider 90");
                // Sliding to 90 yields the colour code 0000FF, and the saved factor below is 0.9.
                Assert.Contains("sliderText \"0000FF .\"", Shown(g, "PlayerProfile"));
                // Leaving the tab is what saves the choice. The Progress reads below come after it
                // for that reason.
                g.Do("click TabOverview");
                g.Do("wait 1");
                var progress = Progress(Backend.Current);
                Assert.Equal("image_killsign_01", (string)progress["KillSign"]);
                Assert.Equal("0000FF", (string)progress["KillSignColor"]);
                // The factor is compared to three decimal places, because 0.9 in a float is not
                // exact.
                Assert.Equal(0.9f, (float)progress["KillSignColorFactor"], 3);
                Assert.Contains(Backend.Current.Inventory, i => i.ItemId == "image_killsign_01");
                Assert.Empty(Engine.Exceptions);
            }
        }

        [Fact]
        public void KillSignWithoutEnoughGoldOffersTheMissingGoldAndBuysNothing()
        {
            using (var g = Menu(a => a.Currencies["GD"] = 12))
            {
                OpenProfile(g, "Killsign");
                g.Do("click KillsignItem(Clone)#2");
                g.Do("click BtnPremiumUnlock");
                g.Do("wait 2");
                // With 12 gold and a price of 20, the popup offers the missing 20 - 12 = 8.
                Assert.Contains("textPrice \"8\"", Shown(g, "PopupNotEnoughCurrencyView"));
                // No purchase call may reach the back-end when gold is short.
                Assert.False(Called("PurchaseItem"));
            }
        }

        [Fact]
        public void FacebookLoginLinksTheAccountStoresTheAvatarAndLogoutReloadsTheMenu()
        {
            using (var g = Menu())
            {
                var falcon = Backend.Current;
                OpenProfile(g);
                g.Do("click FacebookLogin");
                g.Do("wait 2");
                // Logging in links this Facebook id to Falcon's own account.
                Assert.Equal("100000000000001", falcon.FacebookId);
                Assert.Contains("FacebookLogout", Shown(g, "btnFBConnect"));

                g.Do("click TabKillsign");
                g.Do("click FacebookAvatar");
                g.Do("wait 2");
                // The stored avatar address must start with the graph host followed by the user's
                // picture path.
                Assert.StartsWith(CytaVan.Core.Facebook.FacebookController.graphHost + "/100000000000001/picture", falcon.AvatarUrl);
                Assert.NotNull(CytaVan.Core.Facebook.FacebookController.Instance.GetMyProfilePicture());
                // The log must not contain the picture download failure message.
                Assert.DoesNotContain("GetProfilePicture() Cannot connect", g.Output.ToString());
                g.Do("click FacebookAvatar");
                g.Do("wait 2");
                // A second click on the avatar clears the stored address back to empty.
                Assert.Equal(string.Empty, falcon.AvatarUrl);

                g.Do("click TabOverview");
                g.Do("click FacebookLogout");
                // Logout reloads the menu, which gets ten seconds. Afterwards Facebook is logged
                // out, relinking is allowed and Falcon is still the player.
                g.Do("wait 10");
                Assert.False(Facebook.Unity.FB.IsLoggedIn);
                Assert.True((bool)Progress(falcon)["CanRelinkFacebook"]);
                Assert.Contains("playerName \"Falcon\"", g.Screen());
            }
        }

        [Fact]
        public void FacebookLoginWithAnAccountLinkedToAnotherPlayerReloadsAsThatPlayer()
        {
            // Owl already holds the Facebook login that the client will use, so logging in
            // switches to Owl instead of linking Falcon.
            using (var g = Menu(a => Backend.AddAccount("Owl").Logins["Facebook"] = "standin-fb-token-100000000000001"))
            {
                OpenProfile(g);
                g.Do("click FacebookLogin");
                // Switching accounts reloads the game, so the wait is longer than for a plain
                // link.
                g.Do("wait 12");
                Assert.Equal("Owl", Backend.Current.DisplayName);
                Assert.Contains("playerName \"Owl\"", g.Screen());
                // Owl, new, is saved at the first level, not with the player signed in before.
                Assert.Equal(1, (int)Progress(Player("Owl"))["CurrentLevel"]);
            }
        }

        [Fact]
        public void FriendsTabListsTheFriendsWithTheirLevelAndLeague()
        {
            using (var g = Menu(a => Befriend(a, "Raven")))
            {
                OpenProfile(g, "Friends");
                g.Do("wait 3");
                // Raven's row must show level 09, the GOLD league and rating 1250, in that order.
                Assert.Matches("nickNameText \"Raven\"\\s+levelText \"09\"\\s+leagueName \"GOLD\"\\s+ratingText \"1250\"", Shown(g, "Friends"));
                Assert.Empty(Engine.Exceptions);
            }
        }

        [Fact]
        public void NicknameChangesOnceForFreeThenForGold()
        {
            using (var g = Menu())
            {
                OpenProfile(g);
                g.Do("click BtnChangeNickname");
                g.Do("type inputField Heron");
                g.Do("wait 1");
                g.Do("click ChangeButton");
                // The rename waits eight seconds, long enough to save the name and refresh the
                // menu's player name.
                g.Do("wait 8");
                Assert.Equal("Heron", Backend.Current.DisplayName);
                Assert.Contains("playerName \"Heron\"", g.Screen());

                OpenProfile(g);
                g.Do("click BtnChangeNickname");
                // After the free rename, the popup offers only a paid change for 50 gold.
                Assert.Contains("premiumChangePriceText \"50\"", Shown(g, "ChangePlayerNamePopupView"));
                g.Do("type inputField Osprey");
                g.Do("wait 1");
                g.Do("click PremiumChangeButton");
                g.Do("wait 8");
                Assert.Equal("Osprey", Backend.Current.DisplayName);
                // The paid change spends all 50 gold, leaving 0.
                Assert.Equal(0, Backend.Current.Currencies["GD"]);
                Assert.Empty(Engine.Exceptions);
            }
        }

        [Fact]
        public void NicknameRefusesShortBotAndTakenNamesAndAPaidChangeNeedsTheGold()
        {
            using (var g = Menu(a =>
            {
                a.Currencies["GD"] = 10;
                // NicknameChanged is already true, so no free rename is left and only the premium
                // button applies.
                a.Data["Progress"] = Data("{\"CurrentLevel\":7,\"TrainingCompleted\":true,\"NicknameChanged\":true}");
            }))
            {
                OpenProfile(g);
                g.Do("click BtnChangeNickname");
                // The three names are too short, a bot name and a name already taken by Raven.
                // Each must be rejected.
                foreach (var name in new[] { "ab", "Viper", "Raven" })
                {
                    g.Do("type inputField " + name);
                    g.Do("wait 1");
                    var popup = Shown(g, "ChangePlayerNamePopupView");
                    Assert.Contains("PremiumChangeButton [button, off]", popup);
                    // Each rejected name is replaced in the field by the current name, Falcon, and
                    // the premium button stays off.
                    Assert.Contains("inputField [input: \"Falcon\"]", popup);
                }
                Assert.Equal("Falcon", Backend.Current.DisplayName);

                g.Do("type inputField Osprey");
                g.Do("wait 1");
                g.Do("click PremiumChangeButton");
                g.Do("wait 2");
                // A 50 gold change with 10 gold offers the missing 50 - 10 = 40, and the name
                // stays Falcon.
                Assert.Contains("textPrice \"40\"", Shown(g, "PopupNotEnoughCurrencyView"));
                Assert.Equal("Falcon", Backend.Current.DisplayName);
            }
        }
    }
}
