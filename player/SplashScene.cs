using CytaVan.Core;
using EvmeTra.UI.Game.SplashScreen;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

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
            var splash = new GameObject("Splash", typeof(SplashView), typeof(SplashController));
            var hint = new GameObject("hintText", typeof(Text), typeof(LocalizationTextUI));
            hint.transform.SetParent(splash.transform, false);
            splash.GetComponent<SplashView>().hintText = hint.GetComponent<Text>();
        }
    }
}
