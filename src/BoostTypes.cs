/// <summary>
/// Kind of boost: more experience, more damage, more currency, or a temporary boost.
/// </summary>
public enum BoostTypes
{
    None = 0,
    Exp = 1,
    Dmg = 2,
    Damage = Dmg,
    Curr = 3,
    Temp = 4
}
