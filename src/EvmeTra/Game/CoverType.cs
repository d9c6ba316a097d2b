namespace EvmeTra.Game
{
    /// <summary>
    /// Height of a cover, which sets how much damage it stops.
    /// </summary>
    public enum CoverType
    {
        Low = 0,
        Medium = 1,
        High = 2
    }
}
