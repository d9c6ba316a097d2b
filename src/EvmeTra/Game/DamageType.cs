namespace EvmeTra.Game
{
    /// <summary>
    /// How an attacker's damage arrives.
    /// </summary>
    public enum DamageType
    {
        Direct = 0
    }
}
