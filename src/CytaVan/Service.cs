namespace CytaVan
{
    /// <summary>
    /// Keys of the push service the app reports to.
    /// </summary>
    public static class Service
    {
        public const string pushServerApiKey = "YOUR_PUSH_SERVER_API_KEY";

        public const string androidServerId = "YOUR_ANDROID_SENDER_ID";
    }
}
