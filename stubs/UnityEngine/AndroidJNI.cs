// Stand-in for the engine's Android JNI bridge (AndroidJavaClass, AndroidJavaObject,
// AndroidJavaProxy, AndroidJavaRunnable, AndroidJNI, AndroidJNIHelper). There is no Java here:
// the bridge is the device's stand-in, a small table of the Java classes and methods that the
// project calls, answering as a device that has the services installed (StandIn.AndroidDevice).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public delegate void AndroidJavaRunnable();

    public class AndroidJavaObject : IDisposable
    {
        internal readonly string _className;
        internal object _value;
        internal readonly Dictionary<object, object> _map = new Dictionary<object, object>();

        public AndroidJavaObject(string className, params object[] args)
        {
            _className = className.Replace('/', '.');
            // Unlike Unity, no Java constructor is called: only the first argument is kept, as the
            // object's value, unwrapped when it is itself a Java object.
            if (args != null && args.Length > 0) _value = args[0] is AndroidJavaObject o ? o._value : args[0];
        }

        /// <summary>
        /// Call and CallStatic go to the same table here, keyed only on class and method name, so
        /// an instance method and a static one with the same name cannot be told apart.
        /// </summary>
        public T Call<T>(string methodName, params object[] args) { return AndroidDevice.Convert<T>(AndroidDevice.Call(this, methodName, args)); }
        public void Call(string methodName, params object[] args) { AndroidDevice.Call(this, methodName, args); }
        public T CallStatic<T>(string methodName, params object[] args) { return AndroidDevice.Convert<T>(AndroidDevice.Call(this, methodName, args)); }
        public void CallStatic(string methodName, params object[] args) { AndroidDevice.Call(this, methodName, args); }
        public T GetStatic<T>(string fieldName) { return AndroidDevice.Convert<T>(AndroidDevice.GetStatic(_className, fieldName)); }

        public IntPtr GetRawObject() { return AndroidDevice.Handle(this); }
        public IntPtr GetRawClass() { return AndroidDevice.Handle(_className); }

        /// <summary>
        /// Unlike Unity, which releases the Java reference here, this does nothing.
        /// </summary>
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    /// <summary>A C# object standing for a Java interface: the Java side calls its methods by name.</summary>
    public class AndroidJavaProxy
    {
        public readonly string javaInterface;

        public AndroidJavaProxy(string javaInterface) { this.javaInterface = javaInterface; }

        public virtual object Invoke(string methodName, object[] args)
        {
            var m = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m == null) throw new Exception("java.lang.NoSuchMethodError: " + javaInterface + "." + methodName);
            try { return m.Invoke(this, args); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw(); throw; }
        }
    }

#pragma warning disable CS8981 // the engine's own lower-case name
    public struct jvalue
#pragma warning restore CS8981
    {
        public bool z;
        public int i;
        public long j;
        public float f;
        public double d;
        public IntPtr l;
    }

    public static class AndroidJNIHelper
    {
        /// <summary>
        /// The signature is ignored and no lookup is made, so a method that does not exist still
        /// gets an ID; the error comes only when it is called.
        /// </summary>
        public static IntPtr GetMethodID(IntPtr javaClass, string methodName, string signature)
        {
            return AndroidDevice.Handle(new KeyValuePair<string, string>(AndroidDevice.Lookup(javaClass) as string, methodName));
        }

        public static jvalue[] CreateJNIArgArray(object[] args)
        {
            var result = new jvalue[args.Length];
            for (int k = 0; k < args.Length; k++)
            {
                var a = args[k];
                // Only bool, int, long, float and double fill their slots; other primitives such
                // as byte, short or char end up as a string handle built from ToString, unlike
                // Unity, which maps each to its own JNI type.
                if (a is bool b) result[k].z = b;
                else if (a is int n) result[k].i = n;
                else if (a is long l) result[k].j = l;
                else if (a is float f) result[k].f = f;
                else if (a is double d) result[k].d = d;
                else if (a != null) result[k].l = AndroidDevice.Handle(a is AndroidJavaObject o ? o : new AndroidJavaObject("java.lang.String", a.ToString()));
            }
            return result;
        }
    }

    public static class AndroidJNI
    {
        public static IntPtr CallObjectMethod(IntPtr obj, IntPtr methodID, jvalue[] args)
        {
            var target = AndroidDevice.Object(obj);
            var method = AndroidDevice.Lookup(methodID) is KeyValuePair<string, string> m ? m.Value : null;
            if (target == null || method == null) throw new Exception("java.lang.NullPointerException");
            var javaArgs = new object[args.Length];
            for (int k = 0; k < args.Length; k++) javaArgs[k] = AndroidDevice.Object(args[k].l);
            var r = AndroidDevice.Call(target, method, javaArgs);
            return r == null ? IntPtr.Zero : AndroidDevice.Handle(r is AndroidJavaObject o ? o : new AndroidJavaObject("java.lang.String", r));
        }
    }
}

namespace UnityEngine.StandIn
{
    /// <summary>The Android device behind the JNI bridge and the microphone: what is installed on
    /// it and how its Java classes answer. A test may change the settings; every call is recorded.</summary>
    public static class AndroidDevice
    {
        /// <summary>GoogleApiAvailability.isGooglePlayServicesAvailable: 0 is SUCCESS.</summary>
        public static int PlayServicesStatus = 0;
        public static readonly HashSet<string> InstalledPackages = new HashSet<string> { "com.google.android.play.games", "com.google.android.gms" };
        public static string AndroidId = "5f3c1a9e7b2d4c60";
        public static string Language = "en";
        public static string Country = "US";
        public static string SdkVersion = "1.0.0";
        public static readonly List<string> Microphones = new List<string> { "Built-in Microphone" };
        public static int MicrophoneMinFrequency = 16000;
        public static int MicrophoneMaxFrequency = 48000;
        /// <summary>Extras of the intent that started the app (a push opens it with some).</summary>
        public static readonly Dictionary<string, object> IntentExtras = new Dictionary<string, object>();
        /// <summary>"Class.method" of every Java call the code made, in order.</summary>
        public static readonly List<string> Calls = new List<string>();

        private const string RichMedia = "com.cytavan.sdk.richmedia.AMRichMedia";
        private static readonly Dictionary<string, AndroidJavaObject> Singletons = new Dictionary<string, AndroidJavaObject>();
        private static readonly List<object> Handles = new List<object> { null };
        private static bool _richMediaShowing;

        static AndroidDevice()
        {
            Engine.ResetHook += () =>
            {
                Calls.Clear(); Singletons.Clear(); IntentExtras.Clear();
                Handles.RemoveRange(1, Handles.Count - 1);
                _richMediaShowing = false;
            };
        }

        internal static IntPtr Handle(object o)
        {
            int i = Handles.IndexOf(o);
            if (i < 0) { Handles.Add(o); i = Handles.Count - 1; }
            return new IntPtr(i);
        }

        internal static object Lookup(IntPtr h)
        {
            int i = (int)h;
            return i > 0 && i < Handles.Count ? Handles[i] : null;
        }

        internal static AndroidJavaObject Object(IntPtr h) { return Lookup(h) as AndroidJavaObject; }

        private static AndroidJavaObject Single(string className)
        {
            AndroidJavaObject o;
            if (!Singletons.TryGetValue(className, out o)) Singletons[className] = o = new AndroidJavaObject(className);
            return o;
        }

        internal static object GetStatic(string className, string field)
        {
            Calls.Add(className + "." + field);
            switch (className + "." + field)
            {
                case "com.unity3d.player.UnityPlayer.currentActivity": return Single("com.unity3d.player.UnityPlayerActivity");
                case RichMedia + ".kAMRichMediaPushAction": return "com.cytavan.sdk.richmedia.PUSH_ACTION";
                case RichMedia + ".kAMRichMediaPushMessage": return "com.cytavan.sdk.richmedia.PUSH_MESSAGE";
                case RichMedia + ".kAMRichMediaOptionOrientationKey": return "orientation";
                case RichMedia + ".kAMRichMediaOptionOrientationAll": return "All";
                case RichMedia + ".kAMRichMediaOptionOrientationLandscape": return "Landscape";
                case RichMedia + ".kAMRichMediaOptionOrientationPortrait": return "Portrait";
            }
            throw new Exception("java.lang.NoSuchFieldError: " + className + "." + field);
        }

        internal static object Call(AndroidJavaObject target, string method, object[] args)
        {
            args = args ?? new object[0];
            Calls.Add(target._className + "." + method);
            object a0 = args.Length > 0 ? (args[0] is AndroidJavaObject j ? j._value ?? j : args[0]) : null;
            switch (target._className + "." + method)
            {
                case "com.unity3d.player.UnityPlayerActivity.getIntent": return Single("android.content.Intent");
                case "com.unity3d.player.UnityPlayerActivity.getPackageManager": return Single("android.content.pm.PackageManager");
                case "com.unity3d.player.UnityPlayerActivity.getContentResolver": return Single("android.content.ContentResolver");
                // The runnable is queued on the engine's loop, not run on a separate UI thread.
                case "com.unity3d.player.UnityPlayerActivity.runOnUiThread":
                    var run = (AndroidJavaRunnable)args[0];
                    Engine.Post(() => run());
                    return null;
                case "android.content.Intent.getBooleanExtra":
                    object b;
                    // A stored extra is returned whatever its type, whereas Android returns the
                    // default when the extra is not a boolean.
                    return IntentExtras.TryGetValue((string)a0, out b) ? b : args[1];
                case "android.content.Intent.getStringExtra":
                    object s;
                    return IntentExtras.TryGetValue((string)a0, out s) ? s : null;
                case "android.content.pm.PackageManager.getLaunchIntentForPackage":
                    return InstalledPackages.Contains((string)a0) ? new AndroidJavaObject("android.content.Intent") : null;
                // Only the android_id key is answered; any other key gives null.
                case "android.provider.Settings$Secure.getString": return (string)args[1] == "android_id" ? AndroidId : null;
                case "com.google.android.gms.common.GoogleApiAvailability.getInstance":
                case "com.cytavan.sdk.push.PushService.getInstance":
                case RichMedia + ".getInstance":
                    return Single(target._className);
                case "com.google.android.gms.common.GoogleApiAvailability.isGooglePlayServicesAvailable": return PlayServicesStatus;
                case "java.util.Locale.getDefault": return Single("java.util.Locale");
                case "java.util.Locale.getLanguage": return Language;
                case "java.util.Locale.getCountry": return Country;
                case "java.util.HashMap.put":
                    object old;
                    target._map.TryGetValue(a0, out old);
                    target._map[a0] = args[1] is AndroidJavaObject v ? v._value ?? v : args[1];
                    return old;
                case "com.cytavan.sdk.general.CytaVanSdk.getSdkVersion": return SdkVersion;
                case "com.cytavan.sdk.general.CytaVanSdk.setContext":
                case "com.cytavan.sdk.general.CytaVanSdk.configure":
                case "com.cytavan.sdk.general.CytaVanSdk.enableSDKLogging":
                case "com.cytavan.sdk.general.CytaVanSdk.disableSDKLogging":
                case "com.cytavan.sdk.push.PushService.startSession":
                case "com.cytavan.sdk.push.PushService.startSessionWithSenderId":
                case "com.cytavan.sdk.push.PushService.setCurrentLanguage":
                case RichMedia + ".startSession":
                case RichMedia + ".startSessionWithOptions":
                    return null;
                case RichMedia + ".isShowing": return _richMediaShowing;
                case RichMedia + ".show":
                    // The SDK shows its page, tells the listener, and closes it unclicked.
                    var listener = (AndroidJavaProxy)args[0];
                    _richMediaShowing = true;
                    Engine.Post(() => listener.Invoke("showing", new object[0]));
                    Engine.Post(() => { _richMediaShowing = false; listener.Invoke("completion", new object[] { true, false }); }, 1f);
                    return null;
            }
            throw new Exception("java.lang.NoSuchMethodError: " + target._className + "." + method);
        }

        internal static T Convert<T>(object v)
        {
            if (v == null) return default(T);
            if (v is T t) return t;
            return (T)System.Convert.ChangeType(v, typeof(T));
        }
    }
}
