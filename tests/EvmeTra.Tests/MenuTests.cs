/*
 * Drives the menu through the Game harness, which starts the program in a fresh data folder, types
 * the user's commands and reads back a text listing of the screen. Each test builds a Game through
 * Menu. Menu first clears static popup flags, then seeds player prefs and a signed-in account
 * before the program starts, and waits for sign-in to finish. Assertions read four sources: the
 * screen listing, objects found by name, saved prefs, and the backend's calls, currencies and
 * data. Some tests build a second Game inside one test to compare launches. Tests run one at a
 * time, and disposing a Game fails the test if the engine logged exceptions.
 */
using System;
using System.Linq;
using CytaVan.Common.UI;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Core;
using EvmeTra.UI.Menu.Popups;
using EvmeTra.UI.Menu.Popups.DailyBonus;
using PlayFab.ClientModels;
using PlayFab.StandIn;
using PlayerHost;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

namespace EvmeTra.Tests
{
    /// <summary>The menu: its HUD, home page, sidebar, screens and canvases, loaders, popups and
    /// notices, the daily bonus, the options pages and the localised texts.</summary>
    public class MenuTests
    {
        // ---------------------------------------------------------------- helpers

        /// <summary>A player who signed in on this device before, has read the consent and has
        /// seen this version's news, with the progress given (JSON), in the menu.</summary>
        private static Game Menu(string progress = "{\"CurrentLevel\":3}", Action<Account> more = null, Action before = null, int wait = 9)
        {
            // The daily bonus popup keeps these flags in private statics that Game.End does not
            // reset. They are cleared here so a claim made in one test does not change the popup
            // in the next.
            Fresh(typeof(PopupDailyBonusController), "isInitialize", "isInteractableBtnClaim");
            // This lambda is passed to Program.Start as beforeStart, so the prefs and the account
            // exist before the program reads them during startup.
            var g = new Game(() =>
            {
                // These three prefs skip the tutorial, the consent notice and this version's news
                // popup. A test can undo one of them through before, as the WhatIsNew test does
                // with the version key.
                PlayerPrefs.SetInt("TutorialComplete", 1);
                PlayerPrefs.SetInt("DAndDGDPRIsRead", 1);
                PlayerPrefs.SetString("LatestVersionPopupWhatIsNewShow", Application.version);
                var a = Backend.AddAccount("Falcon");
                a.Logins["Google"] = "standin-server-auth-code-1";
                // The default progress sets level 3, which the HUD shows as "03".
                a.Data["Progress"] = new UserDataRecord { Value = progress };
                // more runs before before, so the account is complete before any test-specific
                // prefs are applied.
                if (more != null) more(a);
                if (before != null) before();
            });
            // The default of 9 seconds lets the sign-in loader finish. With wait 6 the loader test
            // still finds Loading, and three more seconds, 9 in total, remove it.
            g.Do("wait " + wait);
            return g;
        }

        /// <summary>
        /// Sets each named private static field of type back to its default, so one test's state is
        /// not carried into the next.
        /// </summary>
        private static void Fresh(Type type, params string[] fields)
        {
            foreach (var f in fields)
            {
                // GetField returns null for a missing or misspelled name, so the next line would
                // throw a NullReferenceException.
                var field = type.GetField(f, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
                // Value types get a default instance from Activator, such as false for a bool or 0
                // for an int. Reference types get null.
                field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
            }
        }

        /// <summary>
        /// Presence on screen is checked by looking the object up by name. The tests use this for
        /// whether a page or popup is showing.
        /// </summary>
        private static bool Shown(string name)
        {
            return GameObject.Find(name) != null;
        }

        private static T Popup<T>() where T : PopupView
        {
            // Returns the instance registered with the popup manager whether or not it is open.
            // The tests read its buttons and items directly.
            return PopupManager.Instance.GetRegisteredPopup<T>();
        }

        private static int Unix(DateTime utc)
        {
            // Converts a UTC time to whole Unix seconds, the format the progress and weapons JSON
            // use. For example, UtcNow minus 36 hours gives a value 129600 seconds below the
            // current time. The cast drops the fraction.
            return (int)(utc - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        // ---------------------------------------------------------------- the HUD

        [Fact]
        public void HudShowsThePlayerAndOpensTheSidebarAndOptionsWhichEscapeCloses()
        {
            // With the default account, the HUD shows the name, level 3 as "03", and a balance of
            // 500 credits.
            using (var g = Menu())
            {
                var screen = g.Screen();
                Assert.Contains("playerName \"Falcon\"", screen);
                Assert.Contains("playerXPLevel \"03\"", screen);
                // The 500 here is the account's CS balance, which the daily bonus claim test
                // raises to 580.
                Assert.Contains("creditsText \"500\"", screen);
                g.Do("click BtnMenu");
                Assert.Contains("Sidebar", g.Screen());
                g.Do("key Escape");
                Assert.DoesNotContain("Sidebar", g.Screen());
                // The options page takes the HUD's place, so the equipment button disappears until
                // Escape brings the home page back.
                g.Do("click BtnOptions");
                screen = g.Screen();
                Assert.Contains("ContainerCustomCurCatName \"Settings\"", screen);
                Assert.Contains("BtnOptionsLanguage [button]", screen);
                Assert.DoesNotContain("EquipmentBtn", screen);
                g.Do("key Escape");
                screen = g.Screen();
                Assert.DoesNotContain("ContainerCustomCurCatName", screen);
                Assert.Contains("EquipmentBtn [button]", screen);
                // This checks the logged exceptions mid-test as well as in Dispose, so a failure
                // shows up at this point.
                Assert.Empty(Engine.Exceptions);
            }
        }

        // ---------------------------------------------------------------- home

        [Fact]
        public void HomeButtonsOpenTheirScreensAndPopupsAndBackReturnsHome()
        {
            using (var g = Menu())
            {
                // With no wins, the Deadites mode button is listed but off. The second Game below
                // gives the account one win and expects it to be enabled.
                Assert.Contains("BtnDeaditesMode [button, off]", g.Screen());
                Assert.DoesNotContain("GameModeInactiveBtn", g.Screen());
                g.Do("click BtnWhatIsNew");
                Assert.Contains("PopupWhatIsNew", g.Screen());
                g.Do("click PopupWhatIsNew/BtnClose");
                // Friends replaces Home instead of opening over it, and Escape returns to Home.
                g.Do("click BtnFriends");
                Assert.True(Shown("Friends"));
                Assert.False(Shown("Home"));
                g.Do("key Escape");
                Assert.False(Shown("Friends"));
                Assert.True(Shown("Home"));
                g.Do("click Home/BtnDailyBonus");
                Assert.Contains("PopupDailyBonusView", g.Screen());
            }
            using (var g = Menu(more: a => a.Statistics["NumOfWins"] = 1))
            {
                Assert.Contains("BtnDeaditesMode [button]", g.Screen());
            }
        }

        // ---------------------------------------------------------------- sidebar

        [Fact]
        public void SidebarOpensTheDailyBonusAndSettingsAndLeavesForTheTutorial()
        {
            using (var g = Menu())
            {
                g.Do("click BtnMenu");
                g.Do("click Sidebar/BtnNews");
                // The News button only leaves a log line. Output collects Engine.Logged lines, so
                // the test looks for the handler name there.
                Assert.Contains("SidebarMenuController.OnBtnNewsClick()", g.Output.ToString());
                // Choosing an entry closes the sidebar before the popup or page opens.
                g.Do("click Sidebar/BtnDailyBonus");
                Assert.False(Shown("Sidebar"));
                Assert.True(Shown("PopupDailyBonusView"));
                g.Do("click CloseBtn");
                g.Do("click BtnMenu");
                g.Do("click Sidebar/BtnSettings");
                Assert.False(Shown("Sidebar"));
                Assert.True(Shown("OptionsMain"));
                g.Do("click BtnMenu");
                g.Do("click Sidebar/BtnTutor");
                g.Do("wait 3");
                Assert.Equal("Tutorial", SceneManager.GetActiveScene().name);
                Assert.True(PhotonNetwork.offlineMode); // the tutorial's offline room, which starts only once disconnected
            }
        }

        // ---------------------------------------------------------------- canvases and preview

        [Fact]
        public void CanvasesFollowThePageAndTheCharacterTurnsWithASwipe()
        {
            using (var g = Menu())
            {
                // The menu background switches between two canvases: the home canvas for the home
                // page and the common canvas for every other page.
                var background = Engine.FindAll<EvmeTra.UI.Menu.BackgroundView>().Single();
                Assert.True(background.CanvasHome.activeSelf && !background.CanvasCommon.activeSelf);
                var character = Engine.FindAll<EvmeTra.UI.Menu.Home.HomeView>().Single().CharacterOnLevel.transform;
                var spot = character.position;
                g.Do("click BtnOptions");
                Assert.True(background.CanvasCommon.activeSelf && !background.CanvasHome.activeSelf);
                g.Do("key Escape");
                Assert.True(background.CanvasHome.activeSelf && !background.CanvasCommon.activeSelf);
                Assert.Equal("CharacterOnLevel", character.name);
                // Leaving home and coming back must not move the preview character.
                Assert.Equal(spot, character.position);
                // A 30-unit drag leaves the character at 345 degrees of yaw. That is 15 degrees in
                // the negative direction, because eulerAngles is reported within 0 to 360. The
                // drag also moves the menu camera to the z value checked next.
                g.Do("drag CharacterArea 30");
                Assert.Equal(345f, character.eulerAngles.y, 1);
                Assert.Equal(-4.67f, GameObject.Find("MenuCamera").transform.localPosition.z, 2);
                // A click on the same area, without a drag, opens the equipment loadout in place
                // of Home.
                g.Do("click CharacterArea");
                Assert.False(Shown("Home"));
                Assert.True(Shown("EquipmentLoadout"));
            }
        }

        // ---------------------------------------------------------------- loaders

        [Fact]
        public void LoaderCoversTheSignInAndTheMatchLoaderCountsDownToTheTutorial()
        {
            // Waiting 6 seconds instead of the default 9 catches the sign-in loader still on
            // screen.
            using (var g = Menu(wait: 6))
            {
                Assert.True(Shown("Loading"));
                g.Do("wait 3");
                Assert.False(Shown("Loading"));
                g.Do("click BtnOptions");
                g.Do("click BtnTutor");
                // The match loader counts down before leaving for the tutorial. Three seconds are
                // enough for the scene to change.
                Assert.Contains("countdown \"00:00:01\"", g.Screen());
                g.Do("wait 3");
                Assert.Equal("Tutorial", SceneManager.GetActiveScene().name);
            }
        }

        [Fact]
        public void GameModeSwitchShowsTheGameModeLoaderAcrossTheSceneReload()
        {
            // The account starts at level 7 instead of the default 3.
            using (var g = Menu("{\"CurrentLevel\":7}"))
            {
                // The switch sets tournament mode and reloads the scene. The start loader shows
                // first, the end loader shows after the reload, and the end loader is gone 8
                // seconds later.
                g.Do("click GameModeBtn");
                Assert.True(Shown("LoadingGameModeStart"));
                g.Do("wait 3");
                Assert.True(Shown("LoadingGameModeEnd"));
                Assert.True(PlayFabManager.Instance.PlayerSettings.Tournament.TournamentMode);
                g.Do("wait 8");
                Assert.False(Shown("LoadingGameModeEnd"));
            }
        }

        // ---------------------------------------------------------------- popups

        [Fact]
        public void EscapeClosesTheTopPopupFirstButLeavesTheLostConnectionPopup()
        {
            using (var g = Menu())
            {
                // Two popups are opened in turn, so the daily bonus popup is on top. Each Escape
                // closes the top popup, down to Home.
                g.Do("click BtnWhatIsNew");
                g.Do("click Home/BtnDailyBonus");
                Assert.Same(Popup<PopupDailyBonusView>(), PopupManager.Instance.GetUpper());
                g.Do("key Escape");
                Assert.False(Shown("PopupDailyBonusView"));
                Assert.True(Shown("PopupWhatIsNew"));
                g.Do("key Escape");
                Assert.False(Shown("PopupWhatIsNew"));
                Assert.True(Shown("Home"));
                // Between pause and resume, the backend is set to fail the next Photon token
                // request. Within 2 seconds of resuming, the lost connection popup shows, and
                // Escape does not close it.
                g.Do("pause");
                Backend.FailNext("GetPhotonAuthenticationToken");
                g.Do("resume");
                g.Do("wait 2");
                Assert.True(Shown("PopupLostConnectionView"));
                g.Do("key Escape");
                Assert.True(Shown("PopupLostConnectionView"));
            }
        }

        // ---------------------------------------------------------------- notices

        [Fact]
        public void FinishedUpgradeAndExpiredTrialShowTheirNotices()
        {
            // A minute in the past, so both timers have already run out when the menu loads.
            var past = Unix(DateTime.UtcNow.AddMinutes(-1));
            // Gun 1 has an upgrade Timestamp and gun 2 has a TrialTimestamp, both in the past. One
            // should show the finished upgrade and the other the expired trial.
            using (var g = Menu(more: a => a.Data["Weapons"] = new UserDataRecord { Value = "[{\"GunID\":1,\"Timestamp\":" + past + "},{\"GunID\":2,\"TrialTimestamp\":" + past + "}]" }))
            {
                g.Do("wait 2");
                var screen = g.Screen();
                Assert.Contains("trialDesc \"Trial is over\"", screen);
                var weapons = PlayFabManager.Instance.PlayerSettings.Weapons;
                // The finished upgrade raises the first weapon to level 1, and the expired trial
                // clears the second weapon's timestamp to 0.
                Assert.Equal(1, weapons[0].UpgradeLevel);
                Assert.Equal(0, weapons[1].TrialTimestamp);
                g.Do("wait 8");
                // Eight more seconds later, no text whose name ends in Desc remains, so both
                // notices have closed.
                Assert.DoesNotContain("Desc \"", g.Screen());
            }
        }

        // ---------------------------------------------------------------- small popups

        [Fact]
        public void WhatIsNewShowsOncePerVersion()
        {
            // Deleting the key that Menu sets brings the news popup back, and showing it stores
            // the current version. The second Game has the key set, as Menu always does, so the
            // popup stays closed.
            using (var g = Menu(before: () => PlayerPrefs.DeleteKey("LatestVersionPopupWhatIsNewShow")))
            {
                Assert.True(Shown("PopupWhatIsNew"));
                Assert.Equal(Application.version, PlayerPrefs.GetString("LatestVersionPopupWhatIsNewShow"));
            }
            using (var g = Menu())
            {
                Assert.False(Shown("PopupWhatIsNew"));
            }
        }

        [Fact]
        public void RateUsAnswersAreKept()
        {
            foreach (var answer in new[] { "Rate now", "Remind me later", "No, thanks" })
            {
                // The rate-us popup is tracked by a private static, which is reset for each answer
                // so every launch can show it again.
                Fresh(typeof(MainSceneConnection), "isShowRateUsPopup");
                // Five wins and a launch count of 2 are the conditions this test uses to bring the
                // popup up.
                using (var g = Menu(more: a => a.Statistics["NumOfWins"] = 5, before: () => PlayerPrefs.SetInt("LaunchCount", 2)))
                {
                    g.Do("click " + answer);
                    // Rate now and No, thanks both store 1, and Remind me later stores 0. Only
                    // Rate now opens a store link.
                    Assert.Equal(answer == "Remind me later" ? 0 : 1, PlayerPrefs.GetInt("IsRateUs"));
                    Assert.Equal(answer == "Rate now", Engine.OpenedUrls.Any(u => u.StartsWith("market://details?id=", StringComparison.Ordinal)));
                }
            }
        }

        // ---------------------------------------------------------------- widgets

        [Fact]
        public void ButtonsSoundAndTheNotificationSwitchTogglesItsPreference()
        {
            // The second launch allows the notifications, and the switch shows them on.
            using (var g = Menu(before: () => PlayerPrefs.SetInt("AllowNotificationsFlag", 1)))
            {
                g.Do("click BtnOptions");
                // Clicking the options button plays the onPointerClickAudio clip on one of the
                // audio sources.
                Assert.Contains(Engine.FindAll<AudioSource>(), s => s.clip != null && s.clip.name == "onPointerClickAudio");
                // AllowNotificationsFlag set before launch ends up as isAllowNotification 1.
                // Clicking the switch twice turns it off and then back on.
                Assert.Equal(1, PlayerPrefs.GetInt("isAllowNotification"));
                Assert.Contains("On \"On\"", g.Screen());
                Assert.DoesNotContain("Off \"Off\"", g.Screen());
                g.Do("click Notification");
                Assert.Equal(0, PlayerPrefs.GetInt("isAllowNotification"));
                g.Do("click Notification");
                Assert.Contains("On \"On\"", g.Screen());
                Assert.Equal(1, PlayerPrefs.GetInt("isAllowNotification"));
            }
        }

        // ---------------------------------------------------------------- daily bonus

        [Fact]
        public void NextDaysBonusIsOfferedAfterSignInAndClaimed()
        {
            // Day 3 was last claimed 36 hours ago, so the next day's bonus is due, and the popup
            // opens after sign-in with Claim enabled.
            var last = Unix(DateTime.UtcNow.AddHours(-36));
            using (var g = Menu("{\"CurrentLevel\":3,\"DailyBonus\":{\"Day\":3,\"TimeLastRequest\":" + last + "}}"))
            {
                var popup = Popup<PopupDailyBonusView>();
                Assert.True(popup.ClaimBtn.IsInteractable());
                // Item index 2 is the day already reached and index 3 is the one on offer, which
                // shows its effect.
                Assert.True(popup.ItemsDailyBonus[2].View.Status[0].activeSelf);
                Assert.True(popup.ItemsDailyBonus[3].View.FX.activeSelf);
                g.Do("wait 1");
                Assert.Contains("ArrowLeft \"<\"", g.Screen());
                g.Do("click BtnClaim");
                g.Do("wait 1");
                // A claim makes one dailyBonus cloud script call, adds 80 to the CS balance (500
                // to 580), saves day 4 in the progress data and closes the popup.
                Assert.Equal(1, Backend.Calls.Count(c => c.ToString() == "ExecuteCloudScript/dailyBonus")); // once the streak is saved
                Assert.Equal(580, Backend.Current.Currencies["CS"]);
                Assert.Contains("\"Day\":4", Backend.Current.Data["Progress"].Value);
                Assert.Contains("creditsText \"580\"", g.Screen());
                Assert.False(Shown("PopupDailyBonusView"));
            }
        }

        [Fact]
        public void BonusStreakRestartsAfterAMissedDayOrTheFourteenthWaitsADayAndStartsAtDayZero()
        {
            // Each case is a day and the hours since the last claim. For "5 50", the last claim
            // was 50 hours ago: the bonus is offered and the streak restarts at item 0. For "14
            // 36", the bonus is offered from item 0. For "5 12", nothing is due yet. The empty
            // case has no bonus record at all.
            foreach (var streak in new[] { "5 50", "14 36", "5 12", "" })
            {
                var parts = streak.Split(' ');
                // For the empty case Split gives a single empty part. The ternary here and the &&
                // on the next line keep parts[1] from being read.
                var bonus = streak == "" ? "" : ",\"DailyBonus\":{\"Day\":" + parts[0] + ",\"TimeLastRequest\":" + Unix(DateTime.UtcNow.AddHours(-int.Parse(parts[1]))) + "}";
                bool offered = streak != "" && parts[1] != "12";
                using (var g = Menu("{\"CurrentLevel\":3" + bonus + "}"))
                {
                    Assert.Equal(offered, Shown("PopupDailyBonusView"));
                    g.Do("click Home/BtnDailyBonus");
                    Assert.Equal(offered, Popup<PopupDailyBonusView>().ClaimBtn.IsInteractable());
                    if (offered) Assert.True(Popup<PopupDailyBonusView>().ItemsDailyBonus[0].View.FX.activeSelf);
                    // When there is no bonus record, the menu writes a zeroed one back to the
                    // progress data.
                    if (streak == "") Assert.Contains("\"DailyBonus\":{\"TimeLastRequest\":0,\"Day\":0}", Backend.Current.Data["Progress"].Value);
                    // No case claims anything, so the balance stays at 500.
                    Assert.Equal(500, Backend.Current.Currencies["CS"]);
                }
            }
        }

        // ---------------------------------------------------------------- M. options

        [Fact]
        public void OptionsMainPageSendsSupportMailAndTermsAndCloses()
        {
            using (var g = Menu())
            {
                g.Do("click BtnOptions");
                // The support mail opens through a mailto URL. Its subject carries the app name,
                // version and language, and its body carries the player's nickname.
                g.Do("click BtnCustomer");
                var mail = Engine.OpenedUrls.Last();
                Assert.StartsWith("mailto:support@support.example?subject=EvmeTra 1.0 support (EN, ", mail);
                Assert.Contains("Nickname: Falcon", mail);
                g.Do("click BtnTermOfUset");
                Assert.Equal("http://termsofuse.example/tou_deploy_and_destroy_gdpr.html", Engine.OpenedUrls.Last());
                // Back on the main options page leaves options entirely and returns to Home.
                g.Do("click OptionsMain/BtnBack");
                Assert.False(Shown("Options"));
                Assert.True(Shown("Home"));
            }
        }

        [Fact]
        public void InfoPageTakesThePlaceOfTheMainPageUntilBack()
        {
            using (var g = Menu())
            {
                g.Do("click BtnOptions");
                g.Do("click BtnOptionsInfo");
                // The info page replaces the main page instead of opening over it, and its Back
                // button brings the main page back.
                Assert.True(Shown("OptionsInfo"));
                Assert.False(Shown("OptionsMain"));
                g.Do("click OptionsInfo/BtnBack");
                Assert.True(Shown("OptionsMain"));
                Assert.False(Shown("OptionsInfo"));
            }
        }

        [Fact]
        public void ControlsPageSavesSensitivityAndSwitchesRestoresDefaultsAndShowsTheGamepad()
        {
            // Reporting a connected gamepad before start is what lets the gamepad preview button
            // open its popup at the end.
            using (var g = Menu(before: () => UnityStandardAssets.CrossPlatformInput.CrossPlatformInputManager.IsGamePadConnected = true))
            {
                var input = EvmeTra.App.AppController.Instance.Model.InputSettings;
                g.Do("click BtnOptions");
                g.Do("click BtnOptionsControl");
                // The slider value is shown as a percentage and saved as is, so 70 is saved as 70.
                // Defaults put it back to 50 and turn auto aim back on.
                g.Do("slide SensitivityX 70");
                Assert.Contains("sensitivityTextX \"70%\"", g.Screen());
                Assert.Equal(70f, PlayerPrefs.GetFloat("sensitiveX"));
                g.Do("click AutoAimRow/Off");
                Assert.False(input.AutoAim);
                Assert.Contains("LabelOff \"Off\"", g.Screen());
                g.Do("click OptionsControls/BtnDefault");
                Assert.True(input.AutoAim);
                Assert.Equal(50f, PlayerPrefs.GetFloat("sensitiveX"));
                g.Do("click BtnGamepadPreview");
                Assert.True(Shown("PopupGamepadControls"));
            }
        }

        [Fact]
        public void SoundAndDisplayPageSetsVolumesQualityAndEffects()
        {
            using (var g = Menu())
            {
                g.Do("click BtnOptions");
                g.Do("click BtnOptionsSoundAndDisplay");
                // The music slider shows 40% but saves 0.4, the percentage divided by 100.
                // Defaults put it back to 1.
                g.Do("slide MusicVolume 40");
                Assert.Contains("volumeMusicText \"40%\"", g.Screen());
                Assert.Equal(0.4f, PlayerPrefs.GetFloat("musicVolume"), 3);
                // One step up from Auto gives Low, saved as 1. Four steps in all reach Ultra,
                // where the increase button is no longer listed.
                g.Do("click IncreaseQuality");
                Assert.Contains("QualityLabel \"Low\"", g.Screen());
                Assert.Equal(1, PlayerPrefs.GetInt("SettingsDeviceQuality"));
                for (int i = 0; i < 3; i++) g.Do("click IncreaseQuality");
                Assert.Contains("QualityLabel \"Ultra\"", g.Screen());
                Assert.DoesNotContain("IncreaseQuality", g.Screen());
                g.Do("click PostFxRow/On");
                Assert.True(QualityController.Instance.UseGlobalPostFx);
                // Defaults also turn the global post effects off and put quality back to Auto.
                g.Do("click OptionsSoundAndDisplay/BtnDefault");
                Assert.False(QualityController.Instance.UseGlobalPostFx);
                Assert.Contains("QualityLabel \"Auto\"", g.Screen());
                Assert.Equal(1f, PlayerPrefs.GetFloat("musicVolume"));
            }
        }

        [Fact]
        public void LanguagePageSwitchesTheTextsOnScreenAndTheChoiceIsKept()
        {
            using (var g = Menu())
            {
                g.Do("click BtnOptions");
                g.Do("click BtnOptionsLanguage");
                // Choosing German translates the texts already on screen, saves the choice, and
                // leaves German as the only toggle switched on.
                g.Do("click German");
                Assert.Contains("ContainerCustomCurCatName \"Einstellungen\"", g.Screen());
                Assert.Equal("German", PlayerPrefs.GetString("Language"));
                var buttons = Engine.FindAll<EvmeTra.UI.Options.OptionsLanguageView>().Single().LanguageButtons;
                Assert.Equal(new[] { "German" }, buttons.Where(b => b.Toggle.IsOn).Select(b => b.Language));
                g.Do("click OptionsLanguage/BtnBack");
                g.Do("click OptionsMain/BtnBack");
                // Texts opened later, such as the equipment item and weapon names, come out in the
                // new language as well.
                g.Do("click EquipmentBtn");
                Assert.Contains("itemName \"STURMGEWEHR\"", g.Screen());
                g.Do("click EquipmentBtnWeapon");
                Assert.Contains("titleText \"Doppelläufige Schrotflinte\"", g.Screen());
            }
            // A saved choice made before launch is used from the start, so the options heading
            // appears in French.
            using (var g = Menu(before: () => PlayerPrefs.SetString("Language", "French")))
            {
                g.Do("click BtnOptions");
                Assert.Contains("ContainerCustomCurCatName \"Paramètres\"", g.Screen());
            }
        }

        // ---------------------------------------------------------------- localisation

        [Fact]
        public void TextsFollowTheSavedThenTheDeviceLanguageAndFallBackToTheKeyOrEnglish()
        {
            // The device language is a static setting, so finally puts it back to English to keep
            // it from reaching later tests.
            try
            {
                // With no saved choice, the device language (Spanish here) picks the texts and the
                // es_ES locale.
                using (var g = Menu(before: () => Application.systemLanguage = SystemLanguage.Spanish))
                {
                    g.Do("click BtnOptions");
                    Assert.Contains("ContainerCustomCurCatName \"Ajustes\"", g.Screen());
                    var l = Localization.Instance;
                    Assert.Equal("es_ES", l.Locale);
                    // A missing key comes back as the key itself, unless GetValue is given a
                    // fallback, which is then returned. Asking for an unknown language leaves
                    // Spanish in place.
                    Assert.Equal("no_such_key", l.GetValueByKey("no_such_key"));
                    Assert.Equal("x", Localization.GetValue("no_such_key", "x"));
                    l.ChangeLanguage("Klingon");
                    Assert.Equal("Spanish", l.Language);
                    g.Do("click OptionsMain/BtnBack");
                    g.Do("click BtnShop");
                    g.Do("click ShopBtnBoosts");
                    Assert.Contains("title \"Potenciador I\"", g.Screen());
                }
                // A device language this test expects to have no texts falls back to English.
                using (var g = Menu(before: () => Application.systemLanguage = SystemLanguage.Japanese))
                {
                    Assert.Equal("English", Localization.Instance.Language);
                }
            }
            finally
            {
                Application.systemLanguage = SystemLanguage.English;
            }
        }
    }
}
