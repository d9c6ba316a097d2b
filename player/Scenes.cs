using UnityEngine.StandIn;

namespace PlayerHost
{
    /// <summary>
    /// The scenes of the build, by name and index, each with a builder of the root objects the
    /// scene holds as the code finds them (one file a scene beside this one). Scene files are not
    /// rebuilt: a builder creates the objects, and the stand-in makes up their inspector links.
    /// </summary>
    public static class Scenes
    {
        public const string Splash = "SplashScenes";
        public const string Tutorial = "Tutorial";
        public const string Main = "MainScene";

        public static void Register()
        {
            BattlePrefabs.Register();
            BattleAI.Register();
            Engine.RegisterScene(Splash, 0, SplashScene.Build);
            Engine.RegisterScene(Tutorial, 1, TutorialScene.Build);
            Engine.RegisterScene(Main, 2, MainScene.Build);
            for (int i = 0; i < BattleScene.Maps.Length; i++)
                Engine.RegisterScene("Battle_" + BattleScene.Maps[i], 3 + i, () => { BattleScene.Build(); MultiplayerScreens.Voice(); });
        }
    }
}
