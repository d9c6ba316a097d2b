namespace EvmeTra.Game
{
    /// <summary>
    /// Marks what the AI may pick as a target and damage (units and breakable props).
    /// </summary>
    public interface IDestructible
    {
    }
}
