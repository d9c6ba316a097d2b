/// <summary>
/// Holds a flag and a text key for a starting currency bonus, both with defaults.
/// </summary>
public class CurrenciesInitSettings
{
    public bool NeedBonus = true;
    public string BonusText = "gold_99_free";
}
