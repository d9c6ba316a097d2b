/// <summary>
/// What one slot of a crate (or a reward) gives.
/// </summary>
public enum CratesSlotTypes
{
    None = 0,
    Credits = 1,
    Golds = 2,
    Weapon = 3,
    Skin = 4,
    WeaponSkin = 5,
    ArmorSkin = 6,
    Blueprint = 7,
    WeaponBlueprint = 8,
    ArmorBlueprint = 9,
    Part = 10,
    WeaponKit = 11,
    ArmorKit = 12
}
