namespace EvmeTra.UI.Menu.Shop
{
    /// <summary>
    /// Shop content; the name is the init-settings key and catalog tag.
    /// </summary>
    public enum ContentType
    {
        Null,
        Packs,
        Weapon
    }
}
