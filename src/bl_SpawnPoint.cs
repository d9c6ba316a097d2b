using UnityEngine;

/// <summary>
/// A place where players or bots of a team appear. It registers itself with the scene's game
/// manager, which picks a point at random and spreads the spawn over SpawnSpace around it.
/// </summary>
public class bl_SpawnPoint : MonoBehaviour
{
    /// <summary>The team that spawns here; None and All serve every team's shared list.</summary>
    public Team m_Team = Team.All;

    /// <summary>Radius on the ground around the point within which a spawn lands.</summary>
    public float SpawnSpace = 3f;

    void Awake()
    {
        bl_GameManager gameManager = bl_UtilityHelper.GetGameManager;
        if (gameManager != null)
        {
            gameManager.RegisterSpawnPoint(this);
        }
    }
}
