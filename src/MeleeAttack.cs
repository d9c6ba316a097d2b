/*
 * Behavior Designer attack action whose awake and start hooks are empty and whose update always
 * returns Success, so it completes on its first tick.
 */
using UnityEngine;
using CytaVan.Common.Utils;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("EvmeTra/Atack")]
public class MeleeAttack : Action
{
    public BehaviorDataHolderSharedVariable dataHolder;

    public override void OnAwake()
    {
    }

    public override void OnStart()
    {

    }

    void BiteShinyMetalAss()
    {

    }

    public override TaskStatus OnUpdate()
    {
        return TaskStatus.Success;
    }
}
