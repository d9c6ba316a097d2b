/// <summary>
/// The battle's event hub: scripts subscribe to these static events and the game code raises them
/// through the matching methods. A subscriber that is destroyed must unsubscribe first.
/// </summary>
public static class bl_EventHandler
{
    /// <summary>The local player has spawned in the named team.</summary>
    public static event System.Action<string> OnLocalPlayerSpawn;

    /// <summary>The local player has died.</summary>
    public static event System.Action OnLocalPlayerDeath;

    /// <summary>A kill-feed line: a kill, or with gun ID 777/888 a joined/left line whose text is
    /// howKill, or with 999 a suicide.</summary>
    public static event System.Action<string, string, string, string, int, int, bool> OnKillFeed;

    /// <summary>The round clock, formatted for display.</summary>
    public static event System.Action<string> OnRoundTime;

    /// <summary>The round is over.</summary>
    public static event System.Action OnRoundEnd;

    /// <summary>A consumable slot (Grenade, MedKit...) now holds value; a negative value hides it.</summary>
    public static event System.Action<string, int> OnUpdateSlot;

    /// <summary>The local player's weapon should be taken out and shown.</summary>
    public static event System.Action OnShowPlayerWeapon;

    public static void PlayerLocalSpawnEvent(string team)
    {
        if (OnLocalPlayerSpawn != null) OnLocalPlayerSpawn(team);
    }

    public static void PlayerLocalDeathEvent()
    {
        if (OnLocalPlayerDeath != null) OnLocalPlayerDeath();
    }

    public static void KillEvent(string killer, string killed, string howKill, string team, int gunID, int weaponLevel, bool headShot)
    {
        if (OnKillFeed != null) OnKillFeed(killer, killed, howKill, team, gunID, weaponLevel, headShot);
    }

    public static void OnRoundTimeEvent(string time)
    {
        if (OnRoundTime != null) OnRoundTime(time);
    }

    public static void OnRoundEndEvent()
    {
        if (OnRoundEnd != null) OnRoundEnd();
    }

    public static void UpdateSlotEvent(string name, int value)
    {
        if (OnUpdateSlot != null) OnUpdateSlot(name, value);
    }

    public static void ShowPlayerWeaponEvent()
    {
        if (OnShowPlayerWeapon != null) OnShowPlayerWeapon();
    }
}
