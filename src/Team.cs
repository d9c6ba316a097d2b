/// <summary>
/// A player's or bot's side: Delta and Recon in team matches, All in free for all, Players and
/// Deadites in survival. The name is what room and player properties hold.
/// </summary>
public enum Team
{
    None = 0,
    Delta = 1,
    Recon = 2,
    All = 3,
    Players = 4,
    Deadites = 5
}
