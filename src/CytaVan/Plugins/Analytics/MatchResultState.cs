namespace CytaVan.Plugins.Analytics
{
    /// <summary>
    /// How the player's last match ended; None before any result.
    /// </summary>
    public enum MatchResultState
    {
        None = 0,
        Win = 1,
        Lose = 2
    }
}
