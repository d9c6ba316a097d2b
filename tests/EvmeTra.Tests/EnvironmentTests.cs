/*
 * Each test opens a team-deathmatch battle with BattleTests.Battle, disposed by its using block,
 * and checks the map's surroundings by looking up scene objects by name. Some tests first deploy
 * the player or advance simulated time with game.Do commands, so that timed effects such as
 * weather, audio turns and the flag's texture scroll have run before the assertions.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace EvmeTra.Tests
{
    /// <summary>The battle map's surroundings.</summary>
    public class EnvironmentTests
    {
        [Fact]
        public void BattleSceneDropsShadowsHidesSurvivalPropsAndReleasesItsBirds()
        {
            using (var game = BattleTests.Battle(GameMode.TDM))
            {
                Assert.False(GameObject.Find("House").GetComponent<MeshRenderer>().receiveShadows);
                Assert.Null(GameObject.Find("SurvivalBarricade"));
                Assert.Equal(3, Object.FindObjectsOfType<FlockChild>().Length);
            }
        }

        [Fact]
        public void WeatherTakesTheRainTheMasterSends()
        {
            using (var game = BattleTests.Battle(GameMode.TDM))
            {
                BattleTests.Deploy(game);
                // The weather RPC is invoked directly, as a master client's call would be, and
                // buffered for all; the two-second wait gives the controller time to apply it
                // before the checks.
                Object.FindObjectOfType<WeatherController>().photonView.RPC("SyncWeather", PhotonTargets.AllBuffered, 0f, 1f, 1f, 1f);
                game.Do("wait 2");
                // The third argument is a precision of three decimal places, so small float drift
                // in the fog density still passes.
                Assert.Equal(0.04f, RenderSettings.fogDensity, 3);
                Assert.Equal(0.5f, GameObject.Find("Sun").GetComponent<Light>().intensity, 3);
                // The rain effect must sit exactly at the player camera's position.
                Assert.Equal(EvmeTra.App.AppController.Instance.PlayerCamera.transform.position, GameObject.Find("Rain(Clone)").transform.position);
                Assert.True(GameObject.Find("Rain(Clone)").GetComponent<ParticleSystemRenderer>().enabled);
                Assert.True(GameObject.Find("Rain(Clone)").GetComponent<ParticleSystem>().isPlaying);
            }
        }

        [Fact]
        public void MusicPlaysAndAmbienceAndRandomSoundsComeInTurn()
        {
            using (var game = BattleTests.Battle(GameMode.TDM))
            {
                Assert.True(GameObject.Find("Music").GetComponent<AudioSource>().isPlaying);
                // Twelve simulated seconds let the ambience speaker and the random-sound source
                // both get a clip.
                game.Do("wait 12");
                Assert.Contains(GameObject.Find("Ambience/Speaker").GetComponent<AudioSource>().clip.name, new[] { "wind", "crows" });
                // The speaker must stand on the edge of a 100-unit square around the origin: the
                // larger of |x| and |z| is 50, so (50, y, -12) passes and (30, y, 30) fails.
                Assert.Equal(50f, Mathf.Max(Mathf.Abs(GameObject.Find("Ambience/Speaker").transform.position.x), Mathf.Abs(GameObject.Find("Ambience/Speaker").transform.position.z)), 3);
                Assert.Equal("dog", GameObject.Find("RandomSounds").GetComponent<AudioSource>().clip.name);
            }
        }

        [Fact]
        public void ABarrelShotToPiecesLeavesItsDebris()
        {
            using (var game = BattleTests.Battle(GameMode.TDM))
            {
                BattleTests.Deploy(game);
                BattleTests.BotsHoldStill();
                // Holding fire for 0.3 seconds against still bots must be enough to destroy the
                // barrel and spawn its debris.
                game.Do("hold btnFire 0.3");
                Assert.Null(GameObject.Find("Barrel"));
                Assert.NotNull(GameObject.Find("BarrelDebris(Clone)"));
            }
        }

        [Fact]
        public void APictureFrameShowsOnePictureAndTheFlagWaves()
        {
            using (var game = BattleTests.Battle(GameMode.TDM))
            {
                // Exactly one MeshRenderer may have a parent named PictureFrame; a null parent is
                // filtered out first.
                Assert.Single(Object.FindObjectsOfType<MeshRenderer>(), r => r.transform.parent != null && r.transform.parent.name == "PictureFrame");
                var flag = GameObject.Find("Flag").GetComponent<MeshRenderer>().sharedMaterial;
                // GetTextureOffset returns a Vector2 value, so before is a snapshot that the later
                // read on the same shared material is compared with.
                var before = flag.GetTextureOffset("_MainTex");
                game.Do("wait 0.5");
                Assert.NotEqual(before, flag.GetTextureOffset("_MainTex"));
            }
        }
    }
}
