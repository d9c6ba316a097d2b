namespace CytaVan.Plugins.Analytics
{
    /// <summary>
    /// What the player did with a skin, for the skin analytics events.
    /// </summary>
    public enum SkinActionType
    {
        Tap = 0,
        Tab = 1,
        Attempt = 2,
        Unlock = 3,
        Apply = 4
    }
}
