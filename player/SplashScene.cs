using CytaVan.Core;
using EvmeTra.UI.Game.SplashScreen;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace PlayerHost
{
    /// <summary>Scene 0: the persistent-object bootstrap, which keeps the anti-cheat listener for
    /// the whole run; the native SDK objects; the splash screen.</summary>
    public static class SplashScene
    {
        public static void Build()
        {
            var bootstrap = Engine.Spawn<DontDestroyController>();
            Engine.Spawn<CytaVanSDK>();
            Engine.Spawn<PushService>();
            Engine.Spawn<RichMediaService>();
            var listener = Engine.Spawn<AntiCheatDetectorListener>();
            Inspector.Set(bootstrap, "dontDestroyOnLoadObjects2", new[] { listener.gameObject });
            var splash = new GameObject("Splash", typeof(SplashView), typeof(SplashController));
            var hint = new GameObject("hintText", typeof(Text), typeof(LocalizationTextUI));
            hint.transform.SetParent(splash.transform, false);
            splash.GetComponent<SplashView>().hintText = hint.GetComponent<Text>();
        }
    }
}
