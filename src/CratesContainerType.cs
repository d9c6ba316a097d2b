/// <summary>
/// Kind of crate; the value indexes the crate card's type views (CrateItemView.ItemTypes).
/// </summary>
public enum CratesContainerType
{
    Weapons = 0,
    Armor = 1,
    Features = 2,
    Supply = 3
}
