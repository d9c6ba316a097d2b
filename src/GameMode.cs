/// <summary>
/// Match mode. The room property "GameMode" holds the name (ToString gives "TDM" for both
/// names of the team mode); quick matches pick 0 or 1.
/// </summary>
public enum GameMode
{
    /// <summary>Free for all.</summary>
    FFA = 0,
    /// <summary>Team deathmatch.</summary>
    TDM = 1,
    TeamDeathMatch = TDM,
    /// <summary>Survival against waves of deadites.</summary>
    ED = 2
}
