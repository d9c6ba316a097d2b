namespace CytaVan.Plugins.Analytics
{
    /// <summary>
    /// What a skin dresses; the name goes into the analytics event.
    /// </summary>
    public enum SkinType
    {
        None = 0,
        Gun = 1,
        Armor = 2
    }
}
