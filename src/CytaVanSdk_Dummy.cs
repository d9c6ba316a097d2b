/*
 * Implements the SDK interface with methods that are mostly empty or return fixed values, reaching
 * into Java only on Android. The constructor captures the Unity activity, its launch intent and a
 * handle to a Java SDK class. The version query and the logging toggles use that class handle, so
 * they rely on the constructor having run on Android. Off Android, the methods return early or
 * give fixed defaults, and a local flag records the last logging toggle.
 */
using UnityEngine;

public class CytaVanSdk_Dummy : ICytaVanSdk
{
	AndroidJavaObject mCurrentActivity;
	/// <summary>
	/// Java SDK class handle. It stays null off Android, where each method that uses it returns
	/// before touching it.
	/// </summary>
	AndroidJavaClass mSDKClass;
	AndroidJavaObject mIntent;
	/// <summary>
	/// Starts false and records the last enable or disable call made on Android. The logging query
	/// reports this flag rather than asking Java.
	/// </summary>
	bool isSdkLoggingEnabled;

	public CytaVanSdk_Dummy()
	{
		if (Application.platform != RuntimePlatform.Android)
			return;

		AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		mSDKClass = new AndroidJavaClass("com.cytavan.sdk.general.CytaVanSdk");

		mCurrentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

		if (mCurrentActivity == null)
		{
			Debug.Log("CytaVanSdk_Android  mCurrentActivity is null");
		}
		mIntent = mCurrentActivity.Call<AndroidJavaObject>("getIntent");

		if (mIntent == null)
		{
			Debug.Log("CytaVanSdk_Android  mIntent is null");
		}
	}

	#region CytaVan SDK Core Methods
	public void CytaVanSdkConfigure(int appId, string key)
	{
		if (Application.platform != RuntimePlatform.Android)
			return;
	}

	/// <summary>
	/// Builds a language-country tag from the Java default locale, so "en" and "US" give "en-US". A
	/// locale with no country yields a trailing hyphen, such as "en-". Off Android, only the bare
	/// default "en" is returned, with no country part.
	/// </summary>
	public string CytaVanSDKCurrentSystemLanguage()
	{
		string currentLanguage = "en";
		string currentCountry = "us";

		if (Application.platform != RuntimePlatform.Android)
			return currentLanguage;

		AndroidJavaClass localeCls = new AndroidJavaClass("java/util/Locale");
		AndroidJavaObject objLocale = localeCls.CallStatic<AndroidJavaObject>("getDefault");
		currentLanguage = (objLocale.Call<string>("getLanguage"));
		currentCountry = (objLocale.Call<string>("getCountry"));
		return currentLanguage + "-" + currentCountry;
	}

	public string CytaVanSDKVersion()
	{
		// Off Android this returns the literal text "null", not a null reference.
		if (Application.platform != RuntimePlatform.Android)
			return "null";

		return mSDKClass.CallStatic<string>("getSdkVersion");
	}

	/// <summary>
	/// Only Android consults reachability, and any state other than NotReachable, including carrier
	/// data, counts as online. Every other platform always gets true.
	/// </summary>
	public bool AMIsOnline()
	{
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

		// The flag is set only after the Java call returns, so an exception thrown there leaves
		// the previous value in place.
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
		if (Application.platform != RuntimePlatform.Android)
			return isSdkLoggingEnabled;

		return isSdkLoggingEnabled;
	}

	public void AMLoggerPresentLogViewController() { }

	public void AMCrashApp() { }

	/// <summary>
	/// Returns true for any product, transaction and receipt without examining them.
	/// </summary>
	public bool AMStoreKitValidatorValidate(string productId, string transactionId, string base64encodedReceipt) { return true; }

	public void AMEnableApplicationNotification() { }

	public void AMDisableApplicationNotification() { }

	/// <summary>
	/// Always reports 0, whatever product or receipt is passed.
	/// </summary>
	public int AMStoreKitSubscriptionExpirationDate(string productId, string base64encodedReceipt) { return 0; }
	#endregion

	#region CytaVan SDK PushService Methods
	/// <summary>
	/// Returns an empty token on every platform.
	/// </summary>
	public string AMPushServiceToken()
	{
		return string.Empty;
	}

	/// <summary>
	/// The session-start overloads and the language update do nothing beyond the platform check on
	/// any platform.
	/// </summary>
	public void AMPushServiceStartSession(int appId, string key, string androidSenderId)
	{
		if (Application.platform != RuntimePlatform.Android)
			return;
	}

	public void AMPushServiceStartSessionWithOptions(bool manualMode, bool testMode, string language, string androidSenderId)
	{
		if (Application.platform != RuntimePlatform.Android)
			return;
	}

	public void AMPushServiceStartSessionWithOptions(int appId, string key, bool manualMode, bool testMode, string language, string androidSenderId)
	{
		if (Application.platform != RuntimePlatform.Android)
			return;
	}

	public void AMPushServiceUpdateToken() { }


	public void AMPushServiceUpdateCurrentLanguage(string language)
	{
		if (Application.platform != RuntimePlatform.Android)
			return;
	}

	public void AMPushUpdate() { }

	#endregion


	#region CytaVan SDK RichMedia Methods
	public void AMRichMediaStartSession(int appId, string key)
	{
		if (Application.platform != RuntimePlatform.Android)
			return;
	}

	public void AMRichMediaStartSessionWithOptions(bool manualMode, bool testMode, string language, string orienation)
	{
		if (Application.platform != RuntimePlatform.Android)
			return;
	}

	public void AMRichmediaUpdateCurrentLanguage(string language) { }

	public void AMRichMediaShow(string ScreenName)
	{
	}

	/// <summary>
	/// Returns false on every platform.
	/// </summary>
	public bool AMRichMediaIsShowing()
	{
		if (Application.platform != RuntimePlatform.Android)
			return false;

		return false;
	}
	#endregion
}
