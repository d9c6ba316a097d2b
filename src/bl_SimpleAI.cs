using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Base of the simple bots (bl_AIHumanoid, bl_AITutor). On the master client it picks the nearest
/// enemy (a player or another bot, not of its own team outside free-for-all) within LookRange,
/// walks toward it on the NavMesh until within half the attack range, turns to it, and attacks
/// once every AttackRate seconds while it is within AttackRange. How an attack lands is Attack's
/// work; this base shoots the gun's damage along its line of sight.
/// </summary>
public class bl_SimpleAI : bl_PhotonHelper
{
    public float LookRange = 25f;
    public float AttackRange = 15f;
    [HideInInspector] public float AttackHalfRange = 7.5f;
    /// <summary>Seconds until the next attack (each attack may set it anew).</summary>
    public float AttackRate = 1f;
    public float RotationSpeed = 6f;
    /// <summary>Percent of hits that are headshots.</summary>
    public int heatShotPercent = 20;
    [NonSerialized] public Transform Target;

    private bl_AISync _sync;
    private bl_PlayerDamageManager _damageManager;
    private NavMeshAgent _agent;
    private float _attackTime;

    protected bl_AISync AISync
    {
        get { return _sync != null ? _sync : (_sync = GetComponent<bl_AISync>()); }
    }

    protected bl_PlayerDamageManager DamageManager
    {
        get { return _damageManager != null ? _damageManager : (_damageManager = GetComponent<bl_PlayerDamageManager>()); }
    }

    protected NavMeshAgent Agent
    {
        get { return _agent != null ? _agent : (_agent = GetComponent<NavMeshAgent>()); }
    }

    protected bl_Gun Gun
    {
        get { return AISync != null ? AISync.Gun : GetComponentInChildren<bl_Gun>(); }
    }

    public Team team
    {
        get { return AISync != null ? AISync.Team : Team.None; }
    }

    public string aiName
    {
        get { return AISync != null ? AISync.aiName : name; }
    }

    /// <summary>The kill-feed image of the bot's weapon.</summary>
    protected string WeaponImage
    {
        get
        {
            bl_Gun gun = Gun;
            switch (gun != null ? gun.typeOfGun : bl_Gun.weaponType.Count)
            {
                case bl_Gun.weaponType.Pistol: return "image_weapon_as_pistol_01";
                case bl_Gun.weaponType.Machinegun: return "image_weapon_as_riffle_01";
                case bl_Gun.weaponType.Shotgun: return "image_weapon_as_shotgun_01";
                default: return "image_empty";
            }
        }
    }

    /// <summary>The players' characters in the room (alive), each with its player.</summary>
    protected Dictionary<Transform, PhotonPlayer> PlayersInRoom
    {
        get
        {
            var players = new Dictionary<Transform, PhotonPlayer>();
            foreach (bl_PlayerDamageManager character in FindObjectsOfType<bl_PlayerDamageManager>())
            {
                PhotonPlayer player = character.IsAI || character.IsDead ? null : Array.Find(PhotonNetwork.playerList, p => p.NickName == character.name);
                if (player != null && !players.ContainsKey(character.transform))
                {
                    players.Add(character.transform, player);
                }
            }
            return players;
        }
    }

    protected virtual void OnEnable()
    {
        Target = null;
        _attackTime = 0f;
    }

    protected virtual void Update()
    {
        if (!PhotonNetwork.isMasterClient || (DamageManager != null && DamageManager.IsDead))
        {
            return;
        }
        if (Target == null || IsDeadTarget(Target))
        {
            Target = null;
            FindTarget();
            if (Target == null) return;
        }
        float distance = Vector3.Distance(Target.position, transform.position);
        if (distance > LookRange)
        {
            Target = null;
            return;
        }
        Look();
        if (Agent != null && Agent.isOnNavMesh)
        {
            Agent.isStopped = distance <= AttackHalfRange;
            if (!Agent.isStopped) Agent.SetDestination(Target.position);
            if (AISync != null) AISync.velocity = Agent.velocity;
        }
        if (distance < AttackRange)
        {
            CheckAtackTime(distance);
        }
    }

    private static bool IsDeadTarget(Transform target)
    {
        bl_PlayerDamageManager damageManager = target.root.GetComponent<bl_PlayerDamageManager>();
        return damageManager != null && damageManager.IsDead;
    }

    /// <summary>The nearest enemy within LookRange: players and other bots.</summary>
    private void FindTarget()
    {
        float nearest = LookRange;
        Transform found = null;
        var candidates = new List<KeyValuePair<Transform, Team>>();
        foreach (var p in PlayersInRoom) candidates.Add(new KeyValuePair<Transform, Team>(p.Key, GetTeamEnum(p.Value)));
        foreach (bl_AISync bot in FindObjectsOfType<bl_AISync>())
        {
            if (bot != AISync && !IsDeadTarget(bot.transform)) candidates.Add(new KeyValuePair<Transform, Team>(bot.transform, bot.Team));
        }
        foreach (var c in candidates)
        {
            float d = Vector3.Distance(c.Key.position, transform.position);
            if ((GetGameMode == GameMode.FFA || c.Value != team) && d < nearest)
            {
                nearest = d;
                found = c.Key;
            }
        }
        if (found != null)
        {
            SetAtackRange();
            GetTarget(found);
        }
    }

    /// <summary>The attack range follows the gun: its effective range, and half of it to keep.</summary>
    protected void SetAtackRange()
    {
        bl_Gun gun = Gun;
        if (gun != null && gun.effectiveRange > 0)
        {
            AttackRange = gun.effectiveRange;
        }
        AttackHalfRange = AttackRange * 0.5f;
    }

    protected void GetTarget(Transform target)
    {
        Target = target;
        if (AISync != null) AISync.target = target;
    }

    /// <summary>Turns toward the target at RotationSpeed, level with the ground.</summary>
    protected void Look()
    {
        Vector3 direction = Target.position - transform.position;
        direction.y = 0f;
        if (direction != Vector3.zero)
        {
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(direction), Time.deltaTime * RotationSpeed);
        }
    }

    /// <summary>Attacks a target within range once AttackRate has passed since the last attack.</summary>
    protected void CheckAtackTime(float distance)
    {
        if (distance > AttackRange)
        {
            return;
        }
        _attackTime += Time.deltaTime;
        if (_attackTime >= AttackRate)
        {
            _attackTime = 0f;
            Attack();
        }
    }

    /// <summary>One attack: the gun's damage to the target when nothing stands between.</summary>
    public virtual void Attack()
    {
        bl_Gun gun = Gun;
        bl_PlayerDamageManager victim = Target != null ? Target.root.GetComponent<bl_PlayerDamageManager>() : null;
        Vector3 eye = transform.position + Vector3.up * 1.5f;
        RaycastHit hit;
        if (gun == null || victim == null || !Physics.Raycast(eye, Target.position + Vector3.up - eye, out hit, AttackRange) || hit.transform.root != Target.root)
        {
            return;
        }
        victim.GetDamage(new bl_OnDamageInfo
        {
            mDamage = gun.damage, mFrom = aiName, mWeapon = WeaponImage, mWeaponID = gun.GunID, mWeaponType = gun.typeOfGun.ToString(),
            mDirection = transform.position, mHitPoint = hit.point, mHeatShot = UnityEngine.Random.Range(0, 100) < heatShotPercent
        });
        gun.AIInputUpdate();
    }
}
