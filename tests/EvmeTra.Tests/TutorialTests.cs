using PlayerHost;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

namespace EvmeTra.Tests
{
    /// <summary>The tutorial (Q1-Q4): the first run's match, the menu's tutorial, training.</summary>
    public class TutorialTests
    {
        [Fact]
        public void FirstRunPlaysTheTutorialMatchThenStoresItDoneAndGoesToTheMenu()
        {
            using (var game = new Game())
            {
                game.Do("wait 8");
                Assert.Equal(Scenes.Tutorial, SceneManager.GetActiveScene().name);
                game.Do("wait 35");
                game.Do("click ShowDevice");
                game.Do("wait 3");
                Assert.Contains("Hint \"Look around with the right pad\"", game.Screen());
                game.Do("hold LookTouchpad 1");
                game.Do("wait 2");
                Assert.Contains("Hint \"Walk to the marker\"", game.Screen());
                Assert.True(GameObject.Find("CutScene_Tutor/target1").GetComponent<UnityEngine.UI.Image>().enabled);
                game.Do("hold MoveJoystick 2 0 100");
                game.Do("wait 2");
                Assert.Contains("Hint \"Shoot both targets\"", game.Screen());
                game.Do("wait 3");
                Assert.Null(GameObject.Find("Target1"));
                Assert.Null(GameObject.Find("Target2"));
                game.Do("wait 8");
                Assert.Equal(Scenes.Main, SceneManager.GetActiveScene().name);
                Assert.Equal(1, PlayerPrefs.GetInt("TutorialComplete", 0));
                Assert.Empty(Engine.Exceptions);
            }
        }
    }
}
