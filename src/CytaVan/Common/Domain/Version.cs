namespace CytaVan.Common.Domain
{
    /// <summary>
    /// Version of the saved domain model's layout.
    /// </summary>
    public enum Version
    {
        V0_0_0 = 0
    }
}
