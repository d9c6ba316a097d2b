using System;
using System.IO;
using PlayerHost;
using UnityEngine.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvmeTra.Tests
{
    /// <summary>Starts the program as the player does, in a fresh data folder, and gives the
    /// test the user's typed commands.</summary>
    public sealed class Game : IDisposable
    {
        public readonly string DataFolder = Path.Combine(Path.GetTempPath(), "evmetra-test-" + Guid.NewGuid().ToString("N"));
        public readonly StringWriter Output = new StringWriter();
        public readonly Commands Commands;
        private string _thrown = string.Empty;

        public Game(Action beforeStart = null)
        {
            Directory.CreateDirectory(DataFolder);
            Engine.Logged += Output.WriteLine;
            Commands = new Commands(Output);
            Program.Start(DataFolder, beforeStart);
        }

        public void Do(string line) { Commands.Execute(line); }

        public string Screen() { return Commands.Screen(); }

        /// <summary>The user closes the app and starts it again on the same device (the same data
        /// folder, which holds the servers' state too).</summary>
        public void Relaunch(Action beforeStart = null)
        {
            End();
            Program.Start(DataFolder, beforeStart);
        }

        public void Dispose()
        {
            Engine.Logged -= Output.WriteLine;
            End();
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
            Assert.True(_thrown.Length == 0, _thrown);
        }

        private void End()
        {
            // What the engine logged as thrown while the test ran fails it, as the user saw it.
            _thrown += string.Join("\n", Engine.Exceptions);
            // The program ends as the app closes: its objects are disabled and destroyed, so the
            // handlers they hung on static events go with them.
            foreach (var root in Engine.Roots()) UnityEngine.Object.DestroyImmediate(root);
            Engine.Reset();
            // The menu's statics, which the battle hands back to it, start over with the next process.
            MainSceneConnection.oldLevelNumber = -1;
            MainSceneConnection.showTrainingPopup = MainSceneConnection.showGameModeLoading = false;
            MainSceneConnection.IsDisconnected = MainSceneConnection.playersNotFound = false;
            MainSceneConnection.currentMatchId = MainSceneConnection.nextMatchId = 0;
            // So does the bootstrap's first load, which wakes the splash's services.
            typeof(DontDestroyController).GetField("initialized", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, false);
            // And the store, whose start starts the ads.
            foreach (var store in new[] { "storeController", "storeExtensionProvider" })
                typeof(CytaVan.InAppPurchases.UnityIapStrategy).GetField(store, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
        }
    }
}
