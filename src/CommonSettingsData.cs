/// <summary>
/// Carries one shared setting, TrialTime, as a public long field.
/// </summary>
public class CommonSettingsData
{
    public long TrialTime;
}
