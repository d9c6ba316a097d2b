/*
 * Checks the battle AI by driving the whole game through its test host: Battle signs in a fresh
 * account, waits for the lobby and starts an own game, and each test then polls the scene with
 * Engine.RunUntil and advances frames with game.Do. The helpers read one bot at a time: Tree picks
 * its laid-out behaviour tree, Data pulls the tree's DataHolder variable, Dead asks its damage
 * manager, and NoTaskFailed scans the engine log for tree error lines. Each test holds its Game in
 * a using block, so it is disposed when the test ends. The bots are found anew on every poll, so a
 * bot destroyed or spawned between frames is never read from a stale list.
 */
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
            // Seeds UnityEngine.Random with a fixed value so every run draws the same sequence;
            // BattleTests seeds 3, so the two classes draw different sequences.
            UnityEngine.Random.InitState(5);
            var game = new Game(() =>
            {
                // Tutorial done, privacy notice read and auto attack off, so the match starts
                // without those screens and the gun fires only on its button.
                PlayerPrefs.SetInt("TutorialComplete", 1);
                PlayerPrefs.SetInt("DAndDGDPRIsRead", 1);
                PlayerPrefs.SetInt("autoAttack", 0);
                var account = Backend.AddAccount("Tester");
                account.Logins["Google"] = "standin-server-auth-code-1";
                // The wins and battles land in the account's statistics; the difficulty theory at
                // the end varies them.
                account.Statistics["NumOfWins"] = wins;
                account.Statistics["NumOfBattles"] = battles;
            });
            // RunUntil returns false when its time runs out, and the Assert turns that into a
            // failed test instead of a hang.
            Assert.True(Engine.RunUntil(() => PhotonNetwork.insideLobby, 60));
            game.Do("wait 5");
            // Enters the match the way the own-game screen's play button does, after the menu has
            // had five seconds to settle.
            UnityEngine.Object.FindObjectOfType<MainSceneConnection>().OwnGame(1, mode);
            Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == BattleScene.Map, 60));
            return game;
        }

        /// <summary>
        /// Searched on every call, so a bot that was destroyed drops out and a respawned or newly
        /// spawned one shows up.
        /// </summary>
        private static bl_AISync[] Bots() { return UnityEngine.Object.FindObjectsOfType<bl_AISync>(); }

        private static BehaviorTree Tree(bl_AISync bot)
        {
            // A bot may carry several trees among its children; only the AI tree has a non-empty
            // layoutPath. SingleOrDefault throws if two have one and gives null if none does, and
            // Data then fails on that null.
            return bot.GetComponentsInChildren<BehaviorTree>().SingleOrDefault(t => !string.IsNullOrEmpty(t.layoutPath));
        }

        /// <summary>
        /// The DataHolder variable holds the bot's Me and Enemy blocks; the cast throws if it holds
        /// another type.
        /// </summary>
        private static BehaviorDataHolder Data(bl_AISync bot) { return (BehaviorDataHolder)Tree(bot).GetVariable("DataHolder").GetValue(); }

        private static bool Dead(bl_AISync bot) { return bot.GetComponent<bl_PlayerDamageManager>().IsDead; }

        /// <summary>No task of a tree failed on the way.</summary>
        private static void NoTaskFailed()
        {
            // Any log line containing "BehaviorTree '" fails the test.
            Assert.DoesNotContain(Engine.LogLines, l => l.Contains("BehaviorTree '"));
        }

        [Fact]
        public void BotsFightThroughTheirTreesAndComeBackAfterDeath()
        {
            using (var game = Battle(GameMode.TDM))
            {
                // A bot with a death that is alive again has respawned; up to 120 seconds are
                // allowed for the first kill and the respawn.
                Assert.True(Engine.RunUntil(() => Bots().Any(b => b.deaths > 0 && !Dead(b)), 120), "a bot is killed and comes back");
                // A respawned bot must still bear a name from the remote bot list, as its object
                // name too, with that list entry's customization.
                var names = PlayFabManagerStore().BotSettings.Bots.Select(b => b.Name).ToList();
                var back = Bots().First(b => b.deaths > 0 && !Dead(b));
                Assert.Contains(back.aiName, names);
                Assert.Equal(back.aiName, back.name);
                Assert.Equal(PlayFabManagerStore().BotSettings.Bots.First(b => b.Name == back.aiName).CustomizationSet, back.CustomizationSet);
                // The tree's data points back at this very bot, so the respawn rebound the tree to
                // it.
                Assert.Same(back, Data(back).Me.AISync);
                // The round's team scores on screen count the bots' kills.
                var screen = game.Screen();
                // Shown reads each team's score from the screen dump; a missing label fails, an
                // empty one counts as 0.
                Assert.Equal(Bots().Sum(b => b.kills), Shown(screen, "BlueScore") + Shown(screen, "RedScore"));
                // A bot's score comes back with it, as its kills and deaths do.
                var fallen = new System.Collections.Generic.HashSet<string>();
                Assert.True(Engine.RunUntil(() =>
                {
                    // Names are gathered across polls, so a bot seen dead with kills in one frame
                    // still counts once it is alive in a later one.
                    foreach (var b in Bots().Where(b => Dead(b) && b.kills > 0)) fallen.Add(b.aiName);
                    return Bots().Any(b => fallen.Contains(b.aiName) && !Dead(b));
                }, 60), "a bot with kills is killed and comes back");
                var killer = Bots().First(b => fallen.Contains(b.aiName) && !Dead(b));
                // A bot's score is rebuilt as 100 per kill, e.g. 3 kills give 300.
                Assert.Equal(killer.kills * 100, killer.score);
                // A bot and its target that shoot each other down in one frame, the bot's move point
                // cleared (as MoveToPos leaves it on arrival): the fallen bot does not retreat.
                bl_AISync shooter = null;
                // The assignment inside the lambda keeps the bot it found for the lines below.
                Assert.True(Engine.RunUntil(() => (shooter = Bots().FirstOrDefault(b => !Dead(b) && Data(b).Enemy.Exist)) != null, 30));
                var shot = Data(shooter).Enemy.AttackTarget.root;
                // Clearing the move point puts the bot in the state MoveToPos leaves on arrival,
                // the case under test.
                Data(shooter).Me.MovementSettings.Target = null;
                shooter.GetComponent<bl_PlayerDamageManager>().GetDamage(new bl_OnDamageInfo { mDamage = 1000f, mFrom = shot.name });
                // Each hit names the other as its source and 1000 damage is far above a bot's
                // health, so both fall in the same frame before the next step.
                shot.GetComponent<bl_PlayerDamageManager>().GetDamage(new bl_OnDamageInfo { mDamage = 1000f, mFrom = shooter.aiName });
                game.Do("step");
                // The only check on that frame is that no tree task failed while it ran.
                NoTaskFailed();
            }
        }

        [Fact]
        public void EachBotRunsAPooledTreeBoundToItsPartsAndTheTreesServeTheNextMatch()
        {
            using (var game = Battle(GameMode.TDM))
            {
                Assert.True(Engine.RunUntil(() => Bots().Length >= 2, 30));
                game.Do("wait 1");
                var path = UnityEngine.Object.FindObjectOfType<PatrolPath>();
                foreach (var bot in Bots())
                {
                    var me = Data(bot).Me;
                    // The ShareBehaviorTree_ prefix marks a tree taken from the shared pool, not
                    // one built for this bot.
                    Assert.Equal("BehaviorTrees/Bot", Tree(bot).layoutPath);
                    Assert.StartsWith("ShareBehaviorTree_", Tree(bot).name);
                    Assert.Same(bot, me.AISync);
                    Assert.Same(bot.GetComponent<NavMeshAgent>(), me.Agent);
                    Assert.Same(bot.Gun, me.Gun);
                    Assert.Same(path, me.MovementSettings.PatrolPath);
                    Assert.False(me.MovementSettings.RandomPatrol);
                    // The attack starts 10 units inside the gun's reach, e.g. range 60 gives 50.
                    Assert.Equal(bot.Gun.range - 10, me.AttackSettings.StartAtackRange);
                }
                // Kept before quitting, to compare with the next match's trees.
                var trees = Bots().Select(Tree).ToList();

                game.Do("click Quit");
                Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == Scenes.Main, 30));
                // After the quit each tree must still exist and be inactive: set aside rather than
                // destroyed. The == null test uses Unity's check for destroyed objects.
                Assert.All(trees, t => Assert.False(t == null || t.gameObject.activeSelf));
                game.Do("wait 5");
                UnityEngine.Object.FindObjectOfType<MainSceneConnection>().OwnGame(1, GameMode.TDM);
                // Waits until at least as many bots as saved trees, so every pooled tree could
                // have been handed out again.
                Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == BattleScene.Map && Bots().Length >= trees.Count, 60));
                // Except leaves only trees outside the saved set, so an empty result means the new
                // match built no tree of its own.
                Assert.Empty(Bots().Select(Tree).Except(trees));
                NoTaskFailed();
            }
        }

        [Fact]
        public void BotsTargetOnlyTheOtherTeamStandWhenStunnedAndRunWhenAfraid()
        {
            using (var game = Battle(GameMode.TDM))
            {
                Assert.True(Engine.RunUntil(() => Bots().Length >= 2, 30));
                // Forty rounds of ten frames; in each round every bot that has an enemy must be
                // aiming at a bot of the other team.
                for (int i = 0; i < 40; i++)
                {
                    game.Do("step 10");
                    foreach (var bot in Bots().Where(b => Data(b).Enemy.Exist))
                        Assert.NotEqual(bot.Team, Data(bot).Enemy.AttackTarget.GetComponent<bl_AISync>().Team);
                }

                // The effects hold on every bot, the ones that come back too, as long as they last.
                Action<float, bool, bool> hold = (seconds, stun, fear) =>
                {
                    // Counts by Time.deltaTime, so the number of frames follows the step length,
                    // e.g. 500 frames for 10 seconds at 0.02 s each.
                    for (float t = 0; t < seconds; t += Time.deltaTime)
                    {
                        foreach (var bot in Bots()) { Data(bot).Me.Effects.InStun = stun; Data(bot).Me.Effects.InFear = fear; }
                        game.Do("step");
                    }
                };
                // One string of each bot's name, position and kills, ordered by name, so any move
                // or kill between two snapshots changes it.
                Func<string> state = () => string.Join(";", Bots().OrderBy(b => b.name).Select(b => b.name + b.transform.position + b.kills));
                // The first 10 seconds let bots already on the move come to a stop; only the next
                // 5 must leave the snapshot unchanged.
                hold(10, true, false);
                var still = state();
                hold(5, true, false);
                Assert.Equal(still, state());

                hold(10, false, true);
                var kills = Bots().Sum(b => b.kills);
                var before = Bots().ToDictionary(b => b, b => b.transform.position);
                // Under fear no kill may happen, yet at least one bot has to move away.
                hold(5, false, true);
                Assert.Equal(kills, Bots().Sum(b => b.kills));
                Assert.Contains(Bots(), b => b.transform.position != before[b]);
                NoTaskFailed();
            }
        }

        /// <summary>A deadite rises and hunts the player down through its tree; the boss has a
        /// tree of its own kind.</summary>
        [Theory]
        [InlineData(DeaditeType.Common, "BehaviorTrees/Deadite")]
        [InlineData(DeaditeType.BossAsh, "BehaviorTrees/BossAsh")]
        public void DeaditesHuntThePlayerThroughTheirTrees(DeaditeType type, string layout)
        {
            // One win is given because a player with none is spared for a minute, and the deadite
            // has to attack within the 90 seconds below.
            using (var game = Battle(GameMode.ED, wins: 1))
            {
                Assert.True(Engine.RunUntil(() => GameObject.Find("Tester") != null, 30), "the player is deployed");
                var player = GameObject.Find("Tester").GetComponent<bl_PlayerDamageManager>();
                var gm = UnityEngine.Object.FindObjectOfType<bl_GameManager>();
                // Spawns a single unit of the theory's kind on the deadites' team, named Deadite1.
                var unit = gm.SpawnBot(Team.Deadites, string.Empty, "Deadite1", 0, 0, 0, 0, bl_Gun.weaponType.Count, string.Empty, string.Empty, 0, type).GetComponent<bl_AISync>();
                // The player's health falling is the proof that the unit found and attacked it.
                Assert.True(Engine.RunUntil(() => player.health < player.maxHealth, 90), "the player is hurt");
                Assert.Equal(layout, Tree(unit).layoutPath);
                Assert.Same(unit, Data(unit).Me.AISync);
                // Common deadite and boss alike look out 250 units.
                Assert.Equal(250f, Data(unit).Me.AttackSettings.LookRange);
                NoTaskFailed();
            }
        }

        /// <summary>Each boss a survival wave brings runs a tree of its own, with the health the
        /// deadite settings give its kind; a fallen boss leaves the map and the other keeps its tree.</summary>
        [Fact]
        public void EachBossRunsATreeOfItsOwnWithItsSettingsHealthAndAFallenOneLeaves()
        {
            using (var game = BattleTests.Survival())
            {
                var gm = UnityEngine.Object.FindObjectOfType<bl_GameManager>();
                // Two bosses under different names, spawned one after the other into the running
                // wave.
                var bosses = new[] { "Boss1", "Boss2" }.Select(n => gm.SpawnBot(Team.Deadites, string.Empty, n, 0, 0, 0, 0, bl_Gun.weaponType.Count, string.Empty, string.Empty, 0, DeaditeType.BossAsh).GetComponent<bl_AISync>()).ToArray();
                game.Do("wait 3");
                // Both start at 1500, the health the deadite settings give the boss kind.
                Assert.All(bosses, b => Assert.Equal(1500f, b.GetComponent<bl_PlayerDamageManager>().health));
                Assert.All(bosses, b => Assert.Equal("BehaviorTrees/BossAsh", Tree(b).layoutPath));
                Assert.DoesNotContain(Engine.LogLines, l => l.Contains("itemInitSettings = null"));
                // Different instances: bosses do not share one tree.
                Assert.NotSame(Tree(bosses[0]), Tree(bosses[1]));
                var tree = Tree(bosses[1]);
                // 1500 damage equals a boss's full health, so this one hit kills it.
                bosses[0].GetComponent<bl_PlayerDamageManager>().GetDamage(new bl_OnDamageInfo { mDamage = 1500f, mFrom = "Tester", mWeaponID = 1 });
                game.Do("wait 1");
                // The == null test is Unity's check for a destroyed object.
                Assert.True(bosses[0] == null, "the fallen boss leaves the map");
                Assert.Same(tree, Tree(bosses[1]));
                NoTaskFailed();
            }
        }

        [Fact]
        public void BotsWithoutAnEnemyWalkTheMapsPatrolPath()
        {
            using (var game = Battle(GameMode.TDM))
            {
                Assert.True(Engine.RunUntil(() => Bots().Length >= 2, 30));
                var points = UnityEngine.Object.FindObjectOfType<PatrolPath>().PathPoints;
                var goals = new System.Collections.Generic.Dictionary<bl_AISync, Transform>();
                Assert.True(Engine.RunUntil(() =>
                {
                    // Only a target that is one of the path's points counts; the last such point
                    // is kept per bot.
                    foreach (var bot in Bots().Where(b => points.Contains(Data(b).Me.MovementSettings.Target))) goals[bot] = Data(bot).Me.MovementSettings.Target;
                    // Within 0.6 units counts as arrived; g.Key != null skips bots destroyed since
                    // they were recorded.
                    return goals.Any(g => g.Key != null && Vector3.Distance(g.Key.transform.position, g.Value.position) < 0.6f);
                }, 20), "a bot reaches the patrol point it headed for");
                NoTaskFailed();
            }
        }

        /// <summary>A bot whose target runs off out of its attack range gives up the chase after
        /// a while and looks for it where it saw it last; met again later, the target is shot at.</summary>
        [Fact]
        public void ABotThatLosesItsTargetLooksForItWhereItWasLastSeen()
        {
            using (var game = Battle(GameMode.TDM))
            {
                bl_AISync hunter = null;
                Assert.True(Engine.RunUntil(() => (hunter = Bots().FirstOrDefault(b => !Dead(b) && Data(b).Enemy.Exist)) != null, 60));
                var prey = Data(hunter).Enemy.AttackTarget.GetComponent<bl_AISync>();
                // The other bots stand far off; the target runs off as fast as its hunter walks,
                // just beyond its attack range.
                int i = 0;
                // Every other bot loses its tree and is warped 1000 units apart along x (1000,
                // 2000, …) so none can interfere.
                foreach (var bot in Bots().Where(b => b != hunter))
                {
                    Tree(bot).DisableBehavior();
                    bot.GetComponent<NavMeshAgent>().Warp(new Vector3(1000f * ++i, 0f, 1000f));
                }
                var away = (prey.transform.position - hunter.transform.position).normalized;
                var run = prey.GetComponent<NavMeshAgent>();
                // 95 units ahead, along the line away from the hunter, then sent 1000 units
                // further that way and made to move.
                run.Warp(hunter.transform.position + away * 95f);
                run.SetDestination(hunter.transform.position + away * 1000f);
                run.isStopped = false;
                Assert.True(Engine.RunUntil(() => Data(hunter).Enemy.IsTargetLost, 30), "the hunter gives up the chase");
                var seen = Data(hunter).Enemy.LastKnownPos;
                // The distance to the last seen point when the chase is given up, the baseline for
                // the walk below.
                float far = Vector3.Distance(hunter.transform.position, seen);
                game.Do("wait 3");
                Assert.Equal(seen, Data(hunter).Me.MovementSettings.Target.position);
                // In the 3 seconds the hunter must have closed 8 to 12 units on that point, e.g.
                // from 30 to between 18 and 22.
                Assert.InRange(Vector3.Distance(hunter.transform.position, seen), far - 12f, far - 8f);
                // Met again after a search longer than a chase may last, the target is shot at, not
                // given up at first sight.
                Assert.True(Engine.RunUntil(() => !Data(hunter).Enemy.IsTargetLost, 60), "the hunter ends its search");
                // Placed 15 units straight ahead of the hunter and halted by ResetPath, so the
                // meeting is at close range in plain view.
                run.Warp(hunter.transform.position + hunter.transform.forward * 15f);
                run.ResetPath();
                var health = prey.GetComponent<bl_PlayerDamageManager>();
                float was = health.health;
                // Stops on whichever comes first, a hit on the target or losing it again; the next
                // assert tells which it was.
                Assert.True(Engine.RunUntil(() => health.health < was || Data(hunter).Enemy.IsTargetLost, 60));
                Assert.False(Data(hunter).Enemy.IsTargetLost, "the target met again is not lost at first sight");
                NoTaskFailed();
            }
        }

        [Fact]
        public void BirdsFlyOverTheMapAndTheirTriggersSendThemOff()
        {
            using (var game = Battle(GameMode.TDM))
            {
                var flock = UnityEngine.Object.FindObjectOfType<FlockRoamingArea>().CurFlockBehaviour;
                var birds = flock.GetComponentsInChildren<FlockChild>();
                Assert.NotEmpty(birds);
                // Positions before the 3-second wait, to show each bird has moved.
                var at = birds.Select(b => b.transform.position).ToList();
                game.Do("wait 3");
                for (int i = 0; i < birds.Length; i++)
                {
                    var trigger = birds[i].GetComponentInChildren<FlockWaypointTrigger>();
                    Assert.Same(birds[i], trigger._flockChild);
                    // Each bird's trigger must have its Trigger call pending, the call that sends
                    // the bird off.
                    Assert.True(trigger.IsInvoking("Trigger"));
                    Assert.NotEqual(at[i], birds[i].transform.position);
                }
                // Covers every exception whose stack trace passes through the flock code, not just
                // ones thrown here.
                Assert.DoesNotContain(Engine.Exceptions, e => e.StackTrace.Contains("Flock"));
            }
        }

        /// <summary>The bots' damage against players follows the player's record (the remote
        /// difficulty rules), and how soon bots may attack the player follows the wins.</summary>
        [Theory]
        [InlineData(0, 0, 0.9f, false)]
        [InlineData(0, 1, 0.7f, false)]
        [InlineData(0, 3, 1f, false)]
        [InlineData(2, 5, 1.2f, true)]
        public void BotsDifficultyFollowsThePlayersRecord(int wins, int battles, float coef, bool attackAfterSixSeconds)
        {
            using (var game = Battle(GameMode.TDM, wins, battles))
            {
                // Each entry is name:value, split at the colon into the remote config.
                foreach (var v in new[] { "MidDamage:0.9", "LowDamage:0.7", "LowestDamage:0.5", "HighDamage:1.2", "HigherDamage:1.4", "MaxDamage:1.6" })
                    RemoteConfig.Values[v.Split(':')[0]] = v.Split(':')[1];
                Assert.True(Engine.RunUntil(() => Bots().Length >= 2, 30));
                game.Do("wait 6");
                // For example 0 wins and 1 battle must give 0.7, LowDamage's value, and 2 wins in
                // 5 battles 1.2, HighDamage's.
                Assert.All(Bots(), b => Assert.Equal(coef, Data(b).Me.AttackSettings.RemoteDmgCoef));
                // Only the case with two wins lets bots attack the player after the six seconds.
                Assert.Equal(attackAfterSixSeconds, TreesController.Instance.CanAtackPlayer);
            }
        }

        private static int Shown(string screen, string label)
        {
            // Matches the label, a space and a quoted run of digits, e.g. BlueScore "3" gives 3;
            // an empty quote gives 0.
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
