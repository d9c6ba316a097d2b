/*
 * Moves the unit along the NavMesh to the movement target, and stops it on arrival or when the
 * overall time cap runs out. OnStart resumes a stopped agent toward the target. Each tick,
 * OnUpdate handles death, jumping, off-mesh links, the crawl animation for deadites, optional
 * facing toward the enemy and two timers before it checks arrival. Arrival and both timeouts
 * return Failure, the same status as the error cases, while moving returns Running.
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
    public class MoveToPos : BehaviorDesigner.Runtime.Tasks.Action
    {
        public BehaviorDataHolderSharedVariable dataHolder;

        /// <summary>
        /// Reset on every OnStart, so checkingTime limits a single run of this task.
        /// </summary>
        private float lastCheckTime;
        /// <summary>
        /// A value of -1 disables either timer; other values are seconds compared against
        /// Time.time.
        /// </summary>
        public float checkingTime = -1;
        public float maxMovingTime = -1;
        /// <summary>
        /// Set only the first time OnStart runs, then only on arrival or when maxMovingTime
        /// elapses, so that limit can span several runs.
        /// </summary>
        private float lastCheckMovingTime = -1;

        private int navMeshMask;

        public bool needRotate;

        /// <summary>
        /// Only y is ever written, so x and z stay 0 and Look keeps the unit upright.
        /// </summary>
        private Vector3 onlyB;

        #region Unity.Behavior methods

        public override void OnStart()
        {
            lastCheckTime = Time.time;
            if (lastCheckMovingTime == -1)
                lastCheckMovingTime = Time.time;

            if (dataHolder.Value.Me.Agent == null) return;

            #region Fix for bots jumping activated on navmesh surface without using offmeshlink

            if (!dataHolder.Value.Me.Agent.isOnNavMesh) return;

            #endregion

            if (!dataHolder.Value.Me.Agent.isActiveAndEnabled) return;

            if (dataHolder.Value.Me.Agent.isStopped)
            {
                Vector3 targetTransformPos = dataHolder.Value.Me.MovementSettings.Target.position;
                dataHolder.Value.Me.SetDestination(targetTransformPos);
                dataHolder.Value.Me.StopAgent(false);
            }

            // Deadite units have their stab state cleared here, instead of getting the FinishStab
            // trigger used for other units.
            if (dataHolder.Value.Me.AISync.IsDeadite)
            {
                dataHolder.Value.Me.Animator.Anim.SetBool("UseStabActive", false);
                dataHolder.Value.Me.AISync.MeleeAttack = false;
            }
        }

        public override TaskStatus OnUpdate()
        {
            Animator _animator = dataHolder.Value.Me.Animator.Anim;
            if (_animator == null)
                return TaskStatus.Failure;

            if (dataHolder.Value.Me.Agent == null)
                return TaskStatus.Failure;

            if (dataHolder.Value.Me.DamageManager.IsDead)
            {
                dataHolder.Value.Me.StopAgent(true);
                return TaskStatus.Failure;
            }

            if (dataHolder.Value.Me.IsJumping) return TaskStatus.Running;
            bool onOffMeshLink = dataHolder.Value.Me.Agent.isOnOffMeshLink;
            dataHolder.Value.Me.AISync.m_PlayerAnimation.Grounded = !onOffMeshLink;

            // Units that are not deadites leave a melee-tagged upper-body state through
            // FinishStab, with MeleeAttack cleared.
            if (!dataHolder.Value.Me.AISync.IsDeadite)
                if (_animator.GetCurrentAnimatorStateInfo(_animator.GetLayerIndex("UpBodyLayer")).IsTag("melee"))
                {
                    dataHolder.Value.Me.Animator.Anim.SetTrigger("FinishStab");
                    dataHolder.Value.Me.AISync.MeleeAttack = false;
                }

            if (onOffMeshLink)
            {
                StartCoroutine(dataHolder.Value.Me.JumpParabola());
                return TaskStatus.Running;
            }

            CheckNavMesh();

            if (dataHolder.Value.Me.AISync.IsDeadite)
                if (dataHolder.Value.Me.AISync.DeaditeType != DeaditeType.BossAsh)
                {
                    // For deadites other than BossAsh, the unit crawls whenever the sampled area
                    // mask is anything but 1: mask 1 walks, mask 8 crawls.
                    if (dataHolder.Value.Me.AISync.IsDeadite && (navMeshMask != 1 || onOffMeshLink))
                        dataHolder.Value.Me.Animator.Anim.SetBool("IsCrawl", true);
                    else
                        dataHolder.Value.Me.Animator.Anim.SetBool("IsCrawl", false);
                }

            if (needRotate)
            {
                Look();
            }

            // Example: checkingTime 2 started at time 10 fails after 12. The agent is not stopped
            // here; only its velocity is copied.
            if (checkingTime != -1 && lastCheckTime + checkingTime < Time.time)
            {
                dataHolder.Value.Me.AISync.velocity = dataHolder.Value.Me.Agent.velocity;
                return TaskStatus.Failure;
            }
            if (maxMovingTime != -1 && lastCheckMovingTime + maxMovingTime < Time.time)
            {
                // Restarts the cap, then clears the movement target along with both velocities.
                lastCheckMovingTime = Time.time;
                dataHolder.Value.Me.StopAgent(true);
                dataHolder.Value.Me.MovementSettings.Target = null;
                Vector3 velocity = new Vector3(0, 0, 0);
                dataHolder.Value.Me.AISync.velocity = velocity;
                dataHolder.Value.Me.Animator.velocity = velocity;
                return TaskStatus.Failure;
            }

            if (!dataHolder.Value.Me.Agent.isOnNavMesh)
            {
                if (dataHolder.Value.Me.Agent.isActiveAndEnabled) dataHolder.Value.Me.StopAgent(true);
                return TaskStatus.Failure;
            }

            if (!dataHolder.Value.Me.Agent.hasPath)
            {
                dataHolder.Value.Me.StopAgent(true);
                return TaskStatus.Failure;
            }

            // Arrival uses the remaining path distance, so with FearPoint's 0.26 the unit stops
            // within 0.26 units of the path's end. Unlike the timeout branch, this one also clears
            // AISync.target.
            if (dataHolder.Value.Me.Agent.remainingDistance <= dataHolder.Value.Me.MovementSettings.TargetReachedDistance)
            {
                lastCheckMovingTime = Time.time;
                dataHolder.Value.Me.StopAgent(true);
                dataHolder.Value.Me.MovementSettings.Target = null;
                Vector3 velocity = new Vector3(0, 0, 0);
                dataHolder.Value.Me.AISync.velocity = velocity;
                dataHolder.Value.Me.AISync.target = null;
                dataHolder.Value.Me.Animator.velocity = velocity;
                return TaskStatus.Failure;
            }
            dataHolder.Value.Me.StopAgent(false);
            dataHolder.Value.Me.AISync.velocity = dataHolder.Value.Me.Agent.velocity;

            return TaskStatus.Running;
        }

        #endregion

        protected void Look()
        {
            if (!dataHolder.Value.Enemy.Exist) return;
            // Turns a fraction of RotationSpeed * deltaTime of the way toward the enemy each
            // frame, e.g. 5 * 0.02 = 0.1.
            transform.forward = Vector3.Slerp(transform.forward,
                -(transform.position - dataHolder.Value.Enemy.AttackTarget.position),
                dataHolder.Value.Me.AttackSettings.RotationSpeed * Time.deltaTime);
            onlyB.y = transform.eulerAngles.y;
            transform.eulerAngles = onlyB;
        }

        #region Utilities

        private void CheckNavMesh()
        {
            NavMeshHit hit;
            // Samples within 2 units over all areas; if nothing is found, navMeshMask keeps its
            // last value.
            if (NavMesh.SamplePosition(dataHolder.Value.Me.Agent.transform.position, out hit, 2.0f, NavMesh.AllAreas))
            {
                navMeshMask = hit.mask;
            }
        }

        #endregion
    }
}
