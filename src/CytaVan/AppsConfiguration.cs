namespace CytaVan
{
    /// <summary>
    /// Identifiers the app is registered with.
    /// </summary>
    public static class AppsConfiguration
    {
        /// <summary>
        /// The app's id in the CytaVan services (push, rich media); also quoted in support mails.
        /// </summary>
        public const long RES_SERVICE_ID = 1;
    }
}
