/*
 * Drives the unit along the NavMesh toward the current attack target until it is within gun range.
 * OnStart resumes a stopped agent toward the target and ends any melee stab animation. OnUpdate
 * checks death, jumping, enemy presence and NavMesh state each tick, jumps across off-mesh links
 * with a coroutine, and re-aims the destination at the target's current position while Running.
 */
using System;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

#region Using
using UnityEngine.AI;

#endregion

namespace EvmeTra
{
    [TaskCategory("EvmeTra/Movement")]
    public class MoveToEnemy : BehaviorDesigner.Runtime.Tasks.Action
    {
        public BehaviorDataHolderSharedVariable dataHolder;

        public override void OnStart()
        {
            if (dataHolder.Value.Me.Agent == null) return;
            NavMeshAgent nav = dataHolder.Value.Me.Agent;
            nav.autoTraverseOffMeshLink = true;
            if (!nav.isOnNavMesh) return;

            // Only a stopped agent is re-aimed and resumed here; a moving one keeps its
            // destination until OnUpdate sets it again.
            if (nav.isStopped)
            {
                Vector3 enemyPos = dataHolder.Value.Enemy.AttackTarget.position;
                dataHolder.Value.Me.SetDestination(enemyPos);
                dataHolder.Value.Me.StopAgent(false);

            }
            Animator _animator = dataHolder.Value.Me.Animator.Anim;
            if (_animator.GetCurrentAnimatorStateInfo(_animator.GetLayerIndex("UpBodyLayer")).IsTag("melee"))
                    dataHolder.Value.Me.Animator.Anim.SetTrigger("FinishStab");

        }

        public override TaskStatus OnUpdate()
        {
            if (dataHolder.Value.Me.DamageManager.IsDead)
                return TaskStatus.Failure;

            // This check comes before enemy presence, so an ongoing jump stays Running even if the
            // enemy is gone.
            if (dataHolder.Value.Me.IsJumping)
                return TaskStatus.Running;

            if (!dataHolder.Value.Enemy.Exist)
                return TaskStatus.Failure;

            if (dataHolder.Value.Me.Agent == null)
                return TaskStatus.Failure;

            NavMeshAgent nav = dataHolder.Value.Me.Agent;

            if (!nav.isOnNavMesh)
            {
                dataHolder.Value.Me.StopAgent(true);
                return TaskStatus.Failure;
            }

            bool onOffMeshLink = nav.isOnOffMeshLink;
            dataHolder.Value.Me.AISync.m_PlayerAnimation.Grounded = !onOffMeshLink;

            if (onOffMeshLink)
            {
                StartCoroutine(dataHolder.Value.Me.JumpParabola());
                return TaskStatus.Running;
            }

            if (!nav.hasPath)
            {
                dataHolder.Value.Me.StopAgent(true);
                return TaskStatus.Failure;
            }

            // remainingDistance is measured along the path: with range 30, 25 left gives Success
            // after stopping and zeroing velocities. Without a gun this branch never triggers.
            if (dataHolder.Value.Me.Gun != null && nav.remainingDistance <= dataHolder.Value.Me.Gun.range)
            {
                dataHolder.Value.Me.StopAgent(true);
                Vector3 vel = new Vector3(0, 0, 0);
                dataHolder.Value.Me.AISync.velocity = vel;
                dataHolder.Value.Me.Animator.velocity = vel;
                return TaskStatus.Success;
            }

            dataHolder.Value.Me.StopAgent(false);
            dataHolder.Value.Me.AISync.velocity = nav.velocity;

            Vector3 enemyPos = dataHolder.Value.Enemy.AttackTarget.position;

            // The destination is set every tick, so the unit follows a moving target.
            dataHolder.Value.Me.SetDestination(enemyPos);
            dataHolder.Value.Me.AISync.target = dataHolder.Value.Enemy.AttackTarget;
            return TaskStatus.Running;
        }
    }
}
