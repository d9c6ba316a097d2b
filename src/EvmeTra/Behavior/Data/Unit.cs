/*
 * Holds one AI unit's references and tuning, and drives its NavMesh movement. StopAgent and
 * SetDestination only act on an agent that is on a NavMesh and enabled. JumpParabola is a
 * coroutine that carries the unit across the current off-mesh link by hand: it disables auto
 * traversal, moves the agent along a timed parabola, completes the link, waits briefly, then hands
 * control back to the agent. The settings classes below are plain field groups that behavior tasks
 * read and write.
 */
using EvmeTra.Game;
using System.Collections;
using UnityEngine;
using UnityEngine.AI;

namespace EvmeTra.Behavior.Data
{
    public class Unit
    {
        /// <summary>
        /// Set and cleared only by JumpParabola; while true, a second jump call returns at once.
        /// </summary>
        private bool isJumping;

        //reference to player controller
        public bl_PlayerMovement Controller;
        public bl_AISync AISync;

        private NavMeshAgent _agent;

        public bl_PlayerAnimator Animator;
        public bl_GameManager GameManager;
        //reference to DamageManager
        public bl_PlayerDamageManager DamageManager;
        public bl_RoomMenu RoomMenu;
        public bl_Gun Gun;
        public bl_Gun MeleeGun;
        public Transform Root;
        public bool IsMovingInProrgess;

        [SerializeField]
        private bl_Gun.weaponType weaponType = bl_Gun.weaponType.Pistol;
        public float BotVsBotDmgCoef = 1f;

        public UnitSettings UnitSettings = new UnitSettings();

        public Effects Effects = new Effects();

        public MovementSettings MovementSettings = new MovementSettings();
        /// <summary>
        /// Alias that returns the same MovementSettings object, not a copy.
        /// </summary>
        public MovementSettings Movement { get => MovementSettings; }

        public AttackSettings AttackSettings = new AttackSettings();

        public bool IsJumping { get => isJumping; }

        public NavMeshAgent Agent { get => _agent; set => _agent = value; }

        public void StopAgent(bool state)
        {
            // Unity reports an error when isStopped or SetDestination is used on an agent not
            // placed on a NavMesh, so both calls are guarded this way.
            if (Agent != null && Agent.isOnNavMesh && Agent.isActiveAndEnabled)
            {
                Agent.isStopped = state;
            }
        }

        /// <summary>
        /// Must run as a coroutine while the agent is on an off-mesh link; with no agent, no
        /// animator, a jump already running or an invalid link, it ends without moving.
        /// </summary>
        public IEnumerator JumpParabola()
        {
            if (Agent == null 
                || Animator == null 
                || isJumping 
                || !Agent.isOnNavMesh)
            {
                yield break;
            }
            // Auto traversal is disabled so the agent does not cross the link itself while this
            // coroutine moves the transform.
            Agent.autoTraverseOffMeshLink = false;
            Agent.acceleration = 40.0f;
            float height = 0f;
            float duration = 0f;
            // Set before the link check and cleared again if the link is invalid.
            isJumping = true;

            var data = Agent.currentOffMeshLinkData;
            // On an invalid link, the jump flag is cleared and auto traversal restored, so a later
            // call can still jump.
            if (!data.valid)
            {
                isJumping = false;
                Agent.autoTraverseOffMeshLink = true;
                yield break;
            }

            // Jump animation duration
            float jumpDistance = (data.endPos - data.startPos).magnitude;

            // Duration grows with distance: a 5 unit link gives 0.7 s and a 2 unit link gives 0.28
            // s.
            duration = jumpDistance * 0.14f;

            // Links of 3 units or more count as long jumps; they get higher arcs and a longer
            // landing pause.
            if (jumpDistance >= 3.0f)
            {
                // Long jump
                if(AISync.IsDeadite && AISync.DeaditeType != DeaditeType.BossAsh) 
                {
                    // Animation speed is a fixed base value divided by duration, so longer jumps
                    // play slower; for a 5 unit link, 0.767 / 0.7 ≈ 1.1.
                    Animator.Anim.SetFloat("SpeedJump", 0.767f / duration);
                    Animator.Anim.SetInteger("JumpType", 3);
                    Animator.JumpType = 3;
                }
                height = UnityEngine.Random.Range(2f, 3f);
            }
            else
            {
                // Short jump
                if (AISync.IsDeadite)
                {
                    Animator.Anim.SetFloat("SpeedJump", 0.133f / duration);
                    Animator.Anim.SetInteger("JumpType", 0);
                    Animator.JumpType = 0;
                }
                height = UnityEngine.Random.Range(1.5f, 2f);
            }

            Vector3 startPos = Agent.transform.position;
            // The end point is raised by baseOffset because the agent's transform sits that far
            // above the NavMesh point.
            Vector3 endPos = data.endPos + Vector3.up * Agent.baseOffset;

            float normalizedTime = 0.0f;
            // The agent is stopped and the sync and animator velocities are zeroed so nothing else
            // moves the unit during the arc.
            Agent.isStopped = true;
            // To prevent sliding during jump
            AISync.velocity = Vector3.zero;
            Animator.velocity = Vector3.zero;
            while (normalizedTime < 0.99f && (Agent != null && Agent.isOnNavMesh))
            {
                // The arc height is 4h(t − t²): zero at both ends and h at mid-jump, so with h = 2
                // and t = 0.5 it gives 4·2·0.25 = 2.
                float yOffset = height * 4.0f * (normalizedTime - normalizedTime * normalizedTime);
                Agent.transform.position = Vector3.Lerp(startPos, endPos, normalizedTime) + yOffset * Vector3.up;
                // Each frame advances by its share of the duration; the loop ends near 0.99 or as
                // soon as the agent leaves the NavMesh.
                normalizedTime += Time.deltaTime / duration;
                yield return null;
            }
            normalizedTime = 1f;
            // Unlock update to nav mesh
            if (Agent != null && Agent.isOnNavMesh)
            {
                // Completing the link lets the agent resume its path from the link's end.
                Agent.CompleteOffMeshLink();
            }
            if (AISync != null)
            {
                AISync.m_PlayerAnimation.Grounded = true;
            }
            if (jumpDistance >= 3.0f)
            {
                yield return new WaitForSeconds(0.4f);
            }
            else
            {
                yield return new WaitForSeconds(0.3f);
            }
            // The flag is cleared only after the landing pause, so no new jump can start while the
            // unit is landing.
            isJumping = false;

            // Unlock jump
            if (Agent != null && Agent.isOnNavMesh)
            {
                // The agent is released only when it is still on a NavMesh, matching the guards
                // used elsewhere.
                Agent.isStopped = false;
                Agent.autoTraverseOffMeshLink = true;
            }
        }

        public void SetDestination(Vector3 pos)
        {
            if (Agent != null && Agent.isOnNavMesh && Agent.isActiveAndEnabled)
            {
                Agent.SetDestination(pos);
            }
        }

        public bl_Gun.weaponType WeaponType { get => weaponType; set => weaponType = value; }
    }

    public class AttackSettings
    {
        public bool CanShoot;
        public bool IsRangeAttacker;
        public bool IsMeleeAttacker;
        public float SearchRadius = 20;
        public float LookRange = 25;
        public float StopFollowRange = 30;
        public float StartAtackRange = 5;
        public float StartAtackMelee = 2;
        public float MinAtackRange = 3;
        public float MinAtackMelee = 2.5f;
        public float RotationSpeed = 6;
        public int GrenadesCount = 2;
        public float JumpDistanceBegin = 7f;
        public float JumpDistanceEnd = 3f;
        public float AtackJumpProbability = 0.2f;
        public float JumpDriftProbability = 0.7f;
        public float JumpOnPlayerProbability = 0.7f;
        public float WalkWallProbability = 0.7f;
        public float SprintDistanceEnd = 12f;
        public float RemoteDmgCoef = 1f;    // Coefficient for increasing remote weapons damage to killable for other player, because 3 NCPs AI are not killable for 1 player at larger
    }

    public class Effects
    {
        public bool InStun;
        public bool InFear;
    }

    public class MovementSettings
    {
        public bool CanPatrol = true;
        public bool CanMove = true;
        public bool CanRetreat;
        public float RetreatHP;
        public float WalkSpeed;
        public bool UseCustomWalkSpeed;
        public float CustomWalkSpeed;
        public bool RandomPatrol = true;
        public float RandomPatrolRadius = 20;
        public float WaitAfterLoseTargetChance;
        public bool IsMoveOrderRecieved;
        public bool WaitAfterLoseTarget;

        //Patrol speed
        public float PatrolSpeed;
        public bool UseCustomPatrolSpeed;
        public float CustomPatrolSpeed;

        [SerializeField]
        private PatrolPath _patrolPath;
        public PatrolPath PatrolPath { get => _patrolPath; set => _patrolPath = value; }

        [SerializeField]
        private WallPoint _wallPoint;
        public WallPoint WallPoint { get => _wallPoint; set => _wallPoint = value; }

        private Transform _target;
        public Transform Target { get => _target; set => _target = value; }
        /// <summary>
        /// MovePoint and Target share one backing field, so setting either changes both.
        /// </summary>
        public Transform MovePoint { get => _target; set => _target = value; }
        public bool StepBackAfterAttack;

        /// <summary>
        /// Distance at which a move target counts as reached; RetreatPoint and SelectPointToMove
        /// overwrite it with 0.26.
        /// </summary>
        public float TargetReachedDistance = 0.5f;
    }

    public class UnitSettings
    {
        public bool IsCaptain;
        public bool IsSoulder;
        public bool IsLoneWolf;

        public bool CutSceneUnlock;
        public bool DelayAfterLoseTarget;
    }
}
