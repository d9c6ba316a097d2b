/*
 * Checks the program's start and its first scene change. A game is started with the splash scene
 * registered to build itself and spawn a Probe, and the Probe's lifecycle messages must arrive in
 * order. Loading the main scene must then leave only the object that keeps itself alive.
 */
using System.Collections.Generic;
using System.Linq;
using PlayerHost;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

namespace EvmeTra.Tests
{
    public class StartTests
    {
        /// <summary>Records the messages it gets, as a script in the splash scene would.</summary>
        private sealed class Probe : MonoBehaviour
        {
            /// <summary>
            /// Static, so the record outlives the Probe that is destroyed on the scene load. It is
            /// shared across runs, which is why the test clears it first.
            /// </summary>
            public static readonly List<string> Calls = new List<string>();
            private void Awake() { Calls.Add("Awake"); }
            private void Start() { Calls.Add("Start"); }
            /// <summary>
            /// Update is recorded only once, so the list holds three entries however many frames
            /// run.
            /// </summary>
            private void Update() { if (!Calls.Contains("Update")) Calls.Add("Update"); }
        }

        [Fact]
        public void StartLoadsSplashInLifecycleOrderAndSceneLoadKeepsOnlyKeptObjects()
        {
            Probe.Calls.Clear();
            using (var game = new Game(() => Engine.RegisterScene(Scenes.Splash, 0, () => { SplashScene.Build(); Engine.Spawn<Probe>(); })))
            {
                Assert.Equal(Scenes.Splash, SceneManager.GetActiveScene().name);
                Assert.Equal(new[] { "Awake", "Start", "Update" }, Probe.Calls);

                // Looked up before the load so the same references can be checked after it. A
                // destroyed Unity object compares equal to null, which is what the checks below
                // rely on.
                var kept = Object.FindObjectOfType<RichMediaService>();
                var bootstrap = Object.FindObjectOfType<DontDestroyController>();
                Assert.NotNull(bootstrap);

                SceneManager.LoadScene(Scenes.Main);
                // The scene load takes effect on a later frame, so one step runs before the
                // checks.
                game.Do("step");

                Assert.Equal(Scenes.Main, SceneManager.GetActiveScene().name);
                Assert.True(kept != null, "RichMediaService keeps itself with DontDestroyOnLoad");
                Assert.True(bootstrap == null, "what was not kept is destroyed");
                Assert.Null(Object.FindObjectOfType<Probe>());
                Assert.Empty(Engine.Exceptions);
            }
        }
    }
}
