/*
 * Drives the game from launch to the main menu and checks the splash scene, the app core's
 * services and settings, the PlayFab login and data, the Photon connection, and the consent, name,
 * level-up and update popups. Each test builds a Game, sets up device prefs or backend accounts
 * before the first frame, advances it with text commands such as "wait", "click" and "type", and
 * then asserts on the rendered screen text, the active scene, PlayerPrefs or the Backend's
 * recorded state. The helpers at the top share a fixed command order: wait for the consent popup,
 * agree, continue, then reach the name popup and sign in. Tests that change shared static state
 * reset it themselves so later tests start clean.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CytaVan.Common.UI;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Plugins.Analytics;
using EvmeTra.App;
using EvmeTra.UI.Popups;
using EvmeTra.Utils;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

namespace EvmeTra.Tests
{
    /// <summary>The start up to the main menu: the splash, the app core, the back-end login and
    /// data, the main-scene orchestrator, the consent and name popups.</summary>
    public class BootMenuTests
    {
        // ---------------------------------------------------------------- helpers

        /// <summary>The program as the player starts it after the tutorial was played.</summary>
        private static Game Start(Action before = null)
        {
            // TutorialComplete is set before the optional setup runs, so the splash goes to
            // MainScene rather than Tutorial, and a setup action can still override any pref set
            // here.
            return new Game(() => { PlayerPrefs.SetInt("TutorialComplete", 1); if (before != null) before(); });
        }

        /// <summary>A new user's first start, from the splash to the menu: consent, the name
        /// offered, sign in.</summary>
        private static void ToMenu(Game g)
        {
            // Signing in with the offered guest name and waiting 4 seconds is enough for the menu
            // to show and the Photon lobby to be joined, as the first-start test asserts.
            ToNamePopup(g);
            g.Do("click SignInButton");
            g.Do("wait 4");
        }

        /// <summary>
        /// The 6-second wait reaches the consent popup. Agree must come before Continue, because
        /// Continue only appears once the box is agreed. The last 2 seconds let the name popup
        /// open.
        /// </summary>
        private static void ToNamePopup(Game g)
        {
            g.Do("wait 6");
            g.Do("click Agree");
            g.Do("click Continue");
            g.Do("wait 2");
        }

        /// <summary>A player who signed in on this device before (the same Google account), with
        /// a name and saved progress, who has read the consent.</summary>
        private static Account Returning()
        {
            // Marking the consent as read keeps the consent popup from showing, so the returning
            // player goes straight to the menu.
            PlayerPrefs.SetInt("DAndDGDPRIsRead", 1);
            var a = Backend.AddAccount("Falcon");
            // The Google login key lets the game's Google login resolve to this account instead of
            // creating a new one.
            a.Logins["Google"] = "standin-server-auth-code-1";
            // Level 7 in the saved progress is what makes
            // LevelRiseShowsTheLevelUpPopupWithTheServersReward see a rise from its preset old
            // level of 6.
            a.Data["Progress"] = new UserDataRecord { Value = "{\"CurrentLevel\":7,\"Experience\":6100}" };
            return a;
        }

        private static T Popup<T>() where T : PopupView
        {
            return PopupManager.Instance.GetRegisteredPopup<T>();
        }

        private static bool Shown<T>() where T : PopupView
        {
            var p = Popup<T>();
            // A popup that is registered but inactive counts as not shown, so this returns false
            // both before a popup is created and after it is closed.
            return p != null && p.gameObject.activeInHierarchy;
        }

        private static PlayFabManager PlayFab { get { return PlayFabManager.Instance; } }

        /// <summary>Puts static fields back to their defaults, as a new process has them: the
        /// engine's reset between tests leaves the project's statics as they were.</summary>
        private static void Fresh(Type type, params string[] fields)
        {
            // Each named field is looked up as a non-public static and set to null. Through
            // reflection, null on a value-type field stores its default, so a bool flag becomes
            // false. A misspelled name makes GetField return null, and the call then throws.
            foreach (var f in fields)
                type.GetField(f, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
        }

        private static int CallsTo(string api)
        {
            // This counts the calls the Backend recorded whose text equals the API name, so it
            // tells whether a request was sent or skipped.
            return Backend.Calls.Count(c => c.ToString() == api);
        }

        // ---------------------------------------------------------------- A. boot and app core

        [Fact]
        public void SplashLoadsTheTutorialOnTheFirstRunAndTheMenuOnceTheTutorialIsDone()
        {
            // Without TutorialComplete this is a first run, so the splash must load the Tutorial
            // scene.
            using (var g = new Game())
            {
                Assert.Contains("hintText \"", g.Screen());
                // The scene is still the splash at 3 seconds and becomes Tutorial by 5, which
                // holds the splash for a minimum time.
                g.Do("wait 3");
                Assert.Equal("SplashScenes", SceneManager.GetActiveScene().name);
                g.Do("wait 2");
                Assert.Equal("Tutorial", SceneManager.GetActiveScene().name);
                Assert.Equal(1, PlayerPrefs.GetInt("AllowNotificationsFlag"));
            }
            // The second run has the tutorial marked done, so the same 5 seconds end in MainScene.
            using (var g = Start())
            {
                g.Do("wait 5");
                Assert.Equal("MainScene", SceneManager.GetActiveScene().name);
                Assert.Empty(Engine.Exceptions);
            }
        }

        [Fact]
        public void SplashSkipReleasesTheLoadedSceneBeforeTheMinimumWait()
        {
            using (var g = Start())
            {
                // At 1.5 seconds the minimum splash time has not passed, yet one step after Skip
                // the preloaded MainScene is already active.
                g.Do("wait 1.5");
                g.Do("click SplashBtnSkip");
                g.Do("step");
                Assert.Equal("MainScene", SceneManager.GetActiveScene().name);
            }
        }

        [Fact]
        public void SplashStopsWithoutPlayServicesOrPlayGamesAndGoesOnOnceTheyAreThere()
        {
            try
            {
                // A Play Services status other than 0 blocks the splash. The test then sets it
                // back to 0 to let the splash continue.
                using (var g = Start(() => AndroidDevice.PlayServicesStatus = 2))
                {
                    Assert.Contains("Please update your Google Play Services.", g.Screen());
                    g.Do("wait 6");
                    Assert.Equal("SplashScenes", SceneManager.GetActiveScene().name);
                    AndroidDevice.PlayServicesStatus = 0;
                    // Pause and resume make the splash check the services again. Without them it
                    // would stay on the splash even after the status is fixed.
                    g.Do("pause");
                    g.Do("resume");
                    g.Do("wait 6");
                    Assert.Equal("MainScene", SceneManager.GetActiveScene().name);
                }
                using (var g = Start(() => AndroidDevice.InstalledPackages.Remove("com.google.android.play.games")))
                {
                    Assert.Contains("Google Play Games application is missing", g.Screen());
                    g.Do("click Install");
                    // The Install button must open the Play Games store page, while the splash
                    // itself stays put.
                    Assert.Contains("https://play.google.com/store/apps/details?id=com.google.android.play.games", Engine.OpenedUrls);
                    g.Do("wait 6");
                    Assert.Equal("SplashScenes", SceneManager.GetActiveScene().name);
                }
            }
            finally
            {
                // AndroidDevice is static and shared by every test, so the status and the removed
                // package are restored even when an assertion fails.
                AndroidDevice.PlayServicesStatus = 0;
                AndroidDevice.InstalledPackages.Add("com.google.android.play.games");
            }
        }

        [Fact]
        public void BootstrapWakesAndKeepsTheSplashServicesOncePerRun()
        {
            using (var g = Start())
            {
                g.Do("wait 6");
                Assert.True(UnityEngine.Object.FindObjectOfType<PushService>() != null && UnityEngine.Object.FindObjectOfType<AntiCheatDetectorListener>() != null);
                // The battle sends a player without a connection back to scene 0 (bl_RoundTime):
                // the services kept from the first load are not made twice.
                SceneManager.LoadScene(0);
                g.Do("wait 6");
                Assert.Equal("MainScene", SceneManager.GetActiveScene().name);
                // The four counts are checked together, so a duplicate of any one service fails
                // the test.
                Assert.Equal(new[] { 1, 1, 1, 1 }, new[] { Engine.FindAll<CytaVanSDK>().Count(), Engine.FindAll<PushService>().Count(), Engine.FindAll<RichMediaService>().Count(), Engine.FindAll<AntiCheatDetectorListener>().Count() });
            }
        }

        [Fact]
        public void AppModelAppliesTheStoredSettingsAndTakesTournamentModeFromThePlayerData()
        {
            // With resetSensitive at 0 the stored X sensitivity of 55 is kept. The Y value is
            // absent, so the default of 30 is written back to PlayerPrefs.
            using (var g = Start(() => { PlayerPrefs.SetInt("resetSensitive", 0); PlayerPrefs.SetFloat("sensitiveX", 55f); }))
            {
                g.Do("step");
                var input = AppController.Instance.Model.InputSettings;
                Assert.Equal(55f, input.SensivityX);
                Assert.Equal(30f, PlayerPrefs.GetFloat("sensitiveY"));
                // AutoAim starts off and only turns on once the player's data arrives after the
                // menu login.
                Assert.False(input.AutoAim);
                ToMenu(g);
                Assert.True(input.AutoAim, "a career player's data switches tournament mode off");
            }
        }

        [Fact]
        public void AudioSettingsAreSavedWhenChanged()
        {
            // Stored volumes are read at start, and a setter writes its value straight to
            // PlayerPrefs.
            using (var g = Start(() => PlayerPrefs.SetFloat("voiceVolume", 0.25f)))
            {
                var audio = AppController.Instance.Model.AudioSettings;
                Assert.Equal(0.25f, audio.VoiceVolume);
                audio.MusicVolume = 0.5f;
                Assert.Equal(0.5f, PlayerPrefs.GetFloat("musicVolume"));
            }
        }

        [Fact]
        public void StartUpServicesStartThemselves()
        {
            using (var g = Start())
            {
                // Five frames are enough for the launch counter and the ads to start. The counter
                // is 1 because no LaunchCount was stored before this run.
                g.Do("step 5");
                Assert.Equal(1, PlayerPrefs.GetInt("LaunchCount"));
                Assert.Equal(1, AnalyticsManager.Instance.LaunchCount);
                Assert.True(AdsManager.Instance.IsInit, "the store's start starts the ads");
            }
        }

        [Fact]
        public void QualityProfileFollowsTheDeviceOrThePlayersChoice()
        {
            using (var g = Start())
            {
                // With the templates present, no corruption message appears and the device profile
                // gives a shadow distance of 20 with hard shadows only.
                Assert.DoesNotContain("corrupted", g.Screen());
                Assert.Equal(20, QualityController.Instance.GetDevicePerforms().ShadowDistance);
                Assert.Equal(ShadowQuality.HardOnly, QualitySettings.shadows);
                // Choosing quality 1 applies its profile at once, which disables shadows, and
                // stores the choice under SettingsDeviceQuality.
                QualityController.Instance.DeviceQualitySettings = 1;
                Assert.Equal(ShadowQuality.Disable, QualitySettings.shadows);
                Assert.Equal(1, PlayerPrefs.GetInt("SettingsDeviceQuality"));
            }
        }

        [Fact]
        public void QualityProfileWithoutItsTemplatesSaysTheGameFilesAreCorrupted()
        {
            // A fresh GUID makes a path that does not exist, so no quality templates can be loaded
            // and the corruption message must show.
            var empty = Path.Combine(Path.GetTempPath(), "evmetra-empty-" + Guid.NewGuid().ToString("N"));
            using (var g = Start(() => Engine.ResourcesPath = empty))
            {
                Assert.Contains("The game files have been corrupted or not fully downloaded.", g.Screen());
            }
        }

        [Fact]
        public void InternetProbeReportsWhetherTheSitesAnswer()
        {
            using (var g = Start())
            {
                g.Do("wait 1");
                Assert.True(CheckInternetService.Instance.IsInternetAvailable);
                bool lost = false;
                CheckInternetService.Instance.onInternetConnectionLost += () => lost = true;
                // Port 1 on loopback refuses the connection, so the forced check fails, raises the
                // lost event and clears IsInternetAvailable.
                CheckInternetService.networksUrl = new[] { "http://127.0.0.1:1/" };
                CheckInternetService.Instance.CheckInternet(null, null, true);
                g.Do("wait 3");
                Assert.True(lost);
                Assert.False(CheckInternetService.Instance.IsInternetAvailable);
            }
        }

        // ---------------------------------------------------------------- C, L. the menu's first start

        [Fact]
        public void FirstStartGoesThroughConsentAndNameToTheMenu()
        {
            using (var g = Start())
            {
                g.Do("wait 6");
                Assert.Contains("ProtectionRegulationPopupView", g.Screen());
                g.Do("click Agree");
                g.Do("click Continue");
                g.Do("wait 2");
                // The guest name is "Guest" plus six uppercase letters or digits, placed in the
                // input field before the player has typed anything.
                Assert.Matches("inputField \\[input: \"Guest [A-Z0-9]{6}\"\\]", g.Screen());
                Assert.False(PhotonNetwork.connected, "no connection before the player has a name");
                g.Do("type inputField Bravo");
                g.Do("click SignInButton");
                g.Do("wait 4");
                var screen = g.Screen();
                // 50 gold and 500 credits are the new account's starting balances, which the
                // purchase test spends from.
                Assert.Contains("playerName \"Bravo\"", screen);
                Assert.Contains("goldsText \"50\"", screen);
                Assert.Contains("creditsText \"500\"", screen);
                Assert.DoesNotContain("PlayerNamePopup", screen);
                Assert.True(PhotonNetwork.insideLobby);
                Assert.Empty(Engine.Exceptions);
            }
        }

        [Fact]
        public void ReturningPlayerGoesStraightToTheMenuAndReconnectsAfterAPause()
        {
            using (var g = Start())
            {
                ToNamePopup(g);
                g.Do("type inputField Bravo");
                g.Do("click SignInButton");
                g.Do("wait 4");
                var account = Backend.Current.PlayFabId;
                // Relaunch keeps PlayerPrefs and the Backend accounts, so the second start logs
                // into the same PlayFab account and shows no consent or name popup.
                g.Relaunch();
                g.Do("wait 9");
                var screen = g.Screen();
                Assert.Equal(account, Backend.Current.PlayFabId);
                Assert.Contains("playerName \"Bravo\"", screen);
                Assert.DoesNotContain("ProtectionRegulationPopupView", screen);
                Assert.DoesNotContain("PlayerNamePopup", screen);
                // Pausing drops the Photon connection, and resuming rejoins the lobby within 2
                // seconds.
                g.Do("pause");
                Assert.False(PhotonNetwork.connected);
                g.Do("resume");
                g.Do("wait 2");
                Assert.True(PhotonNetwork.insideLobby);
                Assert.Empty(Engine.Exceptions);
            }
        }

        [Fact]
        public void RateUsIsAskedOnEveryThirdLaunchOfAPlayerWithFiveWins()
        {
            // Each launch adds one to LaunchCount. A start of 2 becomes the 3rd launch and asks
            // for a rating, while a start of 3 becomes the 4th and does not.
            foreach (var launchesBefore in new[] { 2, 3 })
            {
                // The shown-once flag is static and outlives each Game, so it is cleared before
                // every pass. Otherwise the second pass would be decided by the first.
                Fresh(typeof(MainSceneConnection), "isShowRateUsPopup");
                using (var g = Start(() => { PlayerPrefs.SetInt("LaunchCount", launchesBefore); Returning().Statistics["NumOfWins"] = 5; }))
                {
                    g.Do("wait 10");
                    Assert.Equal(launchesBefore == 2, g.Screen().Contains("Rate EvmeTra"));
                }
            }
        }

        [Fact]
        public void ConsentContinuesOnlyOnceAgreedAndIsStored()
        {
            using (var g = Start())
            {
                g.Do("wait 6");
                // Continue is hidden until the box is agreed. Opening the terms page does not
                // count as agreeing.
                Assert.DoesNotContain("Continue", g.Screen());
                g.Do("click Terms1");
                Assert.Contains("http://termsofuse.publisher.example/tou_deploy_and_destroy_gdpr.html", Engine.OpenedUrls);
                // Agree toggles. After two clicks it is off again, so Continue stays hidden, and
                // the third click turns it back on.
                g.Do("click Agree");
                g.Do("click Agree");
                Assert.DoesNotContain("Continue", g.Screen());
                g.Do("click Agree");
                g.Do("click Continue");
                Assert.Equal(1, PlayerPrefs.GetInt("DAndDGDPRIsRead"));
                Assert.DoesNotContain("ProtectionRegulationPopupView", g.Screen());
            }
        }

        [Fact]
        public void NamePopupRetriesARefusedGuestNameAndRejectsBotNamesForbiddenWordsAndTakenNames()
        {
            // The first display-name update fails with NameNotAvailable, so the popup must retry
            // with a new guest name and show the name the server finally took.
            using (var g = Start(() => Backend.FailNext("UpdateUserTitleDisplayName", PlayFabErrorCode.NameNotAvailable)))
            {
                ToNamePopup(g);
                Assert.Contains("Retry Nickname = Guest ", g.Output.ToString());
                Assert.Contains("inputField [input: \"" + Backend.Current.DisplayName + "\"]", g.Screen());
                // In each pair the popup refuses the first word, keeping SignInButton hidden, and
                // accepts the second. The last accepted name, Delta, becomes the display name.
                foreach (var names in new[] { "Viper Alpha", "BigShitter Bravo", "Raven Charlie", "Ab Delta" })
                {
                    g.Do("type inputField " + names.Split(' ')[0]);
                    g.Do("wait 1");
                    Assert.DoesNotContain("SignInButton", g.Screen());
                    g.Do("type inputField " + names.Split(' ')[1]);
                    g.Do("wait 1");
                    Assert.Contains("SignInButton", g.Screen());
                }
                Assert.Equal("Delta", Backend.Current.DisplayName);
            }
        }

        [Fact]
        public void LevelRiseShowsTheLevelUpPopupWithTheServersReward()
        {
            // The old level of 6 against the saved level of 7 is a rise of one level. The static
            // is consumed and reset to -1 once the popup is shown.
            MainSceneConnection.oldLevelNumber = 6;
            using (var g = Start(() => Returning()))
            {
                g.Do("wait 10");
                Assert.True(Shown<EvmeTra.UI.Menu.Popups.PopupWhatIsNew>(), "what's new comes first in the chain");
                Assert.False(Shown<PopupNewExperienceLevelView>());
                // The popups are chained: Escape closes what's new, and only then does the
                // level-up popup open.
                g.Do("key Escape");
                g.Do("wait 1");
                Assert.True(Shown<PopupNewExperienceLevelView>());
                Assert.Equal(5, Popup<PopupNewExperienceLevelView>().vc["GD"]);
                // The server reward of 5 gold lands on the 50 starting gold, which gives 55.
                Assert.Equal(55, Backend.Current.Currencies["GD"]);
                Assert.Equal(-1, MainSceneConnection.oldLevelNumber);
            }
        }

        // ---------------------------------------------------------------- B. back-end

        [Fact]
        public void LoginSwitchesToTheAccountLinkedToTheFacebookSession()
        {
            using (var g = Start(() =>
            {
                // An open Facebook session at start makes the login use the Facebook-linked
                // account, here Falcon, with exactly one LoginWithFacebook call.
                Facebook.Unity.FB.LogInWithReadPermissions();
                Returning().Logins["Facebook"] = "standin-fb-token-100000000000001";
            }))
            {
                g.Do("wait 9");
                Assert.Equal(1, CallsTo("LoginWithFacebook"));
                Assert.Equal("Falcon", Backend.Current.DisplayName);
                Assert.Contains("playerName \"Falcon\"", g.Screen());
            }
        }

        [Fact]
        public void FailedLoginShowsLostConnectionAndReconnectLogsIn()
        {
            // The failure applies to one login only. The first attempt shows lost connection with
            // no current account, and Reconnect's retry creates a new user who sees the consent.
            using (var g = Start(() => Backend.FailNext("LoginWithGoogleAccount", PlayFabErrorCode.AccountBanned)))
            {
                g.Do("wait 6");
                Assert.Contains("PopupLostConnectionView", g.Screen());
                Assert.Null(Backend.Current);
                g.Do("click BtnReconnect");
                g.Do("wait 3");
                Assert.NotNull(Backend.Current);
                Assert.Contains("ProtectionRegulationPopupView", g.Screen());
            }
        }

        [Fact]
        public void NewerServerVersionAsksForTheUpdateAndLoadsNoDataWhileAnUnknownVersionLoadsIt()
        {
            // A title version newer than the app shows the update popup and stops loading, so
            // GetCatalogItems is never called.
            using (var g = Start(() => Backend.TitleData["AppVersion"] = "1.1"))
            {
                g.Do("wait 6");
                Assert.True(Shown<PopupNewUpdateView>());
                Assert.Equal(0, CallsTo("GetCatalogItems"));
                g.Do("click Update");
                Assert.Contains(Engine.OpenedUrls, u => u.StartsWith("market://details?id=", StringComparison.Ordinal));
            }
            // If the version request fails, the version counts as unknown and loading goes on with
            // one catalog call.
            using (var g = Start(() => Backend.FailNext("getVersion")))
            {
                g.Do("wait 6");
                Assert.False(Shown<PopupNewUpdateView>());
                Assert.Equal(1, CallsTo("GetCatalogItems"));
            }
        }

        [Fact]
        public void NewPlayerGetsTheDefaultStateSavedAndTheCatalogAndBotsLoaded()
        {
            using (var g = Start())
            {
                g.Do("wait 6");
                // A new player's default loadout, level 1 progress and Loadouts record are saved
                // to the server, and the bots and item lists come from title data.
                var settings = PlayFab.PlayerSettings;
                Assert.Equal(1, settings.Loadouts[0].PrimaryWeaponID);
                Assert.Contains("\"CurrentLevel\":1", Backend.Current.Data["Progress"].Value);
                Assert.True(Backend.Current.Data.ContainsKey("Loadouts"));
                Assert.Equal(10, PlayFab.PlayFabStore.BotSettings.Bots.Count);
                Assert.Equal(8, PlayFab.PlayFabStore.ItemInitSettings["Weapon"].Count);
                // The catalog's character, added after the data file's own entry of the same one.
                var ash = EvmeTra.Game.Player.Customization.CharacterData.Characters.Single(c => c.Uid == "Character_Ash");
                Assert.Equal(10f, ash.BodyArmor.Items.Single(i => i.Uid == "BodyArmor::ash_heavy").Amount);
                // Year 1 is DateTime's default, so any other year shows the server time was
                // fetched.
                Assert.NotEqual(1, PlayFab.PlayFabStore.ServerDateTime.Year);
            }
        }

        [Fact]
        public void PurchasesAndCurrencyChangesReachTheServerAndTheHud()
        {
            using (var g = Start())
            {
                ToMenu(g);
                bool bought = false, refused = false;
                // 300 credits leave 200 of the 500. The gold buy of 120 exceeds the 50 held and is
                // refused. Sending 7 gold gives 57, and the HUD shows both balances.
                PlayFab.BuyItem("evmeTra_weapon_2", "CS", 300, () => bought = true);
                PlayFab.BuyItem("evmeTra_weapon_38", "GD", 120, null, () => refused = true);
                PlayFab.SendGolds(7);
                g.Do("wait 1");
                Assert.True(bought && refused);
                Assert.Equal(200, Backend.Current.Currencies["CS"]);
                Assert.Equal(57, Backend.Current.Currencies["GD"]);
                Assert.Contains(Backend.Current.Inventory, i => i.ItemId == "evmeTra_weapon_2");
                Assert.DoesNotContain(Backend.Current.Inventory, i => i.ItemId == "evmeTra_weapon_38");
                Assert.Contains("creditsText \"200\"", g.Screen());
                Assert.Contains("goldsText \"57\"", g.Screen());
            }
        }

        [Fact]
        public void AnotherSessionOnTheAccountShowsAlreadyLoggedIn()
        {
            using (var g = Start())
            {
                ToMenu(g);
                var ticket = Backend.Current.SessionTicket;
                // Changing the stored ticket is taken as a login elsewhere. The periodic check
                // within 10 seconds shows the popup, and restoring the ticket hides it on a later
                // check.
                Backend.Current.SessionTicket = "another-device";
                g.Do("wait 10");
                Assert.True(Shown<PopupAlreadyLoggedInView>());
                Assert.Contains("\"This account is signed in on another device.\"", g.Screen());
                Backend.Current.SessionTicket = ticket;
                g.Do("wait 10");
                Assert.False(Shown<PopupAlreadyLoggedInView>());
            }
        }

        [Fact]
        public void PhotonTicketFailureShowsLostConnectionAndReconnectConnects()
        {
            using (var g = Start())
            {
                ToNamePopup(g);
                // The Photon token request fails once, after sign-in. Reconnect must get a token,
                // connect with Custom authentication and reach the lobby under the guest name.
                Backend.FailNext("GetPhotonAuthenticationToken");
                g.Do("click SignInButton");
                g.Do("wait 1");
                Assert.Contains("PopupLostConnectionView", g.Screen());
                Assert.False(PhotonNetwork.connected);
                g.Do("click BtnReconnect");
                g.Do("wait 5");
                Assert.True(PhotonNetwork.insideLobby);
                Assert.Equal(CustomAuthenticationType.Custom, PhotonNetwork.AuthValues.AuthType);
                Assert.Contains("playerName \"Guest ", g.Screen());
            }
        }

        [Fact]
        public void LeaderboardComesFromTheServerThenFromTheCache()
        {
            using (var g = Start())
            {
                ToMenu(g);
                var service = PlayFab.PlayFabGameService;
                List<PlayerLeaderboardEntry> board = null;
                service.OnLeaderboardListLoaded += (stat, list, around, friends) => board = list;
                // The first request goes to the server and returns three entries.
                service.GetLeaderboard("Rating", 0, 10);
                g.Do("wait 1");
                Assert.Equal(new[] { "Raven", "Kestrel", "Moth" }, board.Select(e => e.DisplayName));
                board = null;
                // With the cache flag set, the second request is answered at once from the cached
                // board, cut to two entries, and no second server call is made.
                service.GetLeaderboard("Rating", 0, 2, true);
                Assert.Equal(new[] { "Raven", "Kestrel" }, board.Select(e => e.DisplayName));
                Assert.Equal(1, CallsTo("GetLeaderboard"));
                string error = null;
                service.OnPlayFabError += m => error = m;
                // A failing request on another statistic reports through OnPlayFabError instead of
                // the list event.
                Backend.FailNext("GetLeaderboard");
                service.GetLeaderboard("NumOfWins", 0, 10);
                g.Do("wait 1");
                Assert.NotNull(error);
            }
        }

        [Fact]
        public void FriendRequestReachesTheOtherPlayerAndTheFriendsList()
        {
            using (var g = Start())
            {
                ToMenu(g);
                var login = PlayFab.PlayFabLogin;
                var raven = Backend.Accounts.Single(a => a.DisplayName == "Raven");
                var results = new List<string>();
                List<PlayFabLogin.PlayFabFriendInfo> friends = null;
                login.OnAddFriendResult += (id, ok) => results.Add(id + ":" + ok);
                login.OnFriendsListLoaded += list => friends = list;
                // The request to Raven succeeds and writes an incoming entry on Raven's side. The
                // failed request to Moth is reported as False, and only Raven reaches the friends
                // list.
                login.RequestFriend(raven.PlayFabId);
                g.Do("wait 1");
                Backend.FailNext("requestFriend");
                var moth = Backend.Accounts.Single(a => a.DisplayName == "Moth");
                login.RequestFriend(moth.PlayFabId);
                g.Do("wait 1");
                Assert.Equal(new[] { raven.PlayFabId + ":True", moth.PlayFabId + ":False" }, results);
                Assert.Contains("incoming", raven.Friends[Backend.Current.PlayFabId]);
                Assert.Equal("Raven", friends.Single().Name);
            }
        }

        [Fact]
        public void WalletAddsItemsOnTheServerAndPushesThePlayersItems()
        {
            using (var g = Start())
            {
                ToMenu(g);
                var wallet = AppController.Instance.Model.Wallet;
                bool added = false;
                // Adding 2 grenades on the server raises the saved count to 12, which means the
                // player held 10 before.
                wallet.AddItem("Grenade", "Grenade", 2, "", () => added = true);
                g.Do("wait 1");
                Assert.True(added);
                Assert.Contains("\"Grenades\":12", Backend.Current.Data["Progress"].Value);
                wallet.Items["Grenade"] = new ItemState("Grenade") { Amount = 2 };
                // PushItems does not write at once: the Items record lacks the grenade after 4
                // seconds and has it after 6.
                wallet.PushItems();
                g.Do("wait 4");
                Assert.DoesNotContain("\"Grenade\":{", Backend.Current.Data["Items"].Value);
                g.Do("wait 2");
                Assert.Contains("\"Grenade\":{", Backend.Current.Data["Items"].Value);
            }
        }
    }
}
