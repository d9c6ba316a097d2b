/*
 * Defines the base contract for unit behavior components, together with Behavior Designer shared
 * variable types that let a tree hold game objects such as a BehaviorDataHolder, a cover node, a
 * patrol path, a CharacterController or a view trigger. Every IBehavior command throws
 * NotImplementedException by default, so a subclass must override each command it expects to
 * receive. The four bool properties are plain storage unless a subclass overrides them. Each
 * shared variable class wraps one serialized field. It exposes that field through a typed Value
 * and through the untyped GetValue/SetValue pair, and SetValue casts, so an object of the wrong
 * type makes it throw.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using BehaviorDesigner;
using BehaviorDesigner.Runtime;

using EvmeTra.Game;

[Serializable]
public class IBehavior : MonoBehaviour
{
    /// <summary>
    /// Serialized so the tree can be linked in the Inspector; the property also allows code to
    /// assign it at runtime.
    /// </summary>
    [SerializeField] BehaviorTree _myBehaviorTree;

    public BehaviorTree MyBehaviorTree { get { return _myBehaviorTree; } set { _myBehaviorTree = value; } }

    /// <summary>
    /// Throws by default. Only call it on a subclass that overrides it; the same holds for every
    /// command below.
    /// </summary>
    public virtual void Stun()
    {
        throw new System.NotImplementedException();
    }

    public virtual void UnStun()
    {
        throw new System.NotImplementedException();
    }

    public virtual void Blind()
    {
        throw new System.NotImplementedException();
    }

    public virtual void UnBlind()
    {
        throw new System.NotImplementedException();
    }

    public virtual void AttackTarget(Transform target)
    {
        throw new System.NotImplementedException();
    }

    public virtual void ConvertToAlly()
    {
        throw new System.NotImplementedException();
    }

    public virtual void ConvertToEnemy()
    {
        throw new System.NotImplementedException();
    }

    /// <summary>
    /// AIBehavior and UnitBehavior do not override this, so calling it on them still throws.
    /// </summary>
    public virtual void OnAnnounce(Vector3 enemyPos)
    {
        throw new System.NotImplementedException();
    }

    public virtual void OnDamage(float damage, Attacker attacker)
    {
        throw new System.NotImplementedException();
    }

    public virtual void OnFallDown()
    {
        throw new System.NotImplementedException();
    }

    /// <summary>
    /// This base body has no yield, so it is not an iterator. The exception is therefore thrown as
    /// soon as the method is called, not when the coroutine first runs.
    /// </summary>
    public virtual IEnumerator OnStandUp(float delayTime)
    {
        throw new System.NotImplementedException();
    }

    public virtual void UseCustomWalkSpeed(float customSpeed)
    {
        throw new System.NotImplementedException();
    }

    public virtual void UseCustomPatrolSpeed(float customSpeed)
    {
        throw new System.NotImplementedException();
    }

    public virtual void MoveTo(Vector3 movePoint)
    {
        throw new System.NotImplementedException();
    }

    /// <summary>
    /// Auto-properties hold plain values here. AIBehavior and UnitBehavior override them to read
    /// and write the data holder instead.
    /// </summary>
    public virtual bool CutSceneUnlock { get; set; }
    public virtual bool Fear { get; set; }
    public virtual bool CanPatrol { get; set; }
    public virtual bool CanMove { get; set; }
}

[Serializable]
public class BehaviorDataHolderSharedVariable : SharedVariable
{
    /// <summary>
    /// Serialized so the value assigned in the tree's variable list is saved with it.
    /// </summary>
    [SerializeField] private EvmeTra.Behavior.BehaviorDataHolder mValue;

    public EvmeTra.Behavior.BehaviorDataHolder Value { get { return mValue; } set { mValue = value; } }
    public override object GetValue()
    {
        return mValue;
    }

    public override void SetValue(object value)
    {
        // A hard cast: a value of another type throws InvalidCastException, while null is
        // accepted.
        mValue = (EvmeTra.Behavior.BehaviorDataHolder)value;
    }
    public override string ToString()
    {
        // Prints "null" instead of throwing when no holder is assigned.
        return mValue == null ? "null" : mValue.ToString();
    }
}

[Serializable]
public class CoverNodesVar : SharedVariable
{
    [SerializeField] private CoverNode mValue;

    public CoverNode Value { get { return mValue; } set { mValue = value; } }
    public override object GetValue()
    {
        return mValue;
    }

    public override void SetValue(object value)
    {
        // Same cast rule as the other shared variables: the wrong type throws and null passes.
        mValue = (CoverNode)value;
    }
    public override string ToString()
    {
        return mValue == null ? "null" : mValue.ToString();
    }
}

[Serializable]
public class IDestructibleSharedVariable : SharedVariable
{
    [SerializeField] private IDestructible mValue;

    public IDestructible Value { get { return mValue; } set { mValue = value; } }
    public override object GetValue()
    {
        return mValue;
    }

    public override void SetValue(object value)
    {
        mValue = (IDestructible)value;
    }
    public override string ToString()
    {
        return mValue == null ? "null" : mValue.ToString();
    }
}

[Serializable]
public class MoveTargetTypeSharedVariable : SharedVariable
{
    /// <summary>
    /// The enum field is a value type and never null, which is why ToString below needs no null
    /// check.
    /// </summary>
    [SerializeField] private SelectPointToMove.SelectMoveTargetType mValue;

    public SelectPointToMove.SelectMoveTargetType Value { get { return mValue; } set { mValue = value; } }
    public override object GetValue()
    {
        return mValue;
    }

    public override void SetValue(object value)
    {
        // Unboxing to the enum throws when value is null or is not that enum type.
        mValue = (SelectPointToMove.SelectMoveTargetType)value;
    }
    public override string ToString()
    {
        return mValue.ToString();
    }
}

[Serializable]
public class PathHolderVar : SharedVariable
{
    [SerializeField] private PatrolPathHolder mValue;

    public PatrolPathHolder Value { get { return mValue; } set { mValue = value; } }
    public override object GetValue()
    {
        return mValue;
    }

    public override void SetValue(object value)
    {
        mValue = (PatrolPathHolder)value;
    }
    public override string ToString()
    {
        return mValue == null ? "null" : mValue.ToString();
    }
}

[Serializable]
public class UnitControllerVar : SharedVariable
{
    /// <summary>
    /// Holds a CharacterController and follows the same wrapping pattern as the other classes.
    /// </summary>
    [SerializeField] private CharacterController mValue;

    public CharacterController Value { get { return mValue; } set { mValue = value; } }
    public override object GetValue()
    {
        return mValue;
    }

    public override void SetValue(object value)
    {
        mValue = (CharacterController)value;
    }
    public override string ToString()
    {
        return mValue == null ? "null" : mValue.ToString();
    }
}

[Serializable]
public class ViewAreaTriggerVar : SharedVariable
{
    [SerializeField] private EvmeTra.Game.AreaTrigger.ViewAreaTrigger mValue;

    public EvmeTra.Game.AreaTrigger.ViewAreaTrigger Value { get { return mValue; } set { mValue = value; } }
    public override object GetValue()
    {
        return mValue;
    }

    public override void SetValue(object value)
    {
        // Casts straight to ViewAreaTrigger, so callers must pass that exact type or null.
        mValue = (EvmeTra.Game.AreaTrigger.ViewAreaTrigger)value;
    }
    public override string ToString()
    {
        return mValue == null ? "null" : mValue.ToString();
    }
}
