using System;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// Reads and writes the match values kept in a Photon player's custom properties ("Team",
/// "Score", "AssistScore", "Wave").
/// </summary>
public static class PlayerProperties
{
    /// <summary>The player's score, plus the assist score when asked; 0 when none is posted.</summary>
    public static int GetPlayerScore(PhotonPlayer player, bool withAssists)
    {
        int score = GetInt(player, "Score");
        return withAssists ? score + GetInt(player, "AssistScore") : score;
    }

    /// <summary>The team the player's "Team" property names; None when it names none.</summary>
    public static Team GetPlayerTeam(PhotonPlayer player)
    {
        Team team;
        object value;
        if (player != null && player.CustomProperties.TryGetValue("Team", out value) && value is string
            && Enum.TryParse((string)value, out team))
        {
            return team;
        }
        return Team.None;
    }

    /// <summary>Posts the survival wave the player has reached.</summary>
    public static void PostWave(PhotonPlayer player, int wave)
    {
        player.SetCustomProperties(new Hashtable { { "Wave", wave } });
    }

    private static int GetInt(PhotonPlayer player, string key)
    {
        object value;
        return player != null && player.CustomProperties.TryGetValue(key, out value) && value is int ? (int)value : 0;
    }
}
