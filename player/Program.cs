using System;
using System.IO;
using UnityEngine.StandIn;

namespace PlayerHost
{
    /// <summary>
    /// Does what the Unity player does: names the data folders, calls the project's
    /// [RuntimeInitializeOnLoadMethod] methods around loading scene 0, runs the frame loop, and
    /// lets a user act on the screen through typed commands (see "help").
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string data = Path.Combine(Environment.CurrentDirectory, "player-data");
            for (int i = 0; i < args.Length - 1; i++)
                if (args[i] == "--data") data = Path.GetFullPath(args[i + 1]);

            Start(data);
            var commands = new Commands(Console.Out);
            Console.Out.WriteLine("Type 'help' for the commands.");
            bool interactive = !Console.IsInputRedirected;
            while (true)
            {
                if (interactive) Console.Out.Write("> ");
                var line = Console.In.ReadLine();
                if (line == null || !commands.Execute(line)) break;
            }
            return 0;
        }

        /// <summary>Everything the player does before the first typed command; the tests start
        /// the program the same way.</summary>
        public static void Start(string dataFolder, Action beforeBoot = null)
        {
            Engine.Reset();
            Engine.PersistentDataPath = dataFolder;
            Engine.ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
            Scenes.Register();
            CytaVan.Core.Amazon.GameOn.GameOnAPI.host = GameOn.StandIn.Server.Start();
            GameOn.StandIn.Server.Keep(Path.Combine(dataFolder, "GameOnServer.json"));
            PlayFab.StandIn.Backend.Keep(Path.Combine(dataFolder, "PlayFabServer.json"));
            CytaVan.Core.Facebook.FacebookController.graphHost = Facebook.StandIn.Graph.Start();
            var site = Internet.StandIn.Sites.Start();
            EvmeTra.Utils.CheckInternetService.networksUrl = new[] { site + "ya", site + "bing", site + "yahoo", site + "google" };
            EvmeTra.Utils.CheckInternetService.pingAddress = "127.0.0.1";
            Wiring.Filled -= InspectorLinks.Apply;
            Wiring.Filled += InspectorLinks.Apply;
            if (beforeBoot != null) beforeBoot();
            Engine.Boot(typeof(DontDestroyController).Assembly);
            Engine.Step();
        }
    }
}
