using System;
using System.Linq;
using BehaviorDesigner.Runtime;
using CytaVan.Common.Utils.PlayFab;
using EvmeTra.App;
using EvmeTra.Behavior;
using EvmeTra.Game;
using PlayFab.StandIn;
using PlayerHost;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

namespace EvmeTra.Tests
{
    /// <summary>The battle's AI: bots, deadites and the boss acting through their behaviour trees
    /// in the battle map, the map's patrol path and the birds.</summary>
    public class AITests
    {
        /// <summary>Starts signed in with the tutorial done and enters a match on the battle map,
        /// as the own-game screen's play button does.</summary>
        private static Game Battle(GameMode mode, int wins = 0, int battles = 0)
        {
            var game = new Game(() =>
            {
                PlayerPrefs.SetInt("TutorialComplete", 1);
                PlayerPrefs.SetInt("DAndDGDPRIsRead", 1);
                var account = Backend.AddAccount("Tester");
                account.Logins["Google"] = "standin-server-auth-code-1";
                account.Statistics["NumOfWins"] = wins;
                account.Statistics["NumOfBattles"] = battles;
            });
            Assert.True(Engine.RunUntil(() => PhotonNetwork.insideLobby, 60));
            game.Do("wait 5");
            UnityEngine.Object.FindObjectOfType<MainSceneConnection>().OwnGame(1, mode);
            Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == BattleScene.Map, 60));
            return game;
        }

        private static bl_AISync[] Bots() { return UnityEngine.Object.FindObjectsOfType<bl_AISync>(); }

        private static BehaviorTree Tree(bl_AISync bot)
        {
            return bot.GetComponentsInChildren<BehaviorTree>().SingleOrDefault(t => !string.IsNullOrEmpty(t.layoutPath));
        }

        private static BehaviorDataHolder Data(bl_AISync bot) { return (BehaviorDataHolder)Tree(bot).GetVariable("DataHolder").GetValue(); }

        private static bool Dead(bl_AISync bot) { return bot.GetComponent<bl_PlayerDamageManager>().IsDead; }

        /// <summary>No task of a tree failed on the way.</summary>
        private static void NoTaskFailed()
        {
            Assert.DoesNotContain(Engine.LogLines, l => l.Contains("BehaviorTree '"));
        }

        [Fact]
        public void BotsFightThroughTheirTreesAndComeBackAfterDeath()
        {
            using (var game = Battle(GameMode.TDM))
            {
                Assert.True(Engine.RunUntil(() => Bots().Any(b => b.deaths > 0 && !Dead(b)), 120), "a bot is killed and comes back");
                var names = PlayFabManagerStore().BotSettings.Bots.Select(b => b.Name).ToList();
                var back = Bots().First(b => b.deaths > 0 && !Dead(b));
                Assert.Contains(back.aiName, names);
                Assert.Equal(back.aiName, back.name);
                Assert.Equal(PlayFabManagerStore().BotSettings.Bots.First(b => b.Name == back.aiName).CustomizationSet, back.CustomizationSet);
                Assert.Same(back, Data(back).Me.AISync);
                var killer = Bots().First(b => b.kills > 0);
                Assert.Equal(killer.kills * 100, killer.score);
                // The round's team scores on screen count the bots' kills.
                var screen = game.Screen();
                Assert.Equal(Bots().Sum(b => b.kills), Shown(screen, "BlueScore") + Shown(screen, "RedScore"));
                NoTaskFailed();
            }
        }

        private static int Shown(string screen, string label)
        {
            var m = System.Text.RegularExpressions.Regex.Match(screen, label + " \"(\\d*)\"");
            Assert.True(m.Success, label + " is on screen");
            return m.Groups[1].Value.Length == 0 ? 0 : int.Parse(m.Groups[1].Value);
        }

        private static PlayFabStore PlayFabManagerStore()
        {
            return PlayFabManager.Instance.PlayFabStore;
        }
    }
}
