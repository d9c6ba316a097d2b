/*
 * Exposes configuration, logging, receipt, push, rich media and network-state calls through one
 * shared object reached via Instance, which CytaVanSDK also uses on resume. Each method returns
 * whatever the underlying implementation returns, so results, side effects and exceptions all come
 * from that object rather than from this class.
 */
using UnityEngine;

/// <summary>
/// Every method forwards straight to one ICytaVanSdk without checking arguments. Null and
/// empty strings reach the implementation unchanged.
/// </summary>
public class CytaVanSdkBinding
{
	/// <summary>
	/// Once set, this field keeps the same object for the rest of the process, because nothing here
	/// resets it.
	/// </summary>
	private static CytaVanSdkBinding instance;
	
	#region ICytaVanSdk
	
	/// <summary>
	/// Assigned only in the constructor and never replaced, so every method below talks to the same
	/// implementation object.
	/// </summary>
	private ICytaVanSdk cytaVanSdk;
	
	/// <summary>
	/// Private, so the only instance is the one Instance creates. It always delegates to
	/// CytaVanSdk_Android, whatever platform is running.
	/// </summary>
	private CytaVanSdkBinding()
	{
		cytaVanSdk = new CytaVanSdk_Android();
	}
	
	public static CytaVanSdkBinding Instance
	{
		// Created on first access rather than at type load, so no CytaVanSdk_Android exists
		// until some caller reads Instance.
		get 
		{
			if(instance == null)
			{
				instance = new CytaVanSdkBinding();
			}
			return instance; 
		}
	}
	
	/// <summary>
	/// appId and key go through as given here and in the session starters below; no range or format
	/// is enforced.
	/// </summary>
	public void CytaVanSdkConfigure(int appId, string key)
	{	
		cytaVanSdk.CytaVanSdkConfigure(appId, key);
	}
	
	public string CytaVanSDKCurrentSystemLanguage()
	{
		return cytaVanSdk.CytaVanSDKCurrentSystemLanguage();
	}
	
	public string CytaVanSDKVersion()
	{
		return cytaVanSdk.CytaVanSDKVersion();
	}
	
	#endregion /* ICytaVanSdk */
	#region IAMLogger
	
	public void AMLoggerEnableSDKLogging()
	{
		cytaVanSdk.AMLoggerEnableSDKLogging();
	}
	
	public void AMLoggerDisableSDKLogging()
	{
		cytaVanSdk.AMLoggerDisableSDKLogging();
	}
	
	public bool AMLoggerIsSDKLoggingEnabled()
	{
		return cytaVanSdk.AMLoggerIsSDKLoggingEnabled();
	}
	
	public void AMLoggerPresentLogViewController()
	{
		cytaVanSdk.AMLoggerPresentLogViewController();
	}
	
	/// <summary>
	/// What this call does is decided by the implementation alone.
	/// </summary>
	public void AMCrashApp()
	{
		cytaVanSdk.AMCrashApp();
	}
	
	#endregion /* IAMLogger */
	#region StoreKitValidator
	
	public bool AMStoreKitValidatorValidate(string productId, string transactionId, string base64encodedReceipt)
	{
		return cytaVanSdk.AMStoreKitValidatorValidate(productId, transactionId, base64encodedReceipt);
	}

	/// <summary>
	/// The int comes back from the implementation unchanged; no conversion to a date type happens
	/// here.
	/// </summary>
	public int AMStoreKitSubscriptionExpirationDate(string productId, string base64encodedReceipt)
	{
		return cytaVanSdk.AMStoreKitSubscriptionExpirationDate(productId, base64encodedReceipt);
	}

	#endregion
	#region PushService
	
	public void AMEnableApplicationNotification()
	{
		cytaVanSdk.AMEnableApplicationNotification();
	}
	
	public void AMDisableApplicationNotification()
	{
		cytaVanSdk.AMDisableApplicationNotification();
	}
	
	public string AMPushServiceToken()
	{
		return cytaVanSdk.AMPushServiceToken();
	}
	
	/// <summary>
	/// When the caller omits androidServerId, the implementation receives an empty string, not
	/// null; both StartSessionWithOptions overloads follow the same rule.
	/// </summary>
	public void AMPushServiceStartSession(int appId, string key, string androidServerId = "")
	{
		cytaVanSdk.AMPushServiceStartSession(appId, key, androidServerId);
	}
	
	/// <summary>
	/// This overload leaves out appId and key; the overload below takes them too, and each forwards
	/// its arguments in the order received.
	/// </summary>
	public void AMPushServiceStartSessionWithOptions(bool manualMode, bool testMode, string language, string androidServerId = "")
	{
		cytaVanSdk.AMPushServiceStartSessionWithOptions(manualMode, testMode, language, androidServerId);
	}
	
	public void AMPushServiceStartSessionWithOptions(int appId, string key, bool manualMode, bool testMode, string language, string androidServerId = "")
	{
		cytaVanSdk.AMPushServiceStartSessionWithOptions(appId, key, manualMode, testMode, language, androidServerId);
	}
	
	public void AMPushServiceUpdateToken()
	{
		cytaVanSdk.AMPushServiceUpdateToken();
	}
	
	public void AMPushServiceUpdateCurrentLanguage(string language)
	{
		cytaVanSdk.AMPushServiceUpdateCurrentLanguage(language);
	}
	
	public void AMPushUpdate()
	{
		cytaVanSdk.AMPushUpdate();
	}
	
	#endregion /* PushService */
	
	#region AMRichMedia
	
	public void AMRichMediaStartSession(int appId, string key)
	{
		cytaVanSdk.AMRichMediaStartSession(appId, key);
	}
	
	/// <summary>
	/// orienation is forwarded as the fourth argument with no check of its value.
	/// </summary>
	public void AMRichMediaStartSessionWithOptions(bool manualMode, bool testMode,  string language, string orienation)
	{
		cytaVanSdk.AMRichMediaStartSessionWithOptions(manualMode, testMode, language, orienation);
	}

	public void AMRichmediaUpdateCurrentLanguage(string language)
	{
		cytaVanSdk.AMRichmediaUpdateCurrentLanguage(language);
	}
	
	/// <summary>
	/// An empty screenName is both the default and the value CytaVanSDK passes on resume.
	/// </summary>
	public void AMRichMediaShow(string screenName = "")
	{
		cytaVanSdk.AMRichMediaShow(screenName);
	}
	
	/// <summary>
	/// Queried on every call with nothing cached, so two calls can give different answers.
	/// </summary>
	public bool AMRichMediaIsShowing()
	{
		return cytaVanSdk.AMRichMediaIsShowing();
	}
	
	#endregion /* AMRichMedia */
	
	#region AMNetworkState
	
	/// <summary>
	/// Like the other queries, this asks the implementation each time instead of storing a result.
	/// </summary>
	public bool AMIsOnline()
	{
		return cytaVanSdk.AMIsOnline();
	}
	
	/// <summary>
	/// Start and stop are independent forwards; no record of whether notifications are running is
	/// kept here, so repeated calls all reach the implementation.
	/// </summary>
	public void AMStartNetworkStateNotification()
	{
		cytaVanSdk.AMStartNetworkStateNotification();
	}
	
	public void AMStopNetworkStateNotification()
	{
		cytaVanSdk.AMStopNetworkStateNotification();
	}
	
	#endregion
}
