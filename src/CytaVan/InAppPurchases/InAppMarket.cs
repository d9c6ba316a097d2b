namespace CytaVan.InAppPurchases
{
    /// <summary>
    /// The store an in-app product is sold in.
    /// </summary>
    public enum InAppMarket
    {
        GoogleMarket = 0
    }
}
