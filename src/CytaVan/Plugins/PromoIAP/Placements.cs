namespace CytaVan.Plugins.PromoIAP
{
    /// <summary>
    /// Promo placements; the name is the placement id shown through ShowBanner.
    /// </summary>
    public enum Placements
    {
        avedPacks01,
        avedPacks012,
        otherPacks01,
        ddBoostPacks01,
        dexpBoostPacks01,
        bannerInappSupply,
        bannerInappSupplyDead,
        bannerInappSupplyLoose
    }
}
