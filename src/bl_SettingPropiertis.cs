using Hashtable = ExitGames.Client.Photon.Hashtable;
using UnityEngine;

/// <summary>
/// Sits on the battle's manager object. Before the player goes back to the menu it sets the local
/// player's match properties back to their start, so the next room begins with no team, score,
/// kills, deaths or wave.
/// </summary>
public class bl_SettingPropiertis : MonoBehaviour
{
    public void SettingPropiertis()
    {
        var start = new Hashtable
        {
            { "Team", Team.None.ToString() },
            { "Kills", 0 },
            { "Deaths", 0 },
            { "Score", 0 },
            { "AssistScore", 0 },
            { "Wave", 0 }
        };
        PhotonNetwork.player.SetCustomProperties(start);
    }
}
