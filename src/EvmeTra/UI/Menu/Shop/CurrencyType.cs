namespace EvmeTra.UI.Menu.Shop
{
    /// <summary>
    /// How a shop item is paid. Gold (0) is the "GD" currency and Credits (1) the "CS" currency;
    /// Real is store money. The other names are the same values under the names callers use.
    /// </summary>
    public enum CurrencyType
    {
        Gold = 0,
        Golds = Gold,
        Credits = 1,
        Credit = Credits,
        Currency = Credits,
        Free = 2,
        Real = 3,
        RealMoney = Real,
        XP = 4
    }
}
