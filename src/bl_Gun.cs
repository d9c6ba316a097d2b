using System;
using System.Collections;
using System.Collections.Generic;
using CytaVan.Common.Utils.PlayFab;
using EvmeTra.App;
using EvmeTra.Game.Player;
using EvmeTra.UI.Game.Common;
using EvmeTra.UI.Menu.Equipment;
using UnityEngine;
using CrossPlatformInputManager = UnityStandardAssets.CrossPlatformInput.CrossPlatformInputManager;

/// <summary>
/// A weapon in a character's hands. The local player's gun fires at its rate while the attack
/// button is held (or, with auto attack, while an enemy is in its sights), spends a bullet a shot,
/// reloads from its spare clips and deals its damage through bl_PlayerDamageManager to what a ray
/// along the aim hits within range. A melee weapon strikes what is in front of it; a grenade is
/// thrown and explodes after its fuse, hurting everyone in its radius. A bot's gun is driven by
/// its attack tasks, which deal the damage themselves and call AIInputUpdate for the shot's
/// timing, sound and state; remote copies replay shots with AIFire and AIGrenadeFire.
/// </summary>
public class bl_Gun : MonoBehaviour
{
    /// <summary>Weapon kinds; Count (the last) means "no kind".</summary>
    public enum weaponType
    {
        Pistol,
        Machinegun,
        Shotgun,
        Sniper,
        Burst,
        Knife,
        Launcher,
        Count
    }

    /// <summary>The virtual button the fire control presses.</summary>
    public const string FireButton = "Attack";
    private const float EyeHeight = 1.6f;
    private const float WallDistance = 0.8f;

    [Header("Info")]
    public int GunID;
    public weaponType typeOfGun = weaponType.Machinegun;
    [HideInInspector] public string previewIcon = string.Empty;
    [HideInInspector] public string skinPrefix = string.Empty;
    [HideInInspector] public int upgradeLevel;
    [HideInInspector] public int rarity;

    [Header("Stats")]
    public int damage = 20;
    /// <summary>Seconds between shots (or strikes).</summary>
    public float fireRate = 0.1f;
    public float range = 100f;
    /// <summary>Distance the bots attack from.</summary>
    public int effectiveRange = 50;
    public int bulletsPerClip = 30;
    public int BulletsLeft = 30;
    /// <summary>Spare clips.</summary>
    public int NumberOfClips = 3;
    public float reloadTime = 2f;
    /// <summary>Reloaded a round at a time (each round takes reloadTime / bulletsPerClip).</summary>
    public bool reloadRepeat;
    public float baseSpread = 1f;
    public float maxSpread = 5f;
    public float spreadPerSecond = 3f;
    public float decreaseSpreadPerSec = 6f;
    [HideInInspector] public float spread = 1f;
    /// <summary>Throw speed of a grenade.</summary>
    public float bulletSpeed = 15f;
    public float meleeSpeed = 1f;
    public int meleeTypeID = -1;
    public float grenadeFuse = 2f;
    public float explosionRadius = 5f;

    [Header("Model")]
    public Transform muzzlePoint;
    public Transform R_GunBody;
    public Transform R_GunBreechblock;
    public Transform R_GunMagazine;
    public Transform L_GunBody;
    public Transform L_GunBreechblock;
    public Transform L_GunMagazine;
    public RuntimeAnimatorController GameAnimController;
    public RuntimeAnimatorController PreviewAnimController;
    /// <summary>Controllers by the character's animation group (its customization set's
    /// AnimControllerGroup); a character without a group uses GameAnimController.</summary>
    public RuntimeAnimatorController[] GroupAnimControllers = new RuntimeAnimatorController[0];
    public AudioClip FireSound;
    public AudioClip DeaditeFireSound;

    [Header("Control")]
    public bool localPlayer = true;
    public bool isAIGun;
    /// <summary>The gun's own trigger may fire (attack tasks clear it: they fire it themselves).</summary>
    public bool CanFire = true;
    public bool canAIM = true;
    /// <summary>Where a bot aims its shot.</summary>
    [HideInInspector] public Vector3 CrosshairPosition;
    /// <summary>Where a bot's shot or throw starts, and its direction.</summary>
    [HideInInspector] public Vector3 AiGunPosition;
    [HideInInspector] public Quaternion AiGunRotation = Quaternion.identity;
    /// <summary>Called when a grenade has left the hand.</summary>
    [NonSerialized] public Action endOfThrowGrenade;

    private bool _enabled = true;
    private bool _infinite;
    private float _baseFireRate = -1f;
    private float _nextFire;
    private float _lastShot = -10f;
    private bool _wasFiring;
    private Coroutine _reload;
    private Animator _heatAnimator;
    private AudioClip _fireSound;
    private string _playerOnSight = string.Empty;
    private bool _enemyOnSight;
    private AmmoController _ammoShown;
    /// <summary>The player's saved state of this gun, which counts its shots, hits and kills
    /// and the mastery its kills earn (saved with the player's data at the match's end).</summary>
    private WeaponState _state;

    /// <summary>Takes input and fires while true; a gun put away or shown as a preview is off.</summary>
    public bool Enabled
    {
        get { return _enabled; }
        set { _enabled = value; }
    }

    public bool isReloading { get; private set; }

    /// <summary>A shot went off within the last moment.</summary>
    public bool isFiring
    {
        get { return Time.time - _lastShot < Mathf.Max(fireRate, 0.1f) * 1.5f; }
    }

    /// <summary>Ready for its next shot, strike or throw.</summary>
    public bool Ready
    {
        get { return !isReloading && Time.time >= _nextFire; }
    }

    /// <summary>The aim is blocked by a wall right in front of the player.</summary>
    public bool inFrontOfTheWall { get; private set; }

    /// <summary>Name of the player or bot in the sights (within range), or empty.</summary>
    public string PlayerOnSight
    {
        get { return _playerOnSight; }
    }

    public bool Is(weaponType type)
    {
        return typeOfGun == type;
    }

    /// <summary>Makes sure the gun has a muzzle to shoot from (its own transform when none is set).</summary>
    public void CheckGun()
    {
        if (muzzlePoint == null)
        {
            muzzlePoint = transform;
        }
    }

    /// <summary>
    /// Applies the gun's settings: the base values that are set (not -1), plus the upgrade level
    /// the player reached (the last upgrade during a trial), or the tournament values instead in
    /// tournament mode; then a full clip, the spare clips and the skin the player chose.
    /// </summary>
    public void SetUp(GunInitSettings settings, WeaponState state, Animator heatAnimator, bool tournament)
    {
        _heatAnimator = heatAnimator;
        _state = state;
        GunID = settings.GunID;
        previewIcon = settings.PreviewIcon;
        rarity = settings.Rarity;
        upgradeLevel = state != null ? state.UpgradeLevel : 0;
        meleeSpeed = settings.MeleeSpeed;
        meleeTypeID = settings.MeleeTypeID;
        _infinite = settings.Infinite;

        GunTournamentSettings t = tournament ? settings.Tournament : new GunTournamentSettings();
        GunUpgradeSettings up = tournament ? null : UpgradeOf(settings, state);
        up = up ?? new GunUpgradeSettings();
        damage = Stat(damage, settings.Damage, t.Damage, up.Damage);
        bulletsPerClip = Stat(bulletsPerClip, settings.BulletsPerClip, t.BulletsPerClip, up.BulletsPerClip);
        NumberOfClips = Stat(NumberOfClips, settings.Clips, t.Clips, up.Clips);
        range = Stat(range, settings.Range, t.Range, up.Range);
        effectiveRange = Stat(effectiveRange, settings.EffectiveRange, t.EffectiveRange, up.EffectiveRange);
        reloadTime = Stat(reloadTime, settings.ReloadTime, t.ReloadTime, up.ReloadTime);
        fireRate = Stat(fireRate, settings.FireRate, t.FireRate, up.FireRate);
        baseSpread = Stat(baseSpread, settings.BaseSpread, t.BaseSpread, up.BaseSpread);
        maxSpread = Stat(maxSpread, settings.MaxSpread, t.MaxSpread, up.MaxSpread);
        spreadPerSecond = Stat(spreadPerSecond, settings.SpreadPerSecond, t.SpreadPerSecond, up.SpreadPerSecond);
        decreaseSpreadPerSec = Stat(decreaseSpreadPerSec, settings.DecreaseSpreadPerSec, t.DecreaseSpreadPerSec, up.DecreaseSpreadPerSec);
        _baseFireRate = fireRate;
        spread = baseSpread;
        BulletsLeft = bulletsPerClip;

        List<SkinDataItem> skins;
        if (state != null && !string.IsNullOrEmpty(state.SkinUid) && PlayFabManager.Instance.TryGetItemInitSettings("Skin", out skins))
        {
            SkinDataItem skin = skins.Find(s => s.Uid == state.SkinUid);
            if (skin != null)
            {
                skinPrefix = skin.Prefix;
            }
        }
    }

    private static GunUpgradeSettings UpgradeOf(GunInitSettings settings, WeaponState state)
    {
        if (state == null || settings.Upgrade.Count == 0) return null;
        if (state.TrialTimestamp > 0) return settings.Upgrade[settings.Upgrade.Count - 1];
        return state.UpgradeLevel > 0 && state.UpgradeLevel <= settings.Upgrade.Count ? settings.Upgrade[state.UpgradeLevel - 1] : null;
    }

    private static int Stat(int current, int set, int tournament, int upgrade)
    {
        int value = tournament >= 0 ? tournament : set;
        return value >= 0 ? value + upgrade : current;
    }

    private static float Stat(float current, float set, float tournament, float upgrade)
    {
        float value = tournament >= 0 ? tournament : set;
        return value >= 0 ? value + upgrade : current;
    }

    /// <summary>A melee weapon strikes faster by its melee speed (2 halves the time between strikes).</summary>
    public void CalcMeleeSpeed()
    {
        if (_baseFireRate < 0f)
        {
            _baseFireRate = fireRate;
        }
        if (typeOfGun == weaponType.Knife && meleeSpeed > 0f)
        {
            fireRate = _baseFireRate / meleeSpeed;
        }
    }

    /// <summary>The Animator controller for this weapon: the preview's, or the one for the
    /// character's animation group.</summary>
    public RuntimeAnimatorController AnimController(bool preview, Customization customization = null)
    {
        if (preview)
        {
            return PreviewAnimController != null ? PreviewAnimController : GameAnimController;
        }
        CustomizationSet set;
        if (customization != null && customization.CurrentSetName != null && customization.Sets.TryGetValue(customization.CurrentSetName, out set)
            && set.AnimControllerGroup >= 0 && set.AnimControllerGroup < GroupAnimControllers.Length && GroupAnimControllers[set.AnimControllerGroup] != null)
        {
            return GroupAnimControllers[set.AnimControllerGroup];
        }
        return GameAnimController;
    }

    /// <summary>A deadite's weapon sounds as its attack, everyone else's as the gun.</summary>
    public void SetupFireSound(DeaditeType deaditeType)
    {
        _fireSound = deaditeType != DeaditeType.None && DeaditeFireSound != null ? DeaditeFireSound : FireSound;
    }

    void Update()
    {
        float change = isFiring ? spreadPerSecond : -decreaseSpreadPerSec;
        spread = Mathf.Clamp(spread + change * Time.deltaTime, baseSpread, maxSpread);
        UpdateWeaponState();
        if (!_enabled || isAIGun || !localPlayer)
        {
            return;
        }

        LookAhead();
        ShowAmmo();
        if (typeOfGun == weaponType.Knife || typeOfGun == weaponType.Launcher)
        {
            return;
        }
        bool trigger = CrossPlatformInputManager.GetButton(FireButton) || (_enemyOnSight && AppController.Instance.Model.InputSettings.AutoAttack);
        if (trigger && CanFire && !inFrontOfTheWall && Ready && BulletsLeft > 0)
        {
            Fire();
        }
        if (BulletsLeft <= 0 && !isReloading)
        {
            CheckReloading();
        }
    }

    /// <summary>The HUD shows the local player's gun in hand: its icon, the clip and the reload.</summary>
    private void ShowAmmo()
    {
        bl_GameManager gameManager = bl_UtilityHelper.GetGameManager;
        bl_RoomMenu roomMenu = gameManager != null ? gameManager.GetComponent<bl_RoomMenu>() : null;
        AmmoController ammo = roomMenu != null && roomMenu.GamePlayHUD != null ? roomMenu.GamePlayHUD.GetComponentInChildren<AmmoController>(true) : null;
        if (ammo == null || typeOfGun == weaponType.Knife || typeOfGun == weaponType.Launcher)
        {
            return;
        }
        if (ammo != _ammoShown)
        {
            _ammoShown = ammo;
            ammo.SetWeaponIcon(previewIcon);
        }
        ammo.SetBulletsLeft(BulletsLeft, bulletsPerClip, isReloading);
    }

    /// <summary>What the aim meets: a wall right in front, and the player, bot or target (a
    /// destructible) in the sights, which the crosshair locks on.</summary>
    private void LookAhead()
    {
        Transform root = transform.root;
        RaycastHit hit;
        Vector3 eye = root.position + Vector3.up * EyeHeight;
        inFrontOfTheWall = Physics.Raycast(eye, root.forward, out hit, WallDistance) && hit.transform.root.GetComponent<bl_PlayerDamageManager>() == null
            && hit.transform.GetComponentInParent<DestructibleObject>() == null;
        bool seen = Physics.Raycast(eye, root.forward, out hit, range);
        bl_PlayerDamageManager target = seen ? hit.transform.root.GetComponent<bl_PlayerDamageManager>() : null;
        DestructibleObject prop = seen && target == null ? hit.transform.GetComponentInParent<DestructibleObject>() : null;
        _playerOnSight = target != null ? target.transform.root.name : string.Empty;
        _enemyOnSight = (target != null && !target.IsDead && !IsTeammate(GetComponentInParent<bl_PlayerSync>(), target)) || prop != null;
        bl_GameManager gameManager = bl_UtilityHelper.GetGameManager;
        bl_Crosshair crosshair = gameManager != null ? gameManager.GetComponent<bl_Crosshair>() : null;
        if (crosshair != null && _enemyOnSight)
        {
            crosshair.Target = hit.transform;
            crosshair.IsHumanoid = target != null;
        }
    }

    /// <summary>One shot of the local player: a bullet spent, spread added, and the damage dealt
    /// to what the (spread) ray along the aim hits within range.</summary>
    private void Fire()
    {
        BulletsLeft--;
        Shot();
        if (_state != null) _state.ShotsNumber++;
        Transform root = transform.root;
        Vector3 direction = Quaternion.Euler(UnityEngine.Random.Range(-spread, spread), UnityEngine.Random.Range(-spread, spread), 0f) * Vector3.forward;
        RaycastHit hit;
        if (Physics.Raycast(root.position + Vector3.up * EyeHeight, root.rotation * direction, out hit, range))
        {
            Hit(hit.transform, hit.point, damage);
        }
    }

    /// <summary>Marks the shot: next one after fireRate, the sound, the firing state.</summary>
    private void Shot()
    {
        _nextFire = Time.time + fireRate;
        _lastShot = Time.time;
        AudioSource source = GetComponent<AudioSource>();
        AudioClip clip = _fireSound != null ? _fireSound : FireSound;
        if (source != null && clip != null)
        {
            source.clip = clip;
            source.Play();
        }
    }

    /// <summary>Deals damage to the player or bot that owns the hit object, unless it is a
    /// teammate or this gun's own holder, or to the destructible prop that was hit.</summary>
    private void Hit(Transform hitObject, Vector3 point, float amount)
    {
        DestructibleObject prop = hitObject.GetComponentInParent<DestructibleObject>();
        if (prop != null)
        {
            prop.GetDamage(amount, point);
        }
        bl_PlayerDamageManager target = hitObject.root.GetComponent<bl_PlayerDamageManager>();
        if (target == null || hitObject.root == transform.root || IsTeammate(GetComponentInParent<bl_PlayerSync>(), target))
        {
            return;
        }
        bool alive = !target.IsDead;
        target.GetDamage(DamageInfo(amount, point));
        if (_state != null && alive)
        {
            _state.GoodShotsNumber++;
            if (target.IsDead)
            {
                _state.KillsNumber++;
                _state.MasteryScore += target.ScorePerKill;
            }
        }
    }

    private bl_OnDamageInfo DamageInfo(float amount, Vector3 point)
    {
        return new bl_OnDamageInfo
        {
            mDamage = amount,
            mFrom = OwnerName,
            mWeapon = previewIcon,
            mWeaponType = typeOfGun.ToString(),
            mWeaponID = GunID,
            mWeaponLevel = upgradeLevel,
            mWeaponRarity = rarity,
            mDirection = transform.root.position,
            mHitPoint = point,
            mActor = localPlayer && !isAIGun ? PhotonNetwork.player : null
        };
    }

    private string OwnerName
    {
        get
        {
            bl_AISync bot = GetComponentInParent<bl_AISync>();
            return bot != null ? bot.aiName : PhotonNetwork.player.NickName;
        }
    }

    /// <summary>Outside free-for-all, the holder's team is spared.</summary>
    private static bool IsTeammate(bl_PlayerSync mine, bl_PlayerDamageManager target)
    {
        bl_PlayerSync theirs = target.GetComponent<bl_PlayerSync>();
        return mine != null && theirs != null && mine != theirs && target.GetGameMode != GameMode.FFA && mine.Team == theirs.Team;
    }

    /// <summary>Reloads when the clip is empty and a spare clip is left (a gun that was put away
    /// mid-reload starts again).</summary>
    public void CheckReloading()
    {
        if (!isReloading && BulletsLeft < bulletsPerClip && (BulletsLeft <= 0 || _reload != null) && (NumberOfClips > 0 || _infinite) && isActiveAndEnabled)
        {
            _reload = StartCoroutine(Reload());
        }
    }

    public void StopReloading()
    {
        if (isReloading)
        {
            StopCoroutine(_reload);
            isReloading = false;
        }
    }

    private IEnumerator Reload()
    {
        isReloading = true;
        if (_heatAnimator != null)
        {
            _heatAnimator.SetTrigger("Reload");
            _heatAnimator.SetBool("Reload_Repeat", reloadRepeat);
        }
        if (reloadRepeat)
        {
            while (BulletsLeft < bulletsPerClip)
            {
                yield return new WaitForSeconds(reloadTime / Mathf.Max(bulletsPerClip, 1));
                BulletsLeft++;
            }
        }
        else
        {
            yield return new WaitForSeconds(reloadTime);
            BulletsLeft = bulletsPerClip;
        }
        if (!_infinite)
        {
            NumberOfClips--;
        }
        isReloading = false;
        _reload = null;
    }

    /// <summary>A melee strike (called each frame while the attack is held; it lands once per
    /// fireRate): damage to what is in front within range.</summary>
    public void Knife_Fire()
    {
        if (!Ready)
        {
            return;
        }
        Shot();
        if (_state != null) _state.ShotsNumber++;
        Transform root = transform.root;
        RaycastHit hit;
        if (Physics.Raycast(root.position + Vector3.up * EyeHeight * 0.75f, root.forward, out hit, range))
        {
            Hit(hit.transform, hit.point, damage);
        }
    }

    /// <summary>
    /// Throws the grenade from the hand (a bot's from AiGunPosition); it flies under gravity, stops
    /// where it lands and explodes when its fuse ends. After timeout (held too long) it explodes in
    /// the hand. endOfThrowGrenade is called once the grenade has left the hand.
    /// </summary>
    public void GrenadeFire(bool timeout)
    {
        Shot();
        CheckGun();
        Vector3 from = isAIGun ? AiGunPosition : muzzlePoint.position;
        Quaternion direction = isAIGun ? AiGunRotation : transform.root.rotation;
        Host.StartCoroutine(Fly(from, direction * Vector3.forward * bulletSpeed + Vector3.up * bulletSpeed * 0.3f, timeout ? 0f : grenadeFuse,
            transform.root, GetComponentInParent<bl_PlayerSync>(), DamageInfo(damage, from)));
        StartCoroutine(EndOfThrow(null));
    }

    /// <summary>A remote copy shows a bot's throw; it hurts no one (the bot's owner deals the damage).</summary>
    public void AIGrenadeFire(float spreadValue, Vector3 position, Quaternion rotation, Action onThrown)
    {
        Shot();
        Host.StartCoroutine(Fly(position, rotation * Vector3.forward * bulletSpeed + Vector3.up * bulletSpeed * 0.3f, grenadeFuse, transform.root, null, null));
        StartCoroutine(EndOfThrow(onThrown));
    }

    /// <summary>A remote copy shows a shot fired elsewhere (its sound and state).</summary>
    public void AIFire(float spreadValue, Vector3 position, Quaternion rotation)
    {
        spread = Mathf.Clamp(spreadValue, baseSpread, maxSpread);
        Shot();
    }

    /// <summary>A bot's shot that its attack task has already dealt: its timing, sound and the
    /// holder's firing state.</summary>
    public void AIInputUpdate()
    {
        Shot();
    }

    /// <summary>The grenade's flight runs on the holder (the gun itself is put away meanwhile).</summary>
    private MonoBehaviour Host
    {
        get
        {
            bl_PlayerSync sync = GetComponentInParent<bl_PlayerSync>();
            return sync != null && sync.isActiveAndEnabled ? (MonoBehaviour)sync : this;
        }
    }

    private IEnumerator EndOfThrow(Action onThrown)
    {
        yield return new WaitForSeconds(Mathf.Max(fireRate, 0.1f));
        if (onThrown != null) onThrown();
        if (endOfThrowGrenade != null) endOfThrowGrenade();
    }

    /// <summary>The grenade flies under gravity, stops where it lands and, when the fuse ends,
    /// explodes with the thrower's damage info (kept at the throw: the gun may be gone by then),
    /// or without one only disappears.</summary>
    private IEnumerator Fly(Vector3 position, Vector3 velocity, float fuse, Transform holder, bl_PlayerSync sync, bl_OnDamageInfo info)
    {
        var body = new GameObject("Thrown grenade");
        body.transform.position = position;
        bool landed = false;
        for (float t = 0f; t < fuse; t += Time.deltaTime)
        {
            yield return null;
            if (landed || body == null) continue;
            Vector3 step = velocity * Time.deltaTime;
            velocity += Physics.gravity * Time.deltaTime;
            RaycastHit hit;
            if (Physics.Raycast(body.transform.position, step, out hit, step.magnitude) && !hit.collider.isTrigger
                && hit.transform.root != holder)
            {
                body.transform.position = hit.point;
                landed = true;
            }
            else
            {
                body.transform.position += step;
            }
        }
        Vector3 at = body != null ? body.transform.position : position;
        if (body != null) Destroy(body);
        if (info != null)
        {
            Explode(at, holder, sync, info);
        }
    }

    /// <summary>Everyone within the radius takes the grenade's damage, less with distance (half
    /// at half the radius); the thrower's teammates are spared, the thrower is not.</summary>
    private void Explode(Vector3 center, Transform holder, bl_PlayerSync sync, bl_OnDamageInfo info)
    {
        var hurt = new HashSet<bl_PlayerDamageManager>();
        foreach (Collider c in Physics.OverlapSphere(center, explosionRadius, Physics.DefaultRaycastLayers))
        {
            bl_PlayerDamageManager target = c.transform.root.GetComponent<bl_PlayerDamageManager>();
            if (target == null || !hurt.Add(target) || (target.transform.root != holder && IsTeammate(sync, target)))
            {
                continue;
            }
            float distance = Vector3.Distance(center, target.transform.position);
            target.GetDamage(new bl_OnDamageInfo
            {
                mDamage = info.mDamage * Mathf.Clamp01(1f - distance / explosionRadius), mFrom = info.mFrom, mWeapon = info.mWeapon,
                mWeaponType = info.mWeaponType, mWeaponID = info.mWeaponID, mWeaponLevel = info.mWeaponLevel,
                mWeaponRarity = info.mWeaponRarity, mDirection = center, mHitPoint = target.transform.position, mActor = info.mActor
            });
        }
    }

    /// <summary>Stops the weapon (and hides the hand's parts when asked), e.g. while the other hand
    /// stabs or throws.</summary>
    public void DisableWeapon(DoubleGunHelper.Hand hand, bool hide)
    {
        _enabled = false;
        StopReloading();
        if (hide)
        {
            ActivateDoubleGun(hand, false);
        }
    }

    /// <summary>The weapon works again and the hand's parts show.</summary>
    public void EnableWeapon(DoubleGunHelper.Hand hand)
    {
        _enabled = true;
        ActivateDoubleGun(hand, true);
    }

    /// <summary>Shows or hides the parts in a hand (Unknow: both hands).</summary>
    public void ActivateDoubleGun(DoubleGunHelper.Hand hand, bool active)
    {
        var parts = new List<Transform>();
        if (hand != DoubleGunHelper.Hand.Left) parts.AddRange(new[] { R_GunBody, R_GunBreechblock, R_GunMagazine });
        if (hand != DoubleGunHelper.Hand.Right) parts.AddRange(new[] { L_GunBody, L_GunBreechblock, L_GunMagazine });
        foreach (Transform part in parts)
        {
            if (part != null) part.gameObject.SetActive(active);
        }
    }

    /// <summary>The holder's weapon state follows the gun: reloading, firing, or aimed after a shot.</summary>
    private void UpdateWeaponState()
    {
        bool firing = isFiring;
        bl_PlayerSync sync = isReloading || firing || _wasFiring ? GetComponentInParent<bl_PlayerSync>() : null;
        if (sync != null)
        {
            sync.WeaponState = isReloading ? "Reloading" : firing ? "Firing" : "Aimed";
        }
        _wasFiring = firing || isReloading;
    }
}
