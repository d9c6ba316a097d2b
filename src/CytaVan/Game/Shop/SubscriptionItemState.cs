namespace CytaVan.Game.Shop
{
    /// <summary>
    /// State of a subscription offer: can be bought, is running, or is not offered now.
    /// </summary>
    public enum SubscriptionItemState
    {
        AVAILABLE = 0,
        ACTIVATE = 1,
        UNAVAILABLE = 2
    }
}
