/*
 * Drives the whole program through tournament scenarios and checks its screen text, popups, saved
 * cloud data and server state. Each test builds its world inside the callback passed to Start.
 * That callback first resets the orchestrator's statics and marks the tutorial done, then adds a
 * returning account, its saved tournament state, scores and schedules before the game runs. The
 * test then steps the game with wait, click and key commands. It reads the flattened screen, the
 * output log and the account's data records to assert the result.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using CodeStage.AntiCheat.Storage;
using CytaVan.Common.UI;
using CytaVan.Common.Utils.PlayFab;
using CytaVan.Core.Amazon.GameOn;
using GameOn.StandIn;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;
using PlayFab.StandIn;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace EvmeTra.Tests
{
    /// <summary>Tournaments: the GameOn client and its orchestrator, the career and
    /// tournament modes, the tournament leaderboard, popups, schedule, results and prizes.</summary>
    public class TournamentTests
    {
        /// <summary>
        /// The GameOn token that Scored stores on the device and registers with the server as the
        /// player "me".
        /// </summary>
        private const string Token = "gameon-token-falcon";

        // ---------------------------------------------------------------- helpers

        /// <summary>The program as a player who has played the tutorial starts it.</summary>
        private static Game Start(Action before = null)
        {
            // The callback runs inside the new game before it starts, so the resets below land
            // before any script reads them.
            return new Game(() =>
            {
                // The orchestrator's statics as a new process has them.
                foreach (var f in typeof(GameOnManager).GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!f.FieldType.IsValueType) f.SetValue(null, null);
                // The loop above left this string null, and it is set to empty instead, as a fresh
                // process has it.
                GameOnManager.currentMatchId = string.Empty;
                // A bool, so the loop did not reset it; cleared here so an earlier test's results
                // run does not carry over.
                GameOnManager.resultsInProcess = false;
                // Also a value type the loop leaves alone; set to true on each start.
                typeof(EvmeTra.UI.Menu.Home.HomeController).GetField("showPopupGameMode", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, true);
                // Marks the tutorial as played, so the first run goes to the menu rather than the
                // tutorial match that TutorialTests covers.
                PlayerPrefs.SetInt("TutorialComplete", 1);
                if (before != null) before();
            });
        }

        /// <summary>A player of the given level who signed in on this device before and has read
        /// the consent; with a tournament, one who plays it (a JSON of the saved tournament
        /// state's fields).</summary>
        private static Account Returning(int level = 7, string tournament = null)
        {
            // With the consent flag set, the consent step that the first-start test clicks through
            // by hand does not appear.
            PlayerPrefs.SetInt("DAndDGDPRIsRead", 1);
            var a = Backend.AddAccount("Falcon");
            a.Logins["Google"] = "standin-server-auth-code-1";
            // The level decides access to tournaments: the locked-tournament test shows level 5 is
            // required, so the default of 7 is above it.
            a.Data["Progress"] = new UserDataRecord { Value = "{\"CurrentLevel\":" + level + ",\"Experience\":6100}" };
            // Without a tournament, the account has no saved tournament record, and
            // Saved("Tournament") would throw until the game writes one.
            if (tournament != null) a.Data["Tournament"] = new UserDataRecord { Value = tournament };
            return a;
        }

        /// <summary>The saved state of a player in the running tournament.</summary>
        private static string Playing(string extra = "")
        {
            // The end time is six days ahead in Unix milliseconds. The extra text goes before the
            // closing brace, so it must begin with a comma, as in ",\"winsForSkins\":3".
            return "{\"currentTournament\":\"tournament-1\",\"isNeedShowPopupInfo\":false,\"dateEnd\":" + Ms(DateTime.Now.AddDays(6)) + extra + "}";
        }

        /// <summary>This device signed in to GameOn before as the player with the token, who
        /// scored in the running tournament; others scored there too.</summary>
        private static void Scored(long score, params object[] others)
        {
            // Stores the token on the device, so the game signs in to GameOn as "me" without
            // registering.
            ObscuredPrefs.SetString("GameOn::PlayerToken", Token);
            Server.AddScore("tournament-1", "me", score, Token);
            // The others come in name/score pairs: "Raven", 900, "Kestrel", 300 adds two players.
            // An odd count fails on others[i + 1].
            for (int i = 0; i < others.Length; i += 2)
                Server.AddScore("tournament-1", Nick((string)others[i]), Convert.ToInt64(others[i + 1]));
        }

        private static string Nick(string name)
        {
            // Other players are stored under their nickname data as JSON, and the leaderboard
            // shows the NickName from it.
            return JsonConvert.SerializeObject(new GameOnManager.TournamentNicknameData { NickName = name, KillSignImgName = "image_killsign_01", KillSignColor = "FF4040" });
        }

        /// <summary>
        /// Takes a local DateTime through its local offset to Unix milliseconds. It returns a
        /// double because the saved JSON holds dateEnd as a number.
        /// </summary>
        private static double Ms(DateTime t) { return new DateTimeOffset(t).ToUnixTimeMilliseconds(); }

        /// <summary>Up to the menu, with the what's-new popup of a returning player closed.</summary>
        private static void Menu(Game g)
        {
            // Nine waits bring a returning player past loading to the menu. The what's-new popup
            // may show there, and Escape closes it.
            g.Do("wait 9");
            if (Shown<EvmeTra.UI.Menu.Popups.PopupWhatIsNew>()) g.Do("key Escape");
            g.Do("wait 1");
        }

        private static bool Shown<T>() where T : PopupView
        {
            // A popup that was never created is not registered, so null counts as not shown.
            var p = PopupManager.Instance.GetRegisteredPopup<T>();
            return p != null && p.gameObject.activeInHierarchy;
        }

        /// <summary>The screen with its layout flattened: one space between the items.</summary>
        private static string Flat(Game g) { return System.Text.RegularExpressions.Regex.Replace(g.Screen(), @"\s+", " "); }

        /// <summary>
        /// Parses the current account's cloud record. It throws if the key is absent, which is why
        /// some checks test ContainsKey first.
        /// </summary>
        private static JObject Saved(string key) { return JObject.Parse(Backend.Current.Data[key].Value); }

        // ---------------------------------------------------------------- client, orchestration

        [Fact]
        public void FirstStartRegistersWithGameOnAndTheMenuShowsTheRunningTournament()
        {
            using (var g = Start())
            {
                // No Returning account, so the consent and sign-in steps are clicked through by
                // hand.
                g.Do("wait 6");
                g.Do("click Agree");
                g.Do("click Continue");
                g.Do("wait 2");
                g.Do("click SignInButton");
                g.Do("wait 4");
                var screen = g.Screen();
                Assert.Contains("TournamentName \"Weekly Tournament\"", screen);
                // Only the text up to the minutes is compared, since the seconds of the
                // just-under-six-days countdown keep ticking.
                Assert.Contains("GameModeActiveLiveTime \"5d 23:59:", screen);
                Assert.Contains("GameModeBtn [button]", screen);
                string token = ObscuredPrefs.GetString("GameOn::PlayerToken", "");
                Assert.StartsWith("gameon-token-", token);
                // The new token is also saved in the cloud progress, and that copy is what lets a
                // new install sign in as the same player in the next test.
                Assert.Equal(token, (string)Saved("Progress")["tournamentToken"]);
                Assert.True(GameOnAPI.Instance.IsAuthenticatedPlayer());
                Assert.Empty(Engine.Exceptions);
            }
        }

        [Fact]
        public void ATokenKeptInTheCloudSignsInAsTheSamePlayerOnANewInstall()
        {
            using (var g = Start(() =>
            {
                // Progress is replaced by one holding the token, and the device has no token. So
                // the 420 score and the match can only be reached through the cloud copy.
                Returning(7, Playing()).Data["Progress"].Value = "{\"CurrentLevel\":7,\"tournamentToken\":\"" + Token + "\"}";
                Server.AddScore("tournament-1", "me", 420, Token);
            }))
            {
                Menu(g);
                Assert.Contains("BattleNowPlayerScore \"420\"", g.Screen());
                Assert.Equal(Token, ObscuredPrefs.GetString("GameOn::PlayerToken", ""));
                Assert.Equal("match-tournament-1", GameOnManager.currentMatchId);
            }
        }

        [Fact]
        public void ARefusedSignInLeavesTheMenuWithoutATournament()
        {
            // The server knows no player with this token, so the GameOn sign-in is refused. The
            // menu still shows the PlayFab name but no tournament.
            using (var g = Start(() => { Returning(7); ObscuredPrefs.SetString("GameOn::PlayerToken", "unknown"); }))
            {
                Menu(g);
                var screen = g.Screen();
                Assert.Contains("GameModeInactiveBtn [button]", screen);
                Assert.DoesNotContain("GameModeBtn [button]", screen);
                Assert.Contains("playerName \"Falcon\"", screen);
                Assert.Null(GameOnManager.CurrentTournamentInfo);
            }
        }

        [Fact]
        public void TheMenuFollowsThePlayersOwnTournamentElseTheRunningOneElseTheNextOne()
        {
            var now = DateTime.Now;
            // The player's saved tournament is tournament-2, scheduled as running. The name shown
            // is therefore tournament-2's, not that of tournament-1.
            using (var g = Start(() => { Returning(7, Playing().Replace("tournament-1", "tournament-2")); Server.SetSchedule("tournament-2", now.AddDays(-1), now.AddDays(9)); }))
            {
                Menu(g);
                Assert.Contains("TournamentName \"Next Weekly Tournament\"", g.Screen());
            }
            // No saved tournament, and tournament-2 is scheduled as running; the menu shows
            // tournament-2's name.
            using (var g = Start(() => { Returning(7); Server.SetSchedule("tournament-2", now.AddDays(-1), now.AddDays(2)); }))
            {
                Menu(g);
                Assert.Contains("TournamentName \"Next Weekly Tournament\"", g.Screen());
            }
            // Tournament-1 ended two days ago, so the menu turns to the next one and counts down
            // to its start instead of its end.
            using (var g = Start(() => { Returning(7); Server.SetSchedule("tournament-1", now.AddDays(-9), now.AddDays(-2)); }))
            {
                Menu(g);
                var screen = g.Screen();
                Assert.Contains("TournamentName \"Next Weekly Tournament\"", screen);
                Assert.Contains("GameModeActiveUpcomingTime \"6d 23:59:", screen);
            }
        }

        [Fact]
        public void BattleNowShowsTheControlsOnceThenEntersTheTournamentMatch()
        {
            using (var g = Start(() => { Returning(7, Playing()); }))
            {
                Menu(g);
                g.Do("click TournamentLeaderboardBtn");
                g.Do("click BtnBattleNow");
                // The controls popup stands between the button and the match the first time.
                Assert.True(Shown<EvmeTra.UI.Popups.PopupTournamentControlsView>());
                g.Do("click GotIt");
                // Closing it stores the flag as 0, so later battles skip the popup.
                Assert.Equal(0, PlayerPrefs.GetInt("showTournamentControlsInfo", 1));
                Assert.True(Engine.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name.StartsWith("Battle_"), 30));
                Assert.Equal("match-tournament-1", GameOnManager.currentMatchId);
                // The tournament match is made as a free-for-all room marked as a tournament in
                // its custom properties.
                Assert.Equal("FFA", (string)PhotonNetwork.room.CustomProperties["GameMode"]);
                Assert.True((bool)PhotonNetwork.room.CustomProperties["Tournament"]);
                g.Do("gomlist");
                // The console command prints GameOn's match list, and the steps give the reply
                // time to reach the output.
                g.Do("step 3");
                Assert.Contains("\"matchId\":\"match-tournament-1\",\"attemptsRemaining\":999", g.Output.ToString());
                // The opponent leaves; another who joins within the grace time keeps the match going.
                var raven = PhotonStandIn.AddRemotePlayer("Raven");
                // The room waits until an opponent is present. Its Waiting property turns false
                // when the match starts.
                Assert.True(Engine.RunUntil(() => !(bool)PhotonNetwork.room.CustomProperties["Waiting"], 60), "the match starts");
                PhotonStandIn.RemoveRemotePlayer(raven);
                // Five seconds without an opponent; another joins within the grace time, so after
                // fifteen more seconds the match must still be running.
                g.Do("wait 5");
                PhotonStandIn.AddRemotePlayer("Moth");
                g.Do("wait 15");
                Assert.False(UnityEngine.Object.FindObjectOfType<bl_RoomMenu>().IsFinish, "the match goes on");
            }
        }

        [Fact]
        public void WithoutAttemptsLeftTheMatchIsNotEnteredAndTheMenuStays()
        {
            using (var g = Start(() =>
            {
                Returning(7, Playing());
               
                // With the controls popup marked as seen, Battle Now goes straight to entering the
                // match.
                PlayerPrefs.SetInt("showTournamentControlsInfo", 0);
                // No attempts are left on the server, so entering the match is refused, and the
                // log line and the unchanged scene show it.
                Server.SetAttempts("tournament-1", 0);
            }))
            {
                Menu(g);
                g.Do("click TournamentLeaderboardBtn");
                g.Do("click BtnBattleNow");
                g.Do("wait 3");
                Assert.Contains("BattleNow() cannot enter the match.", g.Output.ToString());
                Assert.Equal(PlayerHost.Scenes.Main, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
                Assert.False(PhotonNetwork.inRoom);
            }
        }

        // ---------------------------------------------------------------- mode switch

        [Fact]
        public void GameModeButtonSwitchesToTheTournamentAndBack()
        {
            using (var g = Start(() => Returning(7)))
            {
                Menu(g);
                // In career mode the menu has no tournament leaderboard button.
                Assert.DoesNotContain("TournamentLeaderboardBtn", g.Screen());
                g.Do("click GameModeBtn");
                g.Do("wait 8");
                var screen = g.Screen();
                Assert.Contains("TournamentLeaderboardBtn [button]", screen);
                Assert.Contains("BtnTournamentRewards [button]", screen);
                Assert.Equal("tournament-1", (string)Saved("Tournament")["currentTournament"]);
                // Switching writes the saved state with the info popup flag turned off, so the
                // popup that opens now does not open again.
                Assert.False((bool)Saved("Tournament")["isNeedShowPopupInfo"], "the info popup shows once");
                // Precision 0 compares the saved end and the tournament's end after rounding to
                // whole milliseconds.
                Assert.Equal(Ms(GameOnManager.CurrentTournamentInfo.dateEnd), (double)Saved("Tournament")["dateEnd"], 0);
                // Escape closes the info popup opened by the switch, so the mode button can be
                // clicked again.
                g.Do("key Escape");
                g.Do("click GameModeBtn");
                g.Do("wait 8");
                Assert.DoesNotContain("TournamentLeaderboardBtn", g.Screen());
                // Leaving empties the current tournament and keeps its id as the last one.
                Assert.Equal("", (string)Saved("Tournament")["currentTournament"]);
                Assert.Equal("tournament-1", (string)Saved("Tournament")["lastTournament"]);
            }
        }

        [Fact]
        public void OnALaterLaunchTheModePopupOffersTheRunningTournament()
        {
            // Below the required level the popup holds no tournament button.
            foreach (var level in new[] { 1, 7 })
                using (var g = Start(() => { PlayerPrefs.SetInt("LaunchCount", 2); Returning(level); }))
                {
                    g.Do("wait 9");
                    Assert.True(Shown<EvmeTra.UI.Popups.PopupGameModeView>());
                    Assert.Contains("currentEventTimeText \"5d 23:59:", Flat(g));
                    g.Do("click TournamentButton");
                    g.Do("wait 8");
                    // Only the level-7 player ends up in tournament-1; at level 1 the click
                    // changes nothing, and the record may not exist at all, hence the ContainsKey
                    // check.
                    Assert.Equal(level == 7, Backend.Current.Data.ContainsKey("Tournament") && (string)Saved("Tournament")["currentTournament"] == "tournament-1");
                }
        }

        [Fact]
        public void ATournamentOfOtherUniversesMovesThePlayerToItsFirstOne()
        {
            var now = DateTime.Now;
            using (var g = Start(() =>
            {
                Returning(7);
                // Tournament-1 ended and tournament-2 is running, so switching joins tournament-2.
                Server.SetSchedule("tournament-1", now.AddDays(-9), now.AddDays(-2));
                Server.SetSchedule("tournament-2", now.AddDays(-1), now.AddDays(2));
            }))
            {
                Menu(g);
                g.Do("click GameModeBtn");
                g.Do("wait 8");
                // Joining it changes the loadout to 1, both in the cloud record and in the
                // in-memory settings, and both are checked.
                Assert.Equal("1", Backend.Current.Data["CurrentLoadout"].Value);
                Assert.Equal(1, PlayFabManager.Instance.PlayerSettings.CurrentLoadout);
                Assert.Equal("tournament-2", (string)Saved("Tournament")["currentTournament"]);
                Assert.Empty(Engine.Exceptions);
            }
        }

        // ---------------------------------------------------------------- leaderboard

        [Fact]
        public void TournamentLeaderboardListsThePlayersByScoreWithThePlayersOwnPlace()
        {
            // Scores are 900, 500 and 300, so the player, with 500, is second.
            using (var g = Start(() => { Returning(7, Playing()); Scored(500, "Raven", 900, "Kestrel", 300); }))
            {
                Menu(g);
                var home = g.Screen();
                Assert.Contains("BattleNowPlayerScore \"500\"", home);
                Assert.Contains("leaderboardRank1_100Text \"2\"", home);
                g.Do("click TournamentLeaderboardBtn");
                g.Do("wait 1");
                var board = Flat(g);
                // The daily bonus button is hidden while the board is open and comes back after
                // BtnBack.
                Assert.DoesNotContain("BtnDailyBonus", board);
                Assert.Contains("Me RankPosition2 rank \"2\" nickname \"Falcon\" rating \"500\"", board);
                // The rows follow the score order, and BtnBack directly after Row3 shows the list
                // holds no other rows.
                Assert.Contains("Row1 RankPosition1 rank \"1\" nickname \"Raven\" rating \"900\" Row2 RankPosition2 rank \"2\" nickname \"Falcon\" rating \"500\" "
                    + "Row3 RankPosition3 rank \"3\" nickname \"Kestrel\" rating \"300\" BtnBack", board);
                g.Do("click BtnBack");
                Assert.Contains("BtnDailyBonus", g.Screen());
                Assert.Empty(Engine.Exceptions);
            }
        }

        [Fact]
        public void BelowTheTop25TheLeaderboardShowsAPercentOfThe25thScore()
        {
            // Twenty-six others score 101 to 126, so the 25th best is 102. The player's 50 is 50 /
            // 102 ≈ 49 percent of it.
            using (var g = Start(() => { Returning(7, Playing()); Scored(50, Enumerable.Range(1, 26).SelectMany(i => new object[] { "P" + i, 100 + i }).ToArray()); }))
            {
                Menu(g);
                Assert.Contains("leaderboardRankPercentText \"49\"", g.Screen());
                g.Do("click TournamentLeaderboardBtn");
                g.Do("wait 1");
                var board = Flat(g);
                Assert.Contains("Me RankPercentile rank \"49\"", board);
                // The board lists up to the 25th row while the player's own row shows the percent.
                Assert.Contains("Row25", board);
            }
        }

        [Fact]
        public void WithoutAMatchTheLeaderboardButtonOffersMembership()
        {
            // No score is added, so the player has no match in the tournament, and the leaderboard
            // button offers membership instead.
            using (var g = Start(() => Returning(7, Playing())))
            {
                Menu(g);
                g.Do("click TournamentLeaderboardBtn");
                Assert.True(Shown<EvmeTra.UI.Popups.PopupTournamentBecomeMember>());
                g.Do("click BtnLater");
                Assert.False(Shown<EvmeTra.UI.Popups.PopupTournamentBecomeMember>());
            }
        }

        // ---------------------------------------------------------------- popups

        [Fact]
        public void TournamentInfoLeadsToThePrizesOfEachRankRange()
        {
            using (var g = Start(() => Returning(7, Playing())))
            {
                Menu(g);
                // The home screen's prize carousel starts at the first rank range; NextReward
                // moves it to the second.
                Assert.Contains("TournamentRewardsTitle \"Gold prize\" NextReward [button] TournamentRewardsRank \"1-1\"", Flat(g));
                g.Do("click NextReward");
                Assert.Contains("TournamentRewardsTitle \"Silver prize\" NextReward [button] TournamentRewardsRank \"2-3\"", Flat(g));
                g.Do("click TournamentInfoBtn");
                // Opening the rewards from the info popup closes the info popup.
                g.Do("click BtnTournamentRewards");
                Assert.False(Shown<EvmeTra.UI.Popups.PopupTournamentInfoView>());
                var screen = Flat(g);
                Assert.Contains("Title \"Gold prize\" Description \"This set includes:\\nChrome skin\\n\" rank \"1-1\"", screen);
                Assert.Contains("Title \"Silver prize\" Description \"This set includes:\\nRed skin\\n\" rank \"2-3\"", screen);
                Assert.Contains("Title \"Bronze prize\" Description \"A tournament prize with gold and items.\" rank \"4-25\"", screen);
                // None of the three tournament skins is open yet.
                Assert.Contains("itemName \"Tournament skins\" openSkins \"0\" maxSkins \"3\"", screen);
            }
        }

        [Fact]
        public void ReachingTheRequiredLevelUnlocksTournamentsAfterTheLevelUp()
        {
            // A static that Start does not reset. Setting it to 4 below the account's level of 5
            // makes the menu see a level-up into the required level.
            MainSceneConnection.oldLevelNumber = 4;
            using (var g = Start(() => Returning(5)))
            {
                Menu(g);
                Assert.True(Shown<EvmeTra.UI.Popups.PopupNewExperienceLevelView>());
                // The unlocked popup waits for the level-up popup to close.
                g.Do("key Escape");
                g.Do("wait 1");
                Assert.True(Shown<EvmeTra.UI.Popups.PopupTournamentUnlockedView>());
            }
        }

        [Fact]
        public void BelowTheRequiredLevelTheTournamentIsLocked()
        {
            // Level 3 is below the required 5, so the mode button opens the locked popup.
            using (var g = Start(() => Returning(3)))
            {
                Menu(g);
                g.Do("click GameModeBtn");
                g.Do("wait 2");
                var screen = g.Screen();
                Assert.True(Shown<EvmeTra.UI.Popups.PopupTournamentLockedView>());
                Assert.Contains("tournamentCurrentLevel \"3\"", screen);
                Assert.Contains("tournamentRequiredLevel \"5\"", screen);
                Assert.Contains("liveCountdown \"5d 23:59:", screen);
                // Passes whether the record is missing or its current tournament is empty.
                Assert.False(Backend.Current.Data.ContainsKey("Tournament") && (string)Saved("Tournament")["currentTournament"] != "");
            }
        }

        // ---------------------------------------------------------------- schedule and end

        /// <summary>Runs frames until the player's data is loaded, before the menu asks GameOn
        /// for its tournaments.</summary>
        private static void UntilSignedIn()
        {
            // The second argument bounds the wait; the assertion fails if the player's data is not
            // loaded by then.
            Assert.True(Engine.RunUntil(() => PlayFabManager.IsAlive && PlayFabManager.Instance.PlayerSettings != null, 20));
        }

        /// <summary>
        /// Waits on the wall clock, not on frames, because the schedule is set in real time. No
        /// frames run while it sleeps.
        /// </summary>
        private static void Until(DateTime time)
        {
            while (DateTime.Now < time) Thread.Sleep(50);
        }

        [Fact]
        public void TheNextTournamentCountsDownAndIsEnteredWhenItStarts()
        {
            using (var g = Start(() => Returning(7)))
            {
                UntilSignedIn();
                // The schedule is set after sign-in but before the menu asks GameOn, so the menu
                // sees a tournament starting four seconds later.
                var start = DateTime.Now.AddSeconds(4);
                Server.SetSchedule("tournament-1", start, start.AddDays(1));
                Menu(g);
                // Under ten seconds remain, so the countdown reads "00:00:0" followed by the last
                // digit.
                Assert.Contains("GameModeActiveUpcomingTime \"00:00:0", g.Screen());
                g.Do("click GameModeBtn");
                Assert.Contains("countdown \"00:00:0", g.Screen());
                // Once the start time has passed, the waiting player is moved into the tournament.
                Until(start);
                g.Do("wait 8");
                Assert.Equal("tournament-1", (string)Saved("Tournament")["currentTournament"]);
                Assert.Contains("TournamentLeaderboardBtn [button]", g.Screen());
            }
        }

        [Fact]
        public void InTheLastMinutesABattleIsRefusedWithTheTimeLeft()
        {
            // Five minutes before the end, a battle is refused, and the popup counts down the time
            // left, just under five minutes.
            using (var g = Start(() => { Returning(7, Playing()); Server.SetSchedule("tournament-1", DateTime.Now.AddDays(-1), DateTime.Now.AddMinutes(5)); }))
            {
                Menu(g);
                g.Do("click TournamentLeaderboardBtn");
                g.Do("click BtnBattleNow");
                Assert.True(Shown<EvmeTra.UI.Popups.PopupTournamentExpiredView>());
                Assert.Contains("liveCountdown \"00:04:", g.Screen());
            }
        }

        [Fact]
        public void AFinishedTournamentSendsThePlayerBackToCareerAndShowsTheResults()
        {
            using (var g = Start(() => { Returning(7, Playing()); Scored(500, "Raven", 300); }))
            {
                UntilSignedIn();
                // The tournament ends three seconds later, after the menu has loaded it as
                // running.
                var end = DateTime.Now.AddSeconds(3);
                Server.SetSchedule("tournament-1", end.AddDays(-1), end);
                Menu(g);
                Until(end);
                g.Do("click TournamentLeaderboardBtn");
                g.Do("click BattleNowBtn");
                Assert.True(Shown<EvmeTra.UI.Popups.PopupTournamentFinishedView>());
                // Choosing career leaves the finished tournament; its results then show and its
                // saved current id is emptied.
                g.Do("click CareerBtn");
                g.Do("wait 10");
                Assert.DoesNotContain("TournamentLeaderboardBtn", g.Screen());
                Assert.True(Shown<EvmeTra.UI.Popups.PopupTournamentCompletedView>());
                Assert.Equal("", (string)Saved("Tournament")["currentTournament"]);
            }
        }

        [Fact]
        public void ResultsOfTheTournamentLeftShowTheRankAndItsPrizeIsClaimed()
        {
            using (var g = Start(() =>
            {
                // The saved end is a minute ago, and the best-score statistic holds the player's
                // 500.
                Returning(7, "{\"currentTournament\":\"tournament-1\",\"dateEnd\":" + Ms(DateTime.Now.AddMinutes(-1)) + "}").Statistics["TNM_BestScore"] = 500;
                // With 500 against 300, the player ranks first, the gold prize range 1-1.
                Scored(500, "Raven", 300);
                Server.SetSchedule("tournament-1", DateTime.Now.AddDays(-7), DateTime.Now.AddMinutes(-1));
            }))
            {
                Menu(g);
                Assert.True(Shown<EvmeTra.UI.Popups.PopupTournamentCompletedView>());
                var screen = Flat(g);
                Assert.Contains("playerScore \"500\"", screen);
                Assert.Contains("leaderboardRank1_100Text \"1\"", screen);
                Assert.Contains("ClaimButton BtnClaim [button]", screen);
                // Showing the results empties the last tournament and resets the best-score
                // statistic to 0, so they are not shown again.
                Assert.Equal("", (string)Saved("Tournament")["lastTournament"]);
                Assert.Equal(0, Backend.Current.Statistics["TNM_BestScore"]);
                // Read before the claim, so the gold prize can be checked as 50 more than this.
                int gold = Backend.Current.Currencies["GD"];
                g.Do("click BtnClaim");
                g.Do("wait 2");
                Assert.True(Shown<CytaVan.UI.Menu.Shop.PopupYourRewardView>());
                Assert.Contains("Reward(Clone)", g.Screen());
                Assert.Contains(Backend.Current.Inventory, i => i.ItemId == "skin_weapon_38_chrome");
                // The gold prize brings the chrome weapon skin and 50 gold.
                Assert.Equal(gold + 50, Backend.Current.Currencies["GD"]);
            }
        }

        [Fact]
        public void ResultsWithoutAPrizeOnlyCloseAndAFailedClaimIsTold()
        {
            var ended = "{\"currentTournament\":\"tournament-1\",\"dateEnd\":" + Ms(DateTime.Now.AddMinutes(-1)) + "}";
            Action end = () => Server.SetSchedule("tournament-1", DateTime.Now.AddDays(-7), DateTime.Now.AddMinutes(-1));
            // Twenty-five others score 101 to 125, so the player's 50 ranks 26th, outside the 4-25
            // prize range, and the results only offer Got It.
            using (var g = Start(() => { Returning(7, ended); Scored(50, Enumerable.Range(1, 25).SelectMany(i => new object[] { "P" + i, 100 + i }).ToArray()); end(); }))
            {
                Menu(g);
                var screen = Flat(g);
                Assert.Contains("GotItButton BtnGotIt [button]", screen);
                Assert.DoesNotContain("BtnClaim", screen);
                g.Do("click BtnGotIt");
                Assert.False(Shown<EvmeTra.UI.Popups.PopupTournamentCompletedView>());
            }
            // Alone with 500, the player ranks first and has a prize to claim.
            using (var g = Start(() => { Returning(7, ended); Scored(500); end(); }))
            {
                Menu(g);
                // The claim goes through a cloud script call, which fails once here; the screen
                // reports the failure and no skin is added.
                Backend.FailNext("ExecuteCloudScript");
                g.Do("click BtnClaim");
                g.Do("wait 2");
                Assert.Contains("Claim prizes fail", g.Screen());
                Assert.DoesNotContain(Backend.Current.Inventory, i => i.ItemId == "skin_weapon_38_chrome");
            }
        }

        [Fact]
        public void ATournamentLeftAsEndedWhileItsMatchIsStillOpenHasItsResultsInProcess()
        {
            // The player's tournament ends as the player was told, while GameOn keeps its match
            // open for days: its results are not in yet when the player switches to career.
            var end = DateTime.Now.AddSeconds(4);
            // Only the player's saved state ends four seconds later; the server's schedule is left
            // as it is, so GameOn's match stays open.
            using (var g = Start(() => { Returning(7, "{\"currentTournament\":\"tournament-1\",\"dateEnd\":" + Ms(end) + "}"); Scored(500, "Raven", 300); }))
            {
                Menu(g);
                Until(end);
                g.Do("click GameModeBtn");
                g.Do("wait 10");
                Assert.True(Shown<EvmeTra.UI.Popups.PopupTournamentResultsInProcessView>());
                Assert.False(Shown<EvmeTra.UI.Popups.PopupTournamentCompletedView>());
            }
        }

        // ---------------------------------------------------------------- skin prize

        [Fact]
        public void EnoughTournamentWinsGiveAPrizeSkin()
        {
            // Three saved wins reach the count for a prize skin, granted on the menu.
            using (var g = Start(() => Returning(7, Playing(",\"winsForSkins\":3"))))
            {
                Menu(g);
                g.Do("wait 2");
                Assert.True(Shown<CytaVan.UI.Menu.Shop.PopupYourRewardView>());
                Assert.Contains("tournamentSkinTitle \"Tournament skins\"", g.Screen());
                Assert.Contains(Backend.Current.Inventory, i => i.ItemId == "skin_weapon_1_gold");
                // The counter is reset to 0 once the skin is given.
                Assert.Equal(0, (int)Saved("Tournament")["winsForSkins"]);
            }
        }
    }
}
