using System.Linq;
using CytaVan.Common.Utils.PlayFab;
using PlayerHost;
using PlayFab.StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

namespace EvmeTra.Tests
{
    /// <summary>The battle: a signed-in player plays an own game on the battle map.</summary>
    public class BattleTests
    {
        /// <summary>Starts signed in (privacy read, a named account), waits for the main menu and
        /// starts an own game of the mode as the menu's start does; the match loads.</summary>
        internal static Game Battle(GameMode mode, int roundSeconds = 600, string progress = null)
        {
            Random.InitState(3);
            var game = Menu(progress);
            var menu = Object.FindObjectOfType<MainSceneConnection>();
            menu.SetRoundTime(roundSeconds);
            menu.OwnGame(1, mode);
            Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == BattleScene.Map, 30));
            game.Do("wait 8");
            return game;
        }

        /// <summary>A trained player opens the survival board and taps its battle button, then the
        /// squad lobby's start; the survival map (the fourth) loads.</summary>
        internal static Game Survival()
        {
            Random.InitState(3);
            var game = Menu("{\"TrainingCompleted\":true}");
            game.Do("click BtnDeaditesMode");
            game.Do("wait 5");
            game.Do("click BtnDeaditeBattle");
            game.Do("wait 3");
            game.Do("click MatchLobby/BtnStart");
            Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Battle_" + BattleScene.Maps[3], 30));
            // The squad's match starts when its loading countdown ends.
            Assert.True(Engine.RunUntil(() => GameObject.Find("GameManager/LoadingMatch") == null, 30));
            game.Do("wait 2");
            return game;
        }

        /// <summary>Starts signed in (privacy read, a named account with the saved progress, auto
        /// attack switched off: the gun fires on its button) and waits until the main menu shows.</summary>
        internal static Game Menu(string progress = null)
        {
            var game = new Game(() =>
            {
                PlayerPrefs.SetInt("TutorialComplete", 1);
                PlayerPrefs.SetInt("DAndDGDPRIsRead", 1);
                PlayerPrefs.SetInt("autoAttack", 0);
                var account = Backend.AddAccount("Tester");
                account.Logins["Google"] = "standin-server-auth-code-1";
                if (progress != null) account.Data["Progress"] = new PlayFab.ClientModels.UserDataRecord { Value = progress };
            });
            Assert.True(Engine.RunUntil(() => PhotonNetwork.insideLobby, 30));
            game.Do("wait 5");
            return game;
        }

        internal static GameObject Player { get { return bl_UtilityHelper.GetGameManager.OurPlayer; } }

        /// <summary>The text shown on the active object at the path (under the game's canvas).</summary>
        internal static string Text(string path) { return GameObject.Find("GameUI/" + path).GetComponent<UnityEngine.UI.Text>().text; }

        [Fact]
        public void GameManagerSpawnsThePlayerAtItsPointAndFillsTheRoomWithBots()
        {
            using (var game = Battle(GameMode.FFA))
            {
                Assert.Contains("DeployCountdown \"Deploy in", game.Screen());
                game.Do("click Deploy");
                game.Do("step 5");
                Assert.Contains(Object.FindObjectsOfType<bl_SpawnPoint>(), p => p.m_Team == Team.All && Vector3.Distance(p.transform.position, Player.transform.position) < 0.01f);
                Assert.Equal("Tester", Player.name);
                var gm = bl_UtilityHelper.GetGameManager;
                Assert.Equal(7, gm.Bots.Count);
                Assert.Equal(8, gm.GetComponent<bl_RoomMenu>().GetPlayerList.Count);
                Assert.Empty(Engine.Exceptions);
            }
        }
    
        [Fact]
        public void RoomFlowDeploysOnTheCountdownPausesAndQuitsToTheMenu()
        {
            using (var game = Battle(GameMode.TDM))
            {
                game.Do("wait 22");
                Assert.NotNull(Player);
                Assert.DoesNotContain("DeployCountdown", game.Screen());
                game.Do("key Escape");
                Assert.Contains("Resume [button]", game.Screen());
                game.Do("click Quit");
                game.Do("wait 2");
                Assert.Equal(Scenes.Main, SceneManager.GetActiveScene().name);
                Assert.Equal("None", PhotonNetwork.player.CustomProperties["Team"]);
                // A second match in the same launch: the bots that respawned in the first kept their
                // names to themselves, so the shared list still has ten for the new room's bots.
                Assert.Equal(10, PlayFabManager.Instance.PlayFabStore.BotSettings.Bots.Select(b => b.Name).Distinct().Count());
                game.Do("wait 5");
                game.Do("click BtnBattleNow");
                game.Do("wait 14");
                Deploy(game);
                Assert.Equal(7, bl_UtilityHelper.GetGameManager.Bots.Select(b => b.name).Distinct().Count());
            }
        }

        [Fact]
        public void RoundClockCountsDownThenTheRoundEndsAndSavesTheStatistics()
        {
            using (var game = Battle(GameMode.TDM, 30))
            {
                game.Do("click Deploy");
                game.Do("wait 5");
                Assert.Matches("00:2[0-9]", Text("HUD/RoundTime"));
                Assert.True((bool)PhotonNetwork.room.CustomProperties["RoomClosed"]);
                game.Do("wait 30");
                Assert.Contains("MatchResults", game.Screen());
                Assert.DoesNotContain("Failed to 'network-remove'", game.Output.ToString());
                Assert.Equal(1, Backend.Current.Statistics["NumOfBattles"]);
            }
        }
    
        internal static void Deploy(Game game)
        {
            game.Do("click Deploy");
            game.Do("wait 1");
        }

        /// <summary>The bots fight across the map through their trees; a test of the player's own
        /// fire has them hold still at their team's spawn point (trees and walk stopped), as the map
        /// starts them: the enemies ahead of the player's gun, its teammates beside it.</summary>
        internal static void BotsHoldStill()
        {
            var points = Object.FindObjectsOfType<bl_SpawnPoint>();
            foreach (var bot in Object.FindObjectsOfType<bl_AISync>())
            {
                foreach (var tree in bot.GetComponentsInChildren<BehaviorDesigner.Runtime.BehaviorTree>()) tree.DisableBehavior();
                var agent = bot.GetComponent<UnityEngine.AI.NavMeshAgent>();
                agent.Warp(points.First(p => p.m_Team == bot.Team).transform.position);
                agent.isStopped = true;
            }
        }

        /// <summary>An enemy's hit on the local player (Wolf is a bot of the other team's name).</summary>
        internal static void Hit(float damage, Vector3 from)
        {
            Player.GetComponent<bl_PlayerDamageManager>().GetDamage(new bl_OnDamageInfo { mDamage = damage, mFrom = "Wolf", mDirection = from });
        }

        [Fact]
        public void PlayerIsTheLocalOneWithItsCameraAndTheMoveStickWalksIt()
        {
            using (var game = Battle(GameMode.TDM))
            {
                Deploy(game);
                Assert.Equal(bl_PlayerSettings.LocalTag, Player.tag);
                Assert.Same(Player.GetComponentInChildren<Camera>(), EvmeTra.App.AppController.Instance.PlayerCamera);
                Assert.Contains(Player.GetComponent<bl_PlayerSettings>().m_Team, new[] { Team.Delta, Team.Recon });
                var start = Player.transform.position;
                game.Do("hold MoveJoystick 1 0 100");
                Assert.InRange(Vector3.Distance(start, Player.transform.position), 6f, 7f);
            }
        }

        [Fact]
        public void AQuicksandZoneDragsThePlayerAndADeathZoneKillsItByItsOwnHand()
        {
            using (var game = Battle(GameMode.ED))
            {
                Deploy(game);
                game.Do("hold MoveJoystick 1.35 -100 0");
                var stopped = Player.transform.position;
                game.Do("wait 1");
                Assert.InRange(stopped.x - Player.transform.position.x, 0.3f, 0.6f);
                game.Do("hold MoveJoystick 3 100 0");
                Assert.Equal(1, PhotonNetwork.player.CustomProperties["Deaths"]);
                Assert.Equal(1, bl_GameManager.SuicideCount);
                Assert.Equal("Tester", Text("Spectator/Panels/KillerName"));
            }
        }

        [Fact]
        public void GunSpendsAndReloadsItsClipTheKnifeStrikesAndAGrenadeIsThrown()
        {
            using (var game = Battle(GameMode.TDM))
            {
                Deploy(game);
                Assert.Equal("30", Text("HUD/Ammo/lblCountCurrent"));
                game.Do("hold btnFire 0.55");
                Assert.Equal("24", Text("HUD/Ammo/lblCountCurrent"));
                game.Do("hold btnFire 3");
                game.Do("wait 3");
                var guns = Player.GetComponentInChildren<bl_GunManager>();
                Assert.Equal(30, guns.CurrentGun.BulletsLeft);
                Assert.Equal(3, guns.CurrentGun.NumberOfClips);

                var melee = GameObject.Find("GameUI/PlayerControls/Controls/btnMelee").GetComponent<UnityEngine.EventSystems.EventTrigger>();
                melee.OnPointerDown(null);
                game.Do("wait 0.5");
                Assert.Equal(bl_Gun.weaponType.Knife, guns.CurrentGun.typeOfGun);
                Assert.True(guns.CurrentGun.isFiring);
                melee.OnPointerUp(null);
                game.Do("wait 2");
                Assert.Equal(bl_Gun.weaponType.Machinegun, guns.CurrentGun.typeOfGun);

                game.Do("hold btnGrenade 1.5");
                game.Do("wait 3");
                Assert.Equal("2", Text("PlayerControls/Controls/btnGrenade/GrenadeCount"));
                Assert.Equal(bl_Gun.weaponType.Machinegun, guns.CurrentGun.typeOfGun);
            }
        }

        [Fact]
        public void ArmourShowsAndAMedkitHealsFromItsSlot()
        {
            using (var game = Battle(GameMode.TDM))
            {
                Deploy(game);
                Assert.Equal("0008", Text("HUD/Armor/lblCount"));
                Hit(60, Vector3.zero);
                game.Do("step");
                Assert.Equal("0040", Text("HUD/HP/lblCount"));
                game.Do("click MedKit");
                game.Do("wait 6");
                Assert.Equal("0100", Text("HUD/HP/lblCount"));
                Assert.Equal("2", Text("HUD/MedKit/MedKitCount"));
                Assert.Contains("\"MedKits\":2", Backend.Current.Data["Progress"].Value);
            }
        }

        [Fact]
        public void AMedkitTakenAsTheLastHealEndsLeavesTheNextHealsTimerWorking()
        {
            using (var game = Battle(GameMode.TDM))
            {
                Deploy(game);
                var timer = GameObject.Find("GameUI/HUD/MedKit").GetComponentInChildren<EvmeTra.UI.Game.GamePlayHUD.GameplayTimer>(true);
                Hit(60, Vector3.zero);
                game.Do("step");
                game.Do("click MedKit");
                Assert.True(Engine.RunUntil(() => !timer.Activated, 10));
                Hit(60, Vector3.zero);
                game.Do("step");
                game.Do("click MedKit");
                game.Do("wait 7");
                Hit(60, Vector3.zero);
                game.Do("step");
                game.Do("click MedKit");
                game.Do("step 3");
                Assert.True(timer.gameObject.activeInHierarchy);
            }
        }

        [Fact]
        public void CombatHudShowsHealthAmmoClockAndAKillInTheFeed()
        {
            using (var game = Battle(GameMode.TDM))
            {
                Deploy(game);
                Assert.Equal("0100", Text("HUD/HP/lblCount"));
                Assert.Equal("030", Text("HUD/Ammo/lblCountTotal"));
                Assert.Matches("09:[45][0-9]", Text("HUD/RoundTime"));
                // The bots fight one another through their trees: an enemy one comes in front of the gun.
                var enemy = Object.FindObjectsOfType<bl_AISync>().First(b => b.Team != Player.GetComponent<bl_PlayerSettings>().m_Team && !b.GetComponent<bl_PlayerDamageManager>().IsDead);
                enemy.GetComponent<UnityEngine.AI.NavMeshAgent>().Warp(Player.transform.position + Player.transform.forward * 4f);
                game.Do("hold btnFire 2");
                Assert.Matches("Line[0-2]\\s+Kill\\s+Killer \"Tester\"\\s+Victim \"[A-Za-z]+\"", game.Screen());
                Assert.Equal(100, PhotonNetwork.player.CustomProperties["Score"]);
            }
        }

        [Fact]
        public void AHitFlashesTheScreenAndPointsToWhereItCameFrom()
        {
            using (var game = Battle(GameMode.TDM))
            {
                Deploy(game);
                Hit(10, Player.transform.position - Player.transform.forward * 10f);
                game.Do("step");
                Assert.True(GameObject.Find("GameUI/FullscreenFX/Damage") != null);
                Assert.Single(Object.FindObjectsOfType<RectTransform>(), r => r.name == "Arrow(Clone)");
                game.Do("wait 1.5");
                Assert.Null(GameObject.Find("GameUI/FullscreenFX/Damage"));
            }
        }

        [Fact]
        public void MiniMapFollowsTheLocalPlayer()
        {
            using (var game = Battle(GameMode.TDM))
            {
                Deploy(game);
                game.Do("hold MoveJoystick 0.5 0 100");
                Assert.Equal(Player.transform.position + Vector3.up * 50f, Object.FindObjectOfType<bl_MiniMap>().transform.position);
            }
        }

        [Fact]
        public void DeathScreenShowsTheKillerUntilThePlayerDeploysAgain()
        {
            using (var game = Battle(GameMode.TDM))
            {
                Deploy(game);
                Hit(150, Vector3.zero);
                game.Do("step");
                Assert.Equal("Wolf", Text("Spectator/Panels/KillerName"));
                Assert.Contains("Respawn in 5", game.Screen());
                game.Do("wait 6");
                Deploy(game);
                Assert.Null(GameObject.Find("GameUI/Spectator/Panels"));
                Assert.Equal(1, PhotonNetwork.player.CustomProperties["Deaths"]);
            }
        }

        [Fact]
        public void ScoreboardListsEveryoneWhileItsButtonIsHeld()
        {
            using (var game = Battle(GameMode.TDM))
            {
                Deploy(game);
                var button = GameObject.Find("GameUI/HUD/ScoreBoard").GetComponent<UnityEngine.EventSystems.EventTrigger>();
                button.OnPointerDown(null);
                game.Do("step 2");
                Assert.Equal(8, Object.FindObjectsOfType<EvmeTra.UI.Game.PopupResults.PopupResultsItemView>().Count(r => r.name == "Row(Clone)"));
                button.OnPointerUp(null);
                game.Do("step 2");
                Assert.Null(GameObject.Find("GameUI/Results/PopupResults"));
            }
        }
    
        [Fact]
        public void PauseMenuChangesTheLoadoutInTheMatch()
        {
            using (var game = Battle(GameMode.TDM))
            {
                Deploy(game);
                // Changed on the pause shown at death, the next life carries the new loadout's gun.
                Hit(150, Vector3.zero);
                game.Do("step");
                game.Do("click AWESOME");
                game.Do("click LoadoutsBtnApply");
                game.Do("wait 6");
                Deploy(game);
                Assert.Equal(1, PlayFabManager.Instance.PlayerSettings.CurrentLoadout);
                Assert.Equal(2, PlayFabManager.Instance.PlayerSettings.Loadouts[1].PrimaryWeaponID);
                Assert.Equal(2, Player.GetComponentInChildren<bl_GunManager>().CurrentGun.GunID);
                // Changed back from the pause menu, the gun changes at once.
                game.Do("key Escape");
                game.Do("wait 0.5");
                game.Do("click ASH_VS_EVIL_DEAD");
                Assert.Contains("Universe \"Ash vs Evil Dead\"", game.Screen());
                game.Do("click LoadoutsBtnApply");
                game.Do("click Resume");
                game.Do("wait 0.5");
                Assert.Equal(0, PlayFabManager.Instance.PlayerSettings.CurrentLoadout);
                Assert.Equal(1, Player.GetComponentInChildren<bl_GunManager>().CurrentGun.GunID);
                Assert.DoesNotContain("Loadout", game.Screen());
            }
        }
    
        [Fact]
        public void PauseSettingsSwitchAutoAttackAndAutoAimInTheMatch()
        {
            using (var game = Battle(GameMode.TDM))
            {
                Deploy(game);
                game.Do("key Escape");
                game.Do("wait 0.5");
                game.Do("click BtnSettings");
                game.Do("click AutoAttackRow/On");
                game.Do("click AutoAimRow/Off");
                Assert.Equal(1, PlayerPrefs.GetInt("autoAttack"));
                Assert.Equal(0, PlayerPrefs.GetInt("autoAim"));
                // The rows are the page's switches: no toggle beside them contradicts them.
                Assert.DoesNotContain("AutoAim [toggle", game.Screen());
                game.Do("click BackBtn");
                game.Do("click Resume");
                // With auto attack on, the gun fires by itself: its button goes.
                Assert.DoesNotContain("btnFire", game.Screen());
            }
        }

        [Fact]
        public void SurvivalModeSendsDeaditesInWavesAndTheNextWaveWhenOneFalls()
        {
            using (var game = Survival())
            {
                Deploy(game);
                game.Do("wait 6");
                Assert.Contains("title \"Wave 1\"", game.Screen());
                Assert.NotNull(GameObject.Find("SurvivalBarricade"));
                Assert.Equal("survival", GameObject.Find("Music").GetComponent<AudioSource>().clip.name);
                Assert.Equal(5, Object.FindObjectsOfType<bl_AISync>().Count(b => b.Team == Team.Deadites));
                // A player without a win is spared for a minute, so the deadites roam the map.
                BotsHoldStill();
                game.Do("hold btnFire 6");
                game.Do("wait 2");
                Assert.Contains("title \"Wave 2\"", game.Screen());
                Assert.Equal(1, PhotonNetwork.player.CustomProperties["Wave"]);
                // The deadites' guns take their settings.
                Assert.DoesNotContain(Engine.LogLines, l => l.Contains("itemInitSettings = null"));
                Assert.Empty(Engine.Exceptions);
            }
        }
    
        /// <summary>A 20-second team match in which the player kills one enemy (the bots hold
        /// still), played to its results.</summary>
        internal static Game WonMatch(string progress = null)
        {
            var game = Battle(GameMode.TDM, 20, progress);
            Deploy(game);
            BotsHoldStill();
            game.Do("hold btnFire 2");
            game.Do("wait 20");
            return game;
        }

        [Fact]
        public void ResultsPagesShowTheOutcomeTheScoreboardAndTheExperience()
        {
            using (var game = WonMatch("{\"CurrentLevel\":1,\"Experience\":250}"))
            {
                Assert.Contains("Title \"Victory\"", game.Screen());
                Assert.Equal(8, Object.FindObjectsOfType<EvmeTra.UI.Game.PopupResults.PopupResultsItemView>().Count(r => r.name == "Row(Clone)"));
                Assert.Equal(1, Backend.Current.Statistics["NumOfWins"]);
                // The gun in hand counted its shots, its hits and the kill, and the mastery the kill
                // earned; they are saved with the player's data.
                var settings = PlayFabManager.Instance.PlayerSettings;
                var gun = Newtonsoft.Json.Linq.JArray.Parse(Backend.Current.Data["Weapons"].Value).Single(w => (int)w["GunID"] == settings.Loadouts[settings.CurrentLoadout].PrimaryWeaponID);
                Assert.Equal(1, (int)gun["KillsNumber"]);
                Assert.Equal(100, (int)gun["MasteryScore"]);
                Assert.InRange((int)gun["GoodShotsNumber"], 1, (int)gun["ShotsNumber"] - 1);
                game.Do("click Next");
                game.Do("wait 1");
                Assert.NotNull(GameObject.Find("GameUI/Results/MatchResults/Experience"));
                Assert.Null(GameObject.Find("GameUI/Results/MatchResults/Scoreboard"));
                // The 200 points won lift the player to level 2: the new level's panel plays,
                // then the page shows the new level.
                game.Do("wait 4");
                Assert.Equal("02", Text("Results/MatchResults/Experience/CurLevelText"));
            }
        }

        [Fact]
        public void AwardBoxesOpenUntilNoneAreLeftThenTheMatchCanBeLeft()
        {
            using (var game = WonMatch())
            {
                game.Do("click Next");
                game.Do("wait 1");
                game.Do("click Next");
                game.Do("wait 1");
                Assert.Equal("YOU HAVE 4 AVAILABLE UNLOCKS", Text("Results/MatchResults/Rewards/AvailableBoxesHint"));
                Assert.Contains("Quit [button, off]", game.Screen());
                for (int i = 0; i < 4; i++)
                {
                    game.Do("click Lootbox(Clone)");
                    game.Do("wait 1");
                }
                Assert.Equal("YOU HAVE 0 AVAILABLE UNLOCKS", Text("Results/MatchResults/Rewards/AvailableBoxesHint"));
                Assert.DoesNotContain("Lootbox(Clone) [button]", game.Screen()); // opened or locked, none can be opened
                // Box k grants an amount of row k of the award table: the Bronze league's match
                // bonus is 0 %, so no amount is raised. The id is (kind * 10000 + amount) * 2312.
                var rewards = Backend.Calls.Where(c => c.ToString() == "ExecuteCloudScript/getReward")
                    .Select(c => (int)Newtonsoft.Json.Linq.JObject.FromObject(((PlayFab.ClientModels.ExecuteCloudScriptRequest)c.Request).FunctionParameter)["id"] / 2312).ToList();
                Assert.Equal(4, rewards.Count);
                var table = PlayFabManager.Instance.PlayFabStore.AwardBoxes;
                for (int box = 0; box < 4; box++)
                {
                    var kind = ((EvmeTra.UI.Game.PopupResults.AwardBox.AwardType)(rewards[box] / 10000)).ToString();
                    if (kind != "Blueprint") Assert.Contains(Enumerable.Range(0, 4), i => table[box, i].AwardType == kind && table[box, i].Amount == rewards[box] % 10000);
                }
                // The store keeps its controller in a static field, so in this test process only
                // the first program start runs the store's start, which starts the ads.
                AdsManager.Instance.Initialize();
                game.Do("step 2");
                game.Do("click BtnOneForFree");
                game.Do("wait 3");
                Assert.Equal("YOU HAVE 2 AVAILABLE UNLOCKS", Text("Results/MatchResults/Rewards/AvailableBoxesHint"));
                game.Do("click BtnUnlockAll");
                game.Do("wait 1");
                Assert.Equal("YOU HAVE 5 AVAILABLE UNLOCKS", Text("Results/MatchResults/Rewards/AvailableBoxesHint"));
                Assert.Contains(Backend.Calls, c => c.ToString() == "ExecuteCloudScript/unlockAwardBoxes");
                for (int i = 0; i < 5; i++) game.Do("click Lootbox(Clone)");
                game.Do("click GreenQuit");
                game.Do("wait 3");
                Assert.Equal(Scenes.Main, SceneManager.GetActiveScene().name);
            }
        }
    
        [Fact]
        public void TeamMatchSplitsTheRoomEvenlyAndSparesTeammates()
        {
            using (var game = Battle(GameMode.TDM))
            {
                Deploy(game);
                var room = bl_UtilityHelper.GetGameManager.GetComponent<bl_RoomMenu>();
                Assert.Equal(4, room.GetDeltaPlayerList.Count);
                Assert.Equal(4, room.GetReconPlayerList.Count);
                // The bots hold still: only the player's fire is in question. They fought through
                // their trees before, so a teammate may already be hurt.
                BotsHoldStill();
                var mine = Player.GetComponent<bl_PlayerSettings>().m_Team;
                var before = Object.FindObjectsOfType<bl_AISync>().Where(b => b.Team == mine).ToDictionary(b => b, b => b.GetComponent<bl_PlayerDamageManager>().health);
                game.Do("hold btnFire 2");
                Assert.All(before, b => Assert.Equal(b.Value, b.Key.GetComponent<bl_PlayerDamageManager>().health));
                Assert.Contains(Object.FindObjectsOfType<bl_AISync>(), b => b.Team != mine && b.GetComponent<bl_PlayerDamageManager>().IsDead);
                // Players who join (at least one of them into the player's team) and then all go
                // over to the other team make bots of that team leave, not the player's teammates.
                var guests = new[] { "Raven", "Moth", "Owl" }.Select(n => PhotonStandIn.AddRemotePlayer(n)).ToArray();
                game.Do("wait 1");
                int mates = Object.FindObjectsOfType<bl_AISync>().Count(b => b.Team == mine);
                var other = mine == Team.Delta ? Team.Recon : Team.Delta;
                foreach (var g in guests) g.SetCustomProperties(new ExitGames.Client.Photon.Hashtable { { "Team", other.ToString() } });
                game.Do("wait 2");
                Assert.Equal(mates, Object.FindObjectsOfType<bl_AISync>().Count(b => b.Team == mine));
                Assert.Equal(4, (mine == Team.Delta ? room.GetReconPlayerList : room.GetDeltaPlayerList).Count);
            }
        }

        [Fact]
        public void AMedkitIsNotSpentAtFullHealth()
        {
            using (var game = Battle(GameMode.TDM))
            {
                Deploy(game);
                game.Do("click MedKit");
                game.Do("wait 1");
                Assert.Equal("3", Text("HUD/MedKit/MedKitCount"));
                Assert.Equal("0100", Text("HUD/HP/lblCount"));
            }
        }
    }
}
