using UnityEngine;

/// <summary>
/// Send this in the OnDamage call
/// so you can customize as any information of the player/bot action
/// </summary>
public class bl_OnDamageInfo
{
    public float mDamage = 10;
    public string mFrom = string.Empty; 
    public string mWeapon = string.Empty;
    public string mWeaponType = string.Empty; 
    public Vector3 mDirection = Vector3.zero;
    public Vector3 mHitPoint = Vector3.zero; 
    public bool mHeatShot = false;
    public int mWeaponLevel = 0;
    public int mWeaponID = 5;
    public int mWeaponRarity = 0;
    /// <summary>
    /// Stays null unless set, so readers must handle damage that has no player behind it.
    /// </summary>
    public PhotonPlayer mActor = null;
    public bool mFlash = false;
}
