using UnityEngine.StandIn;

namespace PlayerHost
{
    /// <summary>Scene 0: the persistent-object bootstrap, the native SDK objects and the
    /// anti-cheat listener.</summary>
    public static class SplashScene
    {
        public static void Build()
        {
            Engine.Spawn<DontDestroyController>();
            Engine.Spawn<CytaVanSDK>();
            Engine.Spawn<PushService>();
            Engine.Spawn<RichMediaService>();
            Engine.Spawn<AntiCheatDetectorListener>();
        }
    }
}
