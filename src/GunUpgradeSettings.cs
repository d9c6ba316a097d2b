/*
 * Data for one upgrade step of a gun: the same combat stat fields as GunInitSettings, plus
 * mastery, kit, part, timing and price values. Only GunID starts at a non-zero value (-1).
 */
using System;

public class GunUpgradeSettings {
    public int GunID = -1;
    public int Damage;
    public int BulletsPerClip;
    public int Clips;
    public int Range;
    public int EffectiveRange;
    public int MinDamage;
    public float ReloadTime;
    public float FireRate;
    public float BaseSpread;
    public float MaxSpread;
    public float SpreadPerSecond;
    public float DecreaseSpreadPerSec;
    public int MasteryScore;
    public int WeaponKits;
    public int Parts;
    public int TimeToUpgrade;
    public int AccelerateForFreeTime;
    public int UpgradeNowPrice;
}
