/// <summary>
/// The native CytaVan SDK as one platform binds it: configuration, logger, StoreKit validator,
/// push service, rich media and network state. CytaVanSdkBinding forwards to one of these.
/// </summary>
public interface ICytaVanSdk
{
    /// <summary>
    /// Every class that implements this interface must provide each member declared here, so a
    /// member added here must also be added to each platform binding.
    /// </summary>
    void CytaVanSdkConfigure(int appId, string key);
    string CytaVanSDKCurrentSystemLanguage();
    string CytaVanSDKVersion();

    void AMLoggerEnableSDKLogging();
    void AMLoggerDisableSDKLogging();
    bool AMLoggerIsSDKLoggingEnabled();
    void AMLoggerPresentLogViewController();
    void AMCrashApp();

    bool AMStoreKitValidatorValidate(string productId, string transactionId, string base64encodedReceipt);
    int AMStoreKitSubscriptionExpirationDate(string productId, string base64encodedReceipt);

    void AMEnableApplicationNotification();
    void AMDisableApplicationNotification();
    string AMPushServiceToken();
    void AMPushServiceStartSession(int appId, string key, string androidSenderId);
    void AMPushServiceStartSessionWithOptions(bool manualMode, bool testMode, string language, string androidSenderId);
    /// <summary>
    /// This overload is the one above with appId and key in front. The same pair is also taken by
    /// CytaVanSdkConfigure, AMPushServiceStartSession and AMRichMediaStartSession.
    /// </summary>
    void AMPushServiceStartSessionWithOptions(int appId, string key, bool manualMode, bool testMode, string language, string androidSenderId);
    void AMPushServiceUpdateToken();
    void AMPushServiceUpdateCurrentLanguage(string language);
    void AMPushUpdate();

    void AMRichMediaStartSession(int appId, string key);
    /// <summary>
    /// Unlike AMRichMediaStartSession, this variant takes no appId or key. Its last parameter,
    /// orienation, is a string in the place where the push variant takes androidSenderId.
    /// </summary>
    void AMRichMediaStartSessionWithOptions(bool manualMode, bool testMode, string language, string orienation);
    void AMRichmediaUpdateCurrentLanguage(string language);
    void AMRichMediaShow(string ScreenName);
    bool AMRichMediaIsShowing();

    bool AMIsOnline();
    void AMStartNetworkStateNotification();
    void AMStopNetworkStateNotification();
}
