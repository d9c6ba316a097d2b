/*
 * Data holders for weapon settings. GunInitSettings carries a gun's identity, unlock, price,
 * combat stat and display values. It also creates a skin list, a list of upgrade steps and a
 * GunTournamentSettings with a second copy of the combat stats. Most numeric fields start at -1,
 * and nothing here reads or validates them.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Repeats the combat stats of GunInitSettings, and every field starts at -1. Nothing shown says
/// how a -1 value is treated.
/// </summary>
public class GunTournamentSettings
{
    public int Damage = -1;
    public int BulletsPerClip = -1;
    public int Clips = -1;
    public int Range = -1;
    public int EffectiveRange = -1;
    public int MinDamage = -1;
    public float ReloadTime = -1;
    public float FireRate = -1;
    public float BaseSpread = -1;
    public float MaxSpread = -1;
    public float SpreadPerSecond = -1;
    public float DecreaseSpreadPerSec = -1;
}

public class GunInitSettings {
	public int GunID = -1;
	public string ItemID = string.Empty;
	public int MeleeTypeID = -1;
    public bool Infinite = false;
    public bool Visible = true;
    public int LevelToUnlock = 0;
    public string GunName = "Dummy";
	public int Damage = -1;
	public int BulletsPerClip = -1;
	public int Clips = -1;
	public int Range = -1;
	public int EffectiveRange = -1;
	public int MinDamage = -1;
	public float ReloadTime = -1;
	public float FireRate = -1;
    /// <summary>
    /// MeleeSpeed starts at 1, not at -1 like the other combat stats.
    /// </summary>
    public float MeleeSpeed = 1;
	public float BaseSpread = -1;
	public float MaxSpread = -1;
	public float SpreadPerSecond = -1;
	public float DecreaseSpreadPerSec = -1;
	public string PreviewIcon = string.Empty;
	public string UniverseName = string.Empty;
	public int AccelerateNowPrice = 0;
	public int BlueprintsNeeded = 5;
	public int Rarity = 0;
	public bool FindInCrates = false;
    public string Description = string.Empty;
    public int TrialPrice = 0;
    public bool InPack = false;
    /// <summary>
    /// Stays null until assigned. Prices are unsigned, so no price can be negative.
    /// </summary>
    public Dictionary<string, uint> VirtualCurrencyPrices;
    public bool TournamentOnly = false;
    public bool VisibleForInventoryOnly = false;
	public List<string> Skins = new List<string>();
    public List<GunUpgradeSettings> Upgrade = new List<GunUpgradeSettings>();
	/// <summary>
	/// Skins, Upgrade and Tournament are created for each instance, so a new object never holds
	/// null for them.
	/// </summary>
	public GunTournamentSettings Tournament = new GunTournamentSettings();
}
