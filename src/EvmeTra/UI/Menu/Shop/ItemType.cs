namespace EvmeTra.UI.Menu.Shop
{
    /// <summary>
    /// Category of a black-market item; the name is what ShopItemsData.type holds.
    /// </summary>
    public enum ItemType
    {
        Weapon,
        Character,
        Hair,
        PartItem,
        Parts,
        ArmorKits,
        WeaponKits,
        Consumable,
        GrenadesAndMedikits,
        Pack,
        Credits,
        Golds
    }
}
