namespace EvmeTra.UI.Menu.Equipment
{
    /// <summary>
    /// Consumable carried into a match.
    /// </summary>
    public enum ConsumableItemType
    {
        MedKit = 0,
        Grenade = 1
    }
}
