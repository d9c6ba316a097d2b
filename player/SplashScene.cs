using CodeStage.AntiCheat.Detectors;
using CytaVan.Core;
using System.Linq;
using System.Reflection;
using EvmeTra.UI.Game.SplashScreen;
using EvmeTra.Utils;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace PlayerHost
{
    /// <summary>Scene 0: the persistent-object bootstrap, which on the run's first load wakes
    /// the native SDK objects and the internet check (asleep under it) and keeps the anti-cheat
    /// listener with its detectors.</summary>
    public static class SplashScene
    {
        public static void Build()
        {
            var bootstrap = Engine.Spawn<DontDestroyController>();
            Inspector.Set(bootstrap, "dontDestroyOnLoadObjects", new[] { typeof(CytaVanSDK), typeof(PushService), typeof(RichMediaService), typeof(CheckInternetService) }
                .Select(t => Inspector.Child(bootstrap.gameObject, t.Name, false, t)).ToArray());
            var listener = Engine.Spawn<AntiCheatDetectorListener>();
            AntiCheat(listener);
            Inspector.Set(bootstrap, "dontDestroyOnLoadObjects2", new[] { listener.gameObject });
            var splash = new GameObject("Splash", typeof(SplashView), typeof(SplashController));
            var hint = new GameObject("hintText", typeof(Text), typeof(LocalizationTextUI));
            hint.transform.SetParent(splash.transform, false);
            splash.GetComponent<SplashView>().hintText = hint.GetComponent<Text>();
        }

        /// <summary>The anti-cheat detectors on the listener's object, each detection linked to
        /// its reaction; the access-denied popup hidden, with its message.</summary>
        private static void AntiCheat(AntiCheatDetectorListener listener)
        {
            listener.gameObject.AddComponent<SpeedHackDetector>().detectionEvent.AddListener(listener.OnSpeedHackDetected);
            listener.gameObject.AddComponent<InjectionDetector>().detectionEvent.AddListener(listener.OnInjectionDetected);
            listener.gameObject.AddComponent<ObscuredCheatingDetector>().detectionEvent.AddListener(listener.OnObscuredTypeCheatingDetected);
            var popup = new GameObject("popupAccessDenied", typeof(Text));
            popup.transform.SetParent(listener.transform, false);
            popup.SetActive(false);
            popup.GetComponent<Text>().text = "Access denied";
            typeof(AntiCheatDetectorListener).GetField("popupAccessDenied", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(listener, popup);
        }
    }
}
