/*
 * Checks analytics, pushes, the native SDK's calls, cheat detectors, GameOn console commands, the
 * console, the ping view, debug cameras and screen recording. It does so by starting the program
 * through Start and reading what the program leaves behind: AnalyticsLog events, PlayerPrefs,
 * LocalNotification.Scheduled, AndroidDevice.Calls, the log in Game.Output and the screen. Several
 * tests call Program.Start again on the same data folder to see what a relaunch keeps. Until turns
 * Engine.RunUntil's result into an assertion, and Type runs console lines with a short wait after
 * each. Battle tests reuse BattleTests' Battle, Deploy and Player helpers.
 */
using System;
using System.Linq;
using System.Reflection;
using CytaVan;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Core.Amazon.GameOn;
using CytaVan.Plugins.Analytics;
using EvmeTra.UI.Game.Common;
using EvmeTra.UI.ReplayKit;
using EvmeTra.Utils;
using Newtonsoft.Json.Linq;
using PlayerHost;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;
using Xunit;

namespace EvmeTra.Tests
{
    /// <summary>Analytics, local and remote pushes, the native SDK and its rich media, the cheat
    /// detectors, the in-game console and its commands, the debug cameras and screen recording.</summary>
    public class ServicesAndDebugTests
    {
        /// <summary>
        /// The call name is recorded in AndroidDevice.Calls each time the rich media page is shown;
        /// the rich media tests count its entries.
        /// </summary>
        private const string RichMediaShow = "com.cytavan.sdk.richmedia.AMRichMedia.show";

        /// <summary>
        /// Reflection handle on CytaVanSdkBinding's private static instance field, which Start
        /// clears.
        /// </summary>
        private static readonly FieldInfo SdkBinding = typeof(CytaVanSdkBinding).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic);

        /// <summary>Starts the program in a fresh data folder with the given preferences, as a new
        /// process: the native SDK binding is made again, finding this run's listeners.</summary>
        private static Game Start(params string[] prefs)
        {
            return new Game(() =>
            {
                SdkBinding.SetValue(null, null);
                // Each given key is set to 1 before start; for example, Start("TutorialComplete").
                foreach (var key in prefs) PlayerPrefs.SetInt(key, 1);
            });
        }

        private static void Until(Func<bool> condition, float seconds = 10f)
        {
            // RunUntil's false result after the time limit (10 s by default) fails the test here.
            Assert.True(Engine.RunUntil(condition, seconds));
        }


        /// <summary>Runs frames with the internet up until the condition holds. The reachability
        /// probe fetches sites outside this machine, which the network stand-in refuses, so its
        /// flag is held up here.</summary>
        private static string[] Sent()
        {
            // The event keys are returned in logged order, which one test asserts as an exact
            // sequence.
            return AnalyticsLog.Events.Select(e => e.Key).ToArray();
        }

        private static void MainScene(Game game)
        {
            SceneManager.LoadScene(Scenes.Main);
            // One step after the load lets the main scene's objects start.
            game.Do("step");
        }

        private static void ConnectPhoton()
        {
            // The connect call is made only when Photon is neither connected nor connecting, so a
            // second call is avoided when a connection is already under way.
            if (!PhotonNetwork.connected && !PhotonNetwork.connecting) PhotonNetwork.ConnectUsingSettings("1.0_Universal");
            Until(() => PhotonNetwork.connected);
        }

        /// <summary>The tournament API, as the player data load and the main menu's tournament
        /// start make it.</summary>
        private static GameOnAPI GameOn()
        {
            // Touching the singleton before the console lines makes it exist for the GameOn
            // commands.
            return GameOnAPI.Instance;
        }

        private static void Type(Game game, params string[] lines)
        {
            foreach (var line in lines)
            {
                game.Do(line);
                // A 0.3 s wait after each line lets a command's logged result appear before the
                // next line runs.
                game.Do("wait 0.3");
            }
        }

        // ------------------------------------------------------------------ analytics

        [Fact]
        public void AnalyticsCountsTheLaunchKeepsItsQueueOverAPauseAndSendsItOnline()
        {
            using (var game = Start())
            {
                // The first start counts launch 1.
                Assert.Equal(1, PlayerPrefs.GetInt("LaunchCount"));
                game.Do("pause");
                // A pause saves the unsent queue in the UnityAnalyticsEvents pref. After the
                // resume it is sent and the key removed.
                Assert.Contains("First Launch", PlayerPrefs.GetString("UnityAnalyticsEvents"));
                game.Do("resume");
                Until(() => Sent().Contains("First Launch") && !PlayerPrefs.HasKey("UnityAnalyticsEvents"));
            }
        }

        [Fact]
        public void EventsSavedAtAPauseGoWithTheNextEventAfterARestartAndOnceOnlyEventsGoOnce()
        {
            using (var game = Start())
            {
                game.Do("pause");
                // The relaunch on the same folder counts launch 2 and picks up the queue saved at
                // the pause.
                Program.Start(game.DataFolder);
                Assert.Equal(2, PlayerPrefs.GetInt("LaunchCount"));
                var analytics = AnalyticsManager.Instance;
                analytics.TrackGuns("divergent_weapon_7");
                analytics.TrackGuns("divergent_weapon_7");
                analytics.TrackGuns("no_such_weapon");
                Until(() => Sent().Contains("First Rifle Equip"));
                // The expected order is the saved First Launch, then one Guns event and one First
                // Rifle Equip. The repeated equip adds nothing, and the unknown weapon sends
                // nothing.
                Assert.Equal(new[] { "First Launch", "Guns: Divergent Rifle 1", "First Rifle Equip" }, Sent());
            }
        }

        [Fact]
        public void AQuitAfterDeployingIsReportedAsChurnOnTheNextLaunch()
        {
            using (var game = new Game(() =>
            {
                PlayerPrefs.SetInt("TutorialComplete", 1);
                PlayerPrefs.SetInt("Event First Launch", 1);
                // The previous run's last event was Deploy and First Launch is already marked
                // sent, so the only event is the churn report.
                PlayerPrefs.SetString("LastSentEvent", "Deploy");
            }))
            {
                Until(() => Sent().Length > 0);
                Assert.Equal(new[] { "Churn: 1" }, Sent());
            }
        }

        [Fact]
        public void LossStreakCountsRepeatedLossesAndAWinEndsIt()
        {
            using (var game = Start())
            {
                var analytics = AnalyticsManager.Instance;
                analytics.TrackLose();
                // The first loss is not counted. Three losses store 2, so n losses in a row count
                // n − 1, and a win resets the count to 0.
                Assert.Equal(0, analytics.LosesInRowCount);
                analytics.TrackLose();
                analytics.TrackLose();
                Assert.Equal(2, PlayerPrefs.GetInt("LosesInRowCount"));
                analytics.TrackWins(1);
                Assert.Equal(0, PlayerPrefs.GetInt("LosesInRowCount"));
            }
        }

        [Fact]
        public void ABattleMeasuresTheAverageFrameRateOnce()
        {
            using (var game = Start("TutorialComplete"))
            {
                AnalyticsManager.Instance.TrackBattleStart(1);
                // The measurement takes up to 40 s. It is sent once and then marked in the Event
                // Average FPS pref.
                Until(() => Sent().Any(e => e.StartsWith("Average FPS")), 40f);
                Assert.Contains("Average FPS 49", Sent());
                Assert.Equal(1, PlayerPrefs.GetInt("Event Average FPS"));
            }
        }

        // ------------------------------------------------------------------ pushes; SDK

        [Fact]
        public void AllowedPushesScheduleSixtyDaytimeRemindersInTheBackgroundAndCancelThemOnReturn()
        {
            using (var game = Start())
            {
                // The main menu's second-launch check and the options toggle ask for the permission.
                PushManager.Instance.AllowNotifications();
                game.Do("pause");
                var reminders = LocalNotification.Scheduled.ToList();
                // A pause with permission schedules 60 reminders, each titled EvmeTra, between
                // 09:00 and 20:59, the last about 180 days ahead. None shows an untranslated key.
                Assert.Equal(60, reminders.Count);
                Assert.All(reminders, n => Assert.Equal("EvmeTra", n.Title));
                Assert.All(reminders, n => Assert.InRange(n.FireTime.Hour, 9, 20));
                Assert.InRange((reminders.Last().FireTime - DateTime.Now).TotalDays, 179, 181);
                Assert.DoesNotContain(reminders, n => n.Message.StartsWith("push_text"));

                game.Do("resume");
                // The resume cancels every reminder and drops the stored notification ids.
                Assert.Empty(LocalNotification.Scheduled);
                Assert.False(PlayerPrefs.HasKey("PushController_Android_NIDs"));
            }
        }

        [Fact]
        public void TheSdkIsConfiguredWithThePushManagerAndStartsThePushSessionOnlyWithThePermission()
        {
            using (var game = Start())
            {
                var push = PushManager.Instance;
                Assert.Contains("com.cytavan.sdk.general.CytaVanSdk.configure", AndroidDevice.Calls);
                Assert.Contains("com.cytavan.sdk.richmedia.AMRichMedia.startSessionWithOptions", AndroidDevice.Calls);
                // Before permission the SDK is configured and rich media starts, but no push
                // session. A pause schedules nothing.
                Assert.DoesNotContain("com.cytavan.sdk.push.PushService.startSession", AndroidDevice.Calls);
                game.Do("pause");
                Assert.Empty(LocalNotification.Scheduled);
                game.Do("resume");

                push.AllowNotifications();
                Assert.Equal(1, PlayerPrefs.GetInt("isAllowNotification"));
                Assert.Contains("com.cytavan.sdk.push.PushService.startSession", AndroidDevice.Calls);
            }
        }

        [Fact]
        public void AnAppOpenedFromAPushHandsItsMessageToThePushListeners()
        {
            string received = null;
            Action<string> listener = r => received = r;
            // The listener hangs on a static event before the launch so the opening push reaches
            // it; finally removes it so later tests don't receive it.
            PushService.didReceiveRemoteNotificationEvent += listener;
            try
            {
                using (new Game(() =>
                {
                    AndroidDevice.IntentExtras["com.cytavan.sdk.richmedia.PUSH_ACTION"] = true;
                    AndroidDevice.IntentExtras["com.cytavan.sdk.richmedia.PUSH_MESSAGE"] = "Your free crate is ready";
                }))
                {
                    var push = JObject.Parse(received);
                    Assert.Equal("Your free crate is ready", (string)push["message"]);
                    // Lower-casing accepts either "True" or "true" for the flag.
                    Assert.Equal("true", ((string)push["waking"]).ToLowerInvariant());
                }
            }
            finally
            {
                PushService.didReceiveRemoteNotificationEvent -= listener;
            }
        }

        // ------------------------------------------------------------------ rich media

        [Fact]
        public void ComingBackToTheMainSceneShowsTheRichMediaPageOncePerTrip()
        {
            using (var game = Start())
            {
                MainScene(game);
                game.Do("pause");
                game.Do("resume");
                // A resume while in the main scene shows the page. A second resume without a pause
                // adds no second show call.
                game.Do("wait 1.5");
                Assert.Contains("RichMediaService didClose", game.Output.ToString());
                game.Do("resume");
                game.Do("wait 1.5");
                Assert.Single(AndroidDevice.Calls, RichMediaShow);
            }
        }

        [Fact]
        public void TheRichMediaPageIsNotShownOutsideTheMainScene()
        {
            using (var game = Start())
            {
                // A trip taken before the main scene loads shows no page, even after the scene is
                // loaded.
                game.Do("pause");
                game.Do("resume");
                MainScene(game);
                game.Do("wait 1.5");
                Assert.DoesNotContain(RichMediaShow, AndroidDevice.Calls);
            }
        }

        // ------------------------------------------------------------------ cheat detectors

        [Fact]
        public void ACheatDetectedInTheMainSceneDropsTheConnectionAndDeniesAccess()
        {
            using (var game = Start())
            {
                MainScene(game);
                ConnectPhoton();
                Assert.DoesNotContain("Access denied", game.Screen());
                game.Do("cheat speedhack");
                // In the main scene a detected speed hack drops the Photon connection and shows
                // the access-denied popup.
                Until(() => !PhotonNetwork.connected);
                Assert.Contains("popupAccessDenied \"Access denied\"", game.Screen());
            }
        }

        [Fact]
        public void EveryDetectorDeniesAccessAndTheSplashSceneKeepsTheConnection()
        {
            foreach (var cheat in new[] { "injection", "obscured" })
            {
                using (var game = Start())
                {
                    ConnectPhoton();
                    // Outside the main scene the injection and obscured detectors show the popup
                    // but leave the connection up.
                    game.Do("cheat " + cheat);
                    game.Do("step 5");
                    Assert.True(PhotonNetwork.connected);
                    Assert.Contains("popupAccessDenied \"Access denied\"", game.Screen());
                }
            }
        }

        // ------------------------------------------------------------------ GameOn

        [Fact]
        public void TheGameOnTokenIsKeptAndSignsThePlayerInAfterARestart()
        {
            using (var game = Start())
            {
                GameOn();
                Type(game, "goreg");
                // Registration stores the player token in prefs and logs it.
                string token = PlayerPrefs.GetString("GameOn::PlayerToken");
                Assert.Contains("RegisterPlayer() playerToken = " + token, game.Output.ToString());
                Assert.NotEqual(string.Empty, token);

                Program.Start(game.DataFolder);
                GameOn();
                // After a relaunch the stored token is reused ("already registered") and
                // authentication succeeds with it.
                Type(game, "goreg", "goauth");
                Assert.Contains("The player has already registered! playerToken = " + token, game.Output.ToString());
                Assert.True(GameOn().IsAuthenticatedPlayer());
            }
        }

        [Fact]
        public void GameOnConsoleCommandsPlayATournamentMatch()
        {
            using (var game = Start())
            {
                GameOn();
                // The commands run in the order a tournament match needs: register and
                // authenticate, list and pick a tournament, enter, enter the match, submit a
                // score, then read the leaderboard.
                Type(game, "goreg", "goauth", "gotmlist", "gotm", "gopz", "gotme", "gome", "goss", "gogl");
                var log = game.Output.ToString();
                Assert.Contains("GetTournaments() tournaments 2", log);
                Assert.Contains("GetTournamentDetails() is successfully completed.", log);
                Assert.Contains("GetPrizeDetails() is successfully completed.", log);
                Assert.Contains("EnterTournament() is successfully completed. lastMatchId = match-tournament-1", log);
                Assert.Contains("EnterMatch() is successfully completed.", log);
                Assert.Contains("SubmitScore() is successfully completed. score = 25", log);
                Assert.Contains("GetLeaderboard() is successfully completed.", log);
                Assert.DoesNotContain("GameOnAPIError", log);
            }
        }

        [Fact]
        public void GameOnCommandsAskForTheirListingARegistrationAndASession()
        {
            using (var game = Start())
            {
                GameOn();
                // Run out of order, each command logs what it lacks: no listed tournament or
                // match, no token, no login.
                Type(game, "gotm", "gome", "goauth", "gotmlist");
                var log = game.Output.ToString();
                Assert.Contains("[gotm] lastTournamentId is null. You need to call 'gotmlist' first.", log);
                Assert.Contains("[gome] lastMatchId is null. You need to call 'gomlist' first.", log);
                Assert.Contains("GameOnAPIError(0): AuthenticatePlayer() playerToken is empty!", log);
                Assert.Contains("GameOnAPIError(0): GetTournaments() Must be logged in", log);
            }
        }

        // ------------------------------------------------------------------ console

        [Fact]
        public void TheConsoleTakesTheLinesThePlayerDoesNotKnowAndListsItsCommands()
        {
            // A later launch: the first launch's event is not sent again.
            using (var game = Start("Event First Launch"))
            {
                // The console lists showInternetStatus with help and answers bare
                // showInternetStatus with its usage. An unknown line is reported.
                Type(game, "help", "showInternetStatus", "no_such_command");
                var log = game.Output.ToString();
                Assert.Contains("[console] showInternetStatus - Show Internet Status", log);
                Assert.Contains("[showInternetStatus] For enable output status of Connection enter: \"showInternetStatus 1\"", log);
                Assert.Contains("unknown command: no_such_command", log);
            }
        }

        [Fact]
        public void ThePingViewShowsThePingCounterInItsColour()
        {
            using (var game = BattleTests.Battle(GameMode.TDM))
            {
                var text = GameObject.Find("GameUI/HUD/Ping/PingText").GetComponent<Text>();
                // The ping text reads the current ping plus " MS", coloured green.
                Assert.Equal(PhotonNetwork.GetPing() + " MS", text.text);
                Assert.Equal(Color.green, text.color);
            }
        }

        [Fact]
        public void ConsoleCommandsShowTheConnectionStatusAndThePlayerDataAndSetTheTrialTime()
        {
            using (var game = Start())
            {
                MainScene(game);
                // trial_time 5 sets the store's test trial time; a bare trial_time is rejected.
                Type(game, "psdata", "trial_time 5", "trial_time");
                // showInternetStatus 1 turns status output on, 0 turns it off and 2 is an error.
                Type(game, "showInternetStatus 1", "wait 3", "showInternetStatus 0", "showInternetStatus 2");
                var log = game.Output.ToString();
                Assert.Contains("[showInternetStatus] showconnectionStatus set to true", log);
                Assert.Contains("CheckInternetService::OnInternetConnectionAppear Internet connection", log);
                Assert.Contains("[showInternetStatus] showconnectionStatus set to false", log);
                Assert.Contains("[showInternetStatus] ERROR!!!", log);
                Assert.Contains("[psdata] (null)", log);
                Assert.Contains("[trial_time] OK!", log);
                Assert.Equal(5, PlayFabManager.Instance.PlayFabStore.TrialTimeForTest);
                Assert.Contains("[trial_time] argument is undefined", log);
            }
        }

        // ------------------------------------------------------------------ debug cameras

        [Fact]
        public void DebugCamerasFlyWithTheKeysAndTheMoveAxesAndTakeOverTheMainCamera()
        {
            using (var game = BattleTests.Battle(GameMode.TDM))
            {
                BattleTests.Deploy(game);
                var main = BattleTests.Player.GetComponentInChildren<Camera>();
                // The map holds them switched off; a developer switches them on.
                var spectator = Engine.FindAll<bl_SpectatorCamera>().Single().gameObject;
                var free = Engine.FindAll<FreeTestCameraController>().Single().gameObject;
                Assert.False(spectator.activeSelf || free.activeSelf);
                spectator.SetActive(true);
                free.SetActive(true);
                game.Do("key W");
                game.Do("key E");
                // W and E together leave the spectator camera at (0, 0.4, 0.4).
                Assert.True(Vector3.Distance(new Vector3(0f, 0.4f, 0.4f), spectator.transform.position) < 1e-4f);

                // A positive Horizontal axis moves the free camera to positive x, and the player's
                // own camera is disabled.
                CrossPlatformInputManager.SetAxis("Horizontal", 1f);
                game.Do("step");
                Assert.False(main.enabled);
                Assert.True(free.transform.position.x > 0f);
            }
        }

        // ------------------------------------------------------------------ screen recording

        [Fact]
        public void ScreenRecordingStaysOffAndTheChosenModeIsKept()
        {
            using (var game = Start())
            {
                var replay = ReplayKitManager.Instance;
                // Screen recording is not available here, and the J key starts nothing.
                Assert.False(replay.APIAvailable);
                replay.Settings.IsAutoRecord = true;
                replay.SaveReplayKitSettings();
                game.Do("key J");

                // The saved auto-record choice survives the relaunch, and manual recording stays
                // off.
                Program.Start(game.DataFolder);
                Assert.True(ReplayKitManager.Instance.Settings.IsAutoRecord);
                Assert.False(ReplayKitManager.Instance.Settings.IsManualRecord);
            }
        }
    }
}
