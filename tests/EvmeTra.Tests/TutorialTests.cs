/*
 * Plays the tutorial flows through the running program: the first-run tutorial match with its
 * hints, replaying the tutorial from the options menu, and the training match against bots. The
 * tests drive the game with wait, click and hold commands, then check the hints on screen, the
 * active scene, stored player prefs and the player's progress.
 */
using System.Linq;
using PlayerHost;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

namespace EvmeTra.Tests
{
    /// <summary>The tutorial: the first run's match, the menu's tutorial, training.</summary>
    public class TutorialTests
    {
        [Fact]
        public void FirstRunPlaysTheTutorialMatchThenStoresItDoneAndGoesToTheMenu()
        {
            // No callback marks the tutorial done, so this is a first run and the game loads the
            // tutorial scene.
            using (var game = new Game())
            {
                game.Do("wait 8");
                Assert.Equal(Scenes.Tutorial, SceneManager.GetActiveScene().name);
                game.Do("wait 35");
                game.Do("click ShowDevice");
                game.Do("wait 3");
                Assert.Contains("Hint \"Look around with the right pad\"", game.Screen());
                // Holding the look pad moves the tutorial on to the walking hint and its marker.
                game.Do("hold LookTouchpad 1");
                game.Do("wait 2");
                Assert.Contains("Hint \"Walk to the marker\"", game.Screen());
                Assert.True(GameObject.Find("CutScene_Tutor/target1").GetComponent<UnityEngine.UI.Image>().enabled);
                // Holding the joystick forward reaches the marker, which leads to the shooting
                // step.
                game.Do("hold MoveJoystick 2 0 100");
                game.Do("wait 2");
                Assert.Contains("Hint \"Shoot both targets\"", game.Screen());
                game.Do("wait 3");
                // Both targets are destroyed.
                Assert.Null(GameObject.Find("Target1"));
                Assert.Null(GameObject.Find("Target2"));
                // The tutor bots stand by, spared by the player's fire.
                Assert.Equal(2, Object.FindObjectsOfType<bl_AITutor>().Count(b => b.GetComponent<bl_PlayerDamageManager>().health == 100f));
                game.Do("wait 8");
                Assert.Equal(Scenes.Main, SceneManager.GetActiveScene().name);
                // Once the tutorial match ends, it is stored as done, and later starts go straight
                // to the menu.
                Assert.Equal(1, PlayerPrefs.GetInt("TutorialComplete", 0));
                Assert.Empty(Engine.Exceptions);
            }
        }
    
        [Fact]
        public void OptionsReplayTheTutorialOfflineWithTheStartingLoadout()
        {
            using (var game = BattleTests.Menu())
            {
                var store = CytaVan.Common.Utils.PlayFab.PlayFabManager.Instance.PlayFabStore;
                var own = store.PlayerSettings;
                game.Do("click BtnOptions");
                game.Do("click BtnTutor");
                game.Do("wait 5");
                Assert.Equal(Scenes.Tutorial, SceneManager.GetActiveScene().name);
                Assert.True(PhotonNetwork.offlineMode);
                // The player's own settings are kept aside while the tutorial runs with a new
                // settings object, which carries the starting loadout.
                Assert.Same(own, store.oldPlayerSettings);
                Assert.NotSame(own, store.PlayerSettings);
            }
        }

        [Fact]
        public void TrainingMatchIsClosedShowsItsHintAndHandsALevelUpToTheMenu()
        {
            using (var game = BattleTests.Battle(GameMode.TDM, 20, "{\"CurrentLevel\":1,\"Experience\":250}"))
            {
                BattleTests.Deploy(game);
                Assert.Equal("Training match: win it against the bots", BattleTests.Text("HUD/TrainingHint"));
                // The training room is closed, so no other players join it.
                Assert.True((bool)PhotonNetwork.room.CustomProperties["RoomClosed"]);
                // The bots fight one another through their trees: an enemy one comes in front of
                // the gun, and others may follow it, so the match's score (100 a kill) is added to
                // the 250 the player had.
                var enemy = Object.FindObjectsOfType<bl_AISync>().First(b => b.Team != BattleTests.Player.GetComponent<bl_PlayerSettings>().m_Team && !b.GetComponent<bl_PlayerDamageManager>().IsDead);
                // The enemy is moved four units in front of the player, into the gun's line of
                // fire.
                enemy.GetComponent<UnityEngine.AI.NavMeshAgent>().Warp(BattleTests.Player.transform.position + BattleTests.Player.transform.forward * 4f);
                game.Do("hold btnFire 2");
                // Read right after firing; a kill scores 100, so at least 100 means the enemy went
                // down.
                var score = (int)PhotonNetwork.player.CustomProperties["Score"];
                Assert.True(score >= 100);
                game.Do("wait 20");
                // The 250 experience plus the match's score lifts level 1 to level 2. The old
                // level is kept for the menu's level-up popup, and the training popup is flagged.
                Assert.Equal(2, CytaVan.Common.Utils.PlayFab.PlayFabManager.Instance.PlayerSettings.Progress.CurrentLevel);
                Assert.Equal(1, MainSceneConnection.oldLevelNumber);
                Assert.True(MainSceneConnection.showTrainingPopup);
                Assert.Contains("\"Experience\":" + (250 + score), PlayFab.StandIn.Backend.Current.Data["Progress"].Value);
            }
        }
    
        [Fact]
        public void TutorialWaitsUntilTheLookPadIsTouched()
        {
            using (var game = new Game())
            {
                // Without touching the look pad, the tutorial stays on its first hint.
                game.Do("wait 43");
                game.Do("click ShowDevice");
                game.Do("wait 6");
                Assert.Contains("Hint \"Look around with the right pad\"", game.Screen());
                // The move joystick is not shown until the look pad has been touched.
                Assert.Null(GameObject.Find("GameUI/PlayerControls/MoveJoystick"));
            }
        }
    }
}
