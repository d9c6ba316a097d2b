/*
 * Connects a Unity app to an Android SDK through JNI wrappers. The constructor looks up the Java
 * SDK, rich-media and push-service classes, the current activity and its launch intent. It also
 * finds the scene's RichMediaService and PushService components and keeps them as static
 * listeners. Most methods return early or return a default off Android, and otherwise forward to
 * static Java calls or to singleton instances fetched with getInstance. Session-start methods
 * store those instances in fields. Later calls such as language updates and isShowing use the
 * stored instance without fetching it again.
 */
using System;
using UnityEngine;

public class CytaVanSdk_Android : ICytaVanSdk
{
	/// <summary>
	/// Static so the nested callback can reach it. It is set in the constructor and stays null when
	/// the scene has no RichMediaService, in which case callbacks do nothing.
	/// </summary>
	private static RichMediaService richMediaServiceListener = null;

	AndroidJavaObject mCurrentActivity;
	AndroidJavaClass mRichmediaClass;
	AndroidJavaClass mPushServiceClass;
	AndroidJavaClass mSDKClass;


	AndroidJavaObject mPushServiceActivity;
	AndroidJavaObject mRichmedia;
	AndroidJavaObject mIntent;
	static PushService pushServiceListener;
	bool isSdkLoggingEnabled;

	/// <summary>
	/// Proxies the Java completion-listener interface. Java calls are dispatched by method name, so
	/// completion and showing must keep these exact names and parameter types.
	/// </summary>
	private class RichMediaCallback : AndroidJavaProxy
	{
		public RichMediaCallback() : base("com.cytavan.sdk.richmedia.AMRichMedia$AMRichMediaCompletionListener") { }

		public void completion(bool shown, bool clicked)
		{
			if (CytaVanSdk_Android.richMediaServiceListener != null)
			{
				// Both events are reported after the display finishes. For example, shown=false
				// and clicked=true gives didShow("error") and then didClose("clicked").
				CytaVanSdk_Android.richMediaServiceListener.didShow(shown ? String.Empty : "error");
				CytaVanSdk_Android.richMediaServiceListener.didClose(clicked ? "clicked" : String.Empty);
			}
		}

		public void showing()
		{
			if (CytaVanSdk_Android.richMediaServiceListener != null)
			{
				CytaVanSdk_Android.richMediaServiceListener.willShow(String.Empty);
			}
		}
	}

	public CytaVanSdk_Android()
	{
		// Off Android every Java field stays null, which is why each later method repeats the
		// platform check.
		if (Application.platform != RuntimePlatform.Android)
			return;

		AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		mSDKClass = new AndroidJavaClass("com.cytavan.sdk.general.CytaVanSdk");
		mRichmediaClass = new AndroidJavaClass("com.cytavan.sdk.richmedia.AMRichMedia");
		mPushServiceClass = new AndroidJavaClass("com.cytavan.sdk.push.PushService");

		mCurrentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

		if (mCurrentActivity == null)
		{
			Debug.Log("CytaVanSdk_Android  mCurrentActivity is null");
		}
		// The launch intent is kept so AMPushUpdate can read the push extras the activity was
		// started with.
		mIntent = mCurrentActivity.Call<AndroidJavaObject>("getIntent");

		if (mIntent == null)
		{
			Debug.Log("CytaVanSdk_Android  mIntent is null");
		}

		// Each listener is null if no such component exists when this object is constructed.
		richMediaServiceListener = UnityEngine.Object.FindObjectOfType<RichMediaService>();
		pushServiceListener = UnityEngine.Object.FindObjectOfType<PushService>();
	}

	#region CytaVan SDK Core Methods
	public void CytaVanSdkConfigure(int appId, string key)
	{
		if (Application.platform != RuntimePlatform.Android)
			return;

		// The context is set before configure so the Java SDK has an activity when it configures.
		mSDKClass.CallStatic("setContext", mCurrentActivity);
		mSDKClass.CallStatic("configure", appId.ToString(), key);
	}

	public string CytaVanSDKCurrentSystemLanguage()
	{
		string currentLanguage = "en";
		string currentCountry = "us";

		// Off Android the result is just "en". The "us" default is never used.
		if (Application.platform != RuntimePlatform.Android)
			return currentLanguage;

		AndroidJavaClass localeCls = new AndroidJavaClass("java/util/Locale");
		AndroidJavaObject objLocale = localeCls.CallStatic<AndroidJavaObject>("getDefault");
		currentLanguage = (objLocale.Call<string>("getLanguage"));
		currentCountry = (objLocale.Call<string>("getCountry"));
		// This gives a value like "fr-FR", or "fr-" when the default Java locale has no country.
		return currentLanguage + "-" + currentCountry;
	}

	public string CytaVanSDKVersion()
	{
		if (Application.platform != RuntimePlatform.Android)
			return "null";

		return mSDKClass.CallStatic<string>("getSdkVersion");
	}

	public bool AMIsOnline()
	{
		// Only NotReachable counts as offline, and every non-Android platform reports online.
		if (Application.platform == RuntimePlatform.Android)
		{
			var reach = Application.internetReachability;
			if (reach == NetworkReachability.NotReachable) return false;
		}
		return true;
	}

	public void AMStartNetworkStateNotification() { }

	public void AMStopNetworkStateNotification() { }

	public void AMLoggerEnableSDKLogging()
	{
		if (Application.platform != RuntimePlatform.Android)
			return;

		mSDKClass.CallStatic("enableSDKLogging");
		isSdkLoggingEnabled = true;
	}

	public void AMLoggerDisableSDKLogging()
	{
		if (Application.platform != RuntimePlatform.Android)
			return;

		mSDKClass.CallStatic("disableSDKLogging");
		isSdkLoggingEnabled = false;
	}

	public bool AMLoggerIsSDKLoggingEnabled()
	{
		// The flag only records calls made through this class and starts false. The Java side is
		// never queried.
		if (Application.platform != RuntimePlatform.Android)
			return isSdkLoggingEnabled;

		return isSdkLoggingEnabled;
	}

	public void AMLoggerPresentLogViewController() { }

	public void AMCrashApp() { }

	public bool AMStoreKitValidatorValidate(string productId, string transactionId, string base64encodedReceipt) { return true; }

	public void AMEnableApplicationNotification() { }

	public void AMDisableApplicationNotification() { }

	public int AMStoreKitSubscriptionExpirationDate(string productId, string base64encodedReceipt) { return 0; }
	#endregion

	#region CytaVan SDK PushService Methods
	public string AMPushServiceToken()
	{
		if (Application.platform != RuntimePlatform.Android)
			return string.Empty;

		return string.Empty;
	}

	public void AMPushServiceStartSession(int appId, string key, string androidSenderId)
	{
		if (Application.platform != RuntimePlatform.Android)
			return;

		// The singleton is kept for AMPushServiceUpdateCurrentLanguage, which uses it without
		// fetching it.
		mPushServiceActivity = mPushServiceClass.CallStatic<AndroidJavaObject>("getInstance");

		mPushServiceActivity.Call("startSession", appId.ToString(), key, androidSenderId);
	}

	public void AMPushServiceStartSessionWithOptions(bool manualMode, bool testMode, string language, string androidSenderId)
	{
		if (Application.platform != RuntimePlatform.Android)
			return;

		mPushServiceActivity = mPushServiceClass.CallStatic<AndroidJavaObject>("getInstance");

		// Only the sender id reaches Java. The mode flags and language are dropped.
		mPushServiceActivity.Call("startSessionWithSenderId", androidSenderId);
	}

	public void AMPushServiceStartSessionWithOptions(int appId, string key, bool manualMode, bool testMode, string language, string androidSenderId)
	{
		if (Application.platform != RuntimePlatform.Android)
			return;

		mPushServiceActivity = mPushServiceClass.CallStatic<AndroidJavaObject>("getInstance");

		// This behaves like AMPushServiceStartSession. The mode flags and language are dropped.
		mPushServiceActivity.Call("startSession", appId.ToString(), key, androidSenderId);
	}

	public void AMPushServiceUpdateToken() { }


	public void AMPushServiceUpdateCurrentLanguage(string language)
	{
		if (Application.platform != RuntimePlatform.Android)
			return;

		// This needs mPushServiceActivity from one of the start-session methods.
		mPushServiceActivity.Call("setCurrentLanguage", language);
	}

	public void AMPushUpdate()
	{
		AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		if (mCurrentActivity == null)
		{
			mCurrentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		}
		// Unlike the other methods, this one has no platform check, and it refetches the activity
		// or intent only if they are missing.
		if (mIntent == null)
		{
			mIntent = mCurrentActivity.Call<AndroidJavaObject>("getIntent");
		}

		if (mCurrentActivity != null && mIntent != null)
		{
			string pushAction = mRichmediaClass.GetStatic<string>("kAMRichMediaPushAction");
			string pushMessage = mRichmediaClass.GetStatic<string>("kAMRichMediaPushMessage");

			// The extra key is a Java constant, and a missing extra reads as false.
			bool isAppStartedFromPush = mIntent.Call<bool>("getBooleanExtra", pushAction, false);
			if (isAppStartedFromPush == true)
			{
				String localizedMessage = mIntent.Call<String>("getStringExtra", pushMessage);
				string notificationJson = "\"waking\":\"{0}\", \"message\":\"{1}\"";
				notificationJson = string.Format(notificationJson, isAppStartedFromPush.ToString(), localizedMessage);
				// Braces are added after Format because literal braces inside the format string
				// would be parsed as placeholders. For example, message "Hi" gives
				// {"waking":"True", "message":"Hi"}.
				notificationJson = "{" + notificationJson + "}";

				pushServiceListener.didReceiveRemoteNotification(notificationJson);
			}
		}
	}

	#endregion


	#region CytaVan SDK RichMedia Methods
	public void AMRichMediaStartSession(int appId, string key)
	{
		if (Application.platform != RuntimePlatform.Android)
			return;

		mRichmedia = mRichmediaClass.CallStatic<AndroidJavaObject>("getInstance");
		// The appId and key are not passed, because the Java startSession takes no arguments.
		mRichmedia.Call("startSession");
	}

	public void AMRichMediaStartSessionWithOptions(bool manualMode, bool testMode, string language, string orienation)
	{
		if (Application.platform != RuntimePlatform.Android)
			return;

		mRichmedia = mRichmediaClass.CallStatic<AndroidJavaObject>("getInstance");
		string optionOrientationKey = mRichmedia.GetStatic<string>("kAMRichMediaOptionOrientationKey");

		// A value other than empty, landscape or portrait keeps the literal "All" rather than the
		// Java constant.
		string inputValue = "All";
		if (orienation == string.Empty || orienation == null)
		{
			inputValue = mRichmedia.GetStatic<string>("kAMRichMediaOptionOrientationAll");
		}

		else if (orienation.ToLower() == "landscape")
		{
			inputValue = mRichmedia.GetStatic<string>("kAMRichMediaOptionOrientationLandscape");
		}

		else if (orienation.ToLower() == "portrait")
		{
			inputValue = mRichmedia.GetStatic<string>("kAMRichMediaOptionOrientationPortrait");
		}

		Debug.Log("CytaVanSdk_Android Initialize SDK with Options :" + optionOrientationKey + " : " + inputValue);

		var StartOptionMap = new AndroidJavaObject("java.util.HashMap");
		// put is invoked through raw JNI with the generic Object signature, which matches
		// HashMap.put after erasure.
		IntPtr put = AndroidJNIHelper.GetMethodID(StartOptionMap.GetRawClass(), "put",
			"(Ljava/lang/Object;Ljava/lang/Object;)Ljava/lang/Object;");

		object[] jniArgs = new object[2];

		// The using blocks release the Unity-side wrappers once put returns. The map keeps its own
		// Java references to the strings.
		using (AndroidJavaObject paraKey = new AndroidJavaObject("java.lang.String", optionOrientationKey))
		{
			using (AndroidJavaObject paraValue = new AndroidJavaObject("java.lang.String", inputValue))
			{
				jniArgs[0] = paraKey;
				jniArgs[1] = paraValue;

				AndroidJNI.CallObjectMethod(StartOptionMap.GetRawObject(), put, AndroidJNIHelper.CreateJNIArgArray(jniArgs));
			}
		}

		mRichmedia.Call("startSessionWithOptions", StartOptionMap);
	}

	public void AMRichmediaUpdateCurrentLanguage(string language) { }

	public void AMRichMediaShow(string ScreenName)
	{
		if (Application.platform != RuntimePlatform.Android)
			return;

		// The show call is queued on the Android UI thread and runs later. It fetches the
		// singleton there if no session stored one.
		mCurrentActivity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
		{
			if (mRichmedia == null)
			{
				mRichmedia = mRichmediaClass.CallStatic<AndroidJavaObject>("getInstance");
			}

			mRichmedia.Call("show", new RichMediaCallback());
		}));

	}

	public bool AMRichMediaIsShowing()
	{
		if (Application.platform != RuntimePlatform.Android)
			return false;

		// This needs mRichmedia from a start-session call or a completed show.
		return mRichmedia.Call<bool>("isShowing");
	}
	#endregion
}
