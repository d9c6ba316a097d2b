/// <summary>
/// Holds a league's name, starting rating, color, welcome reward and match bonus.
/// </summary>
public class LeagueData
{
    public string Name = string.Empty;
    public int InitialRating = 0;
    public string Color = string.Empty;
    public string WelcomeReward = string.Empty;
    public int MatchBonus = 0;
}
