/*
 * Turns stun, blind, fear, attack and movement commands into field writes on a BehaviorDataHolder
 * taken from the tree's "DataHolder" shared variable. OnEnable caches that holder. The CanMove,
 * CutSceneUnlock and Fear setters load it themselves if the cache is still empty. All other
 * members assume the cache is already filled, so they must be used only after OnEnable or one of
 * those setters has run. None of these methods moves or attacks directly; each one sets a flag or
 * a target in the holder.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using BehaviorDesigner;
using BehaviorDesigner.Runtime;

using EvmeTra.Game;
using EvmeTra.Behavior;

public class UnitBehavior : IBehavior
{
    private PatrolPathHolder customPatrolPath;
    /// <summary>
    /// Cached holder shared with the behavior tree; it stays null if the tree or its variable is
    /// missing.
    /// </summary>
    private BehaviorDataHolder dataHolder;

    private void OnEnable()
    {
        if (MyBehaviorTree == null) 
        {
            Debug.Log("<color=red>Behavior tree link on UnitBehavior is null</color>");
            return;
        }

        // If the tree defines no "DataHolder" variable, the cache is left empty and only a log
        // line is written.
        var sharedVariable = MyBehaviorTree.GetVariable("DataHolder");
        if (sharedVariable != null)
        {
            dataHolder = ((BehaviorDataHolder)sharedVariable.GetValue());
        }
        else 
        {
            Debug.Log("<color=red>sharedVariable is null</color>");
        }
    }

    private void OnDisable()
    {
    }


    public override void OnDamage(float damage, Attacker attacker)
    {
        // A hit provokes a move only when no enemy is known, the unit is not afraid, and the
        // attacker is destructible. The target is the attacker's position at that moment, and the
        // damage value is not used.
        if (!dataHolder.Enemy.Exist && !dataHolder.Me.Effects.InFear && attacker.transform.GetComponent<IDestructible>() != null)
        {
            MoveTo(attacker.transform.position);
        }
    }


    public override bool CanMove { 
        get
        {
            return dataHolder.Me.MovementSettings.CanMove;
        }
        set 
        {
            // Loading the holder here lets this setter be called before OnEnable has run.
            if(dataHolder == null) dataHolder = (BehaviorDataHolder)MyBehaviorTree.GetVariable("DataHolder").GetValue();
            dataHolder.Me.MovementSettings.CanMove = value;
        }
    }
    public override bool CutSceneUnlock 
    {
        get
        {
            return dataHolder.Me.UnitSettings.CutSceneUnlock;
        }
        set
        {
            if (dataHolder == null) dataHolder = (BehaviorDataHolder)MyBehaviorTree.GetVariable("DataHolder").GetValue();
            dataHolder.Me.UnitSettings.CutSceneUnlock = value;
        }
    }
    public override bool Fear {  
        get
        {
            return dataHolder.Me.Effects.InFear;
        }
        set
        {
            if (dataHolder == null) dataHolder = (BehaviorDataHolder)MyBehaviorTree.GetVariable("DataHolder").GetValue();
            dataHolder.Me.Effects.InFear = value;
        }
    }



    public override void Stun()
    {
        dataHolder.Me.Effects.InStun = true;
    }

    public override void UnStun()
    {
        dataHolder.Me.Effects.InStun = false;
    }

    /// <summary>
    /// Clears both Root and AttackTarget along with the ability to shoot. UnBlind restores only
    /// shooting, so targets must be acquired again.
    /// </summary>
    public override void Blind()
    {
        dataHolder.Me.AttackSettings.CanShoot = false;
        dataHolder.Enemy.Root = null;
        dataHolder.Enemy.AttackTarget = null;
    }

    public override void UnBlind()
    {
        dataHolder.Me.AttackSettings.CanShoot = true;
    }

    public override void AttackTarget(Transform target)
    {
        // Passing null clears the enemy, even while the unit is afraid.
        if (target == null)
        {
            dataHolder.Enemy.Root = null;
            dataHolder.Enemy.AttackTarget = null;
        }
        else
        {
            // Fear blocks new targets, and a target without IDestructible is dropped silently.
            if (dataHolder.Me.Effects.InFear) return;

            IDestructible enemy = target.GetComponent<IDestructible>();
            if (enemy == null) return;

            // Sets Root only, and resets DelayAfterLoseTarget for the new enemy.
            dataHolder.Enemy.Root = target;
            dataHolder.Me.UnitSettings.DelayAfterLoseTarget = false;
        }
    }

    public override void ConvertToAlly()
    {
    }

    public override void ConvertToEnemy()
    {
    }

    public override void OnFallDown()
    {
        dataHolder.Me.AttackSettings.CanShoot = false;
    }

    /// <summary>
    /// Must be run as a coroutine. After delayTime seconds it restores the shooting that OnFallDown
    /// disabled.
    /// </summary>
    public override IEnumerator OnStandUp(float delayTime)
    {
        yield return new WaitForSeconds(delayTime);
        dataHolder.Me.AttackSettings.CanShoot = true;
    }


    public override void MoveTo(Vector3 movePoint)
    {
        // Repositions the existing Target transform and flags the move order as received.
        dataHolder.Me.MovementSettings.Target.position = movePoint;
        dataHolder.Me.MovementSettings.IsMoveOrderRecieved = true;
    }

    public override void UseCustomWalkSpeed(float customSpeed)
    {
        // Switches the custom speed on together with its value; it is never switched off in this
        // class.
        dataHolder.Me.MovementSettings.UseCustomWalkSpeed = true;
        dataHolder.Me.MovementSettings.CustomWalkSpeed = customSpeed;
    }

    public override bool CanPatrol
    {
        get
        {
            return dataHolder.Me.MovementSettings.CanPatrol;
        }
        set
        {
            dataHolder.Me.MovementSettings.CanPatrol = value;
        }
    }

    public override void UseCustomPatrolSpeed(float customSpeed)
    {
        // Same pattern as the walk speed: the flag and the value are written together, and nothing
        // here resets the flag.
        dataHolder.Me.MovementSettings.UseCustomPatrolSpeed = true;
        dataHolder.Me.MovementSettings.CustomPatrolSpeed = customSpeed;
    }
}
