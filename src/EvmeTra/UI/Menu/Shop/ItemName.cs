namespace EvmeTra.UI.Menu.Shop
{
    /// <summary>
    /// Ids of the black market's special slot and consumable packs; the name is the item id.
    /// </summary>
    public enum ItemName
    {
        blueprints,
        MedKit,
        Grenade
    }
}
