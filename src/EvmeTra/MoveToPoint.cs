/*
 * Declares a movement action with animator parameter names, a MoveType choice and many shared
 * variables for the behavior tree to bind. OnStart does nothing and OnUpdate returns Failure on
 * every tick, so a tree node running it fails at once.
 */
using System;
using UnityEngine;
using UnityEngine.AI;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace EvmeTra
{
    public class MoveToPoint : BehaviorDesigner.Runtime.Tasks.Action
    {
        #region Animator constants

        /// <summary>
        /// Parameter names expected on the unit's Animator for directional velocity and speed.
        /// </summary>
        private const string ANIMATOR_VELOCITY_X = "VelocityX";
        private const string ANIMATOR_VELOCITY_Y = "VelocityY";
        private const string ANIMATOR_SPEED = "Speed";

        #endregion

        /// <summary>
        /// The movement style is chosen per node through the public moveType field; None is the
        /// default value.
        /// </summary>
        public enum MoveType
        {
            None,
            Run,
            Walk,
            Backward
        };

        public MoveType moveType;

        public UnitControllerVar unitController;

        public SharedTransform enemyRoot;

        public SharedTransform attackTarget;

        public SharedObject enemyController;

        public SharedBool canMove;

        public SharedBool stun;

        public SharedBool fear;

        public SharedBool movingInProgress;

        public MoveTargetTypeSharedVariable moveTargetType;

        public SharedBool isRangeAttacker;

        public SharedBool isTargetFinded;

        public SharedBool isAlive;

        public SharedBool isMoveOrderRecieved;

        public SharedBool useCustomDirection;

        public SharedBool isEnemyReloadSlug;

        public SharedBool stopMoveIfEmenyReloadSlug;

        public SharedBool useCustomWalkSpeed;

        public SharedFloat customWalkSpeed;

        public SharedBool useCustomPatrolSpeed;

        public SharedFloat customPatrolSpeed;

        private bool _isTargetFinded;

        public SharedFloat targetReachedDistance;

        private bool _fear;

        public SharedTransform pointToMove;

        public SharedBool stepBackAfterAttack;

        public SharedBool cutSceneUnlock;

        public override void OnStart()
        {
        }

        public override TaskStatus OnUpdate()
        {
            return TaskStatus.Failure;
        }

        /// <summary>
        /// Clears the in-progress flag and the move-order flag together, so tasks reading these
        /// shared booleans see no pending move.
        /// </summary>
        private void DisablePathfinder()
        {
            movingInProgress.Value = false;
            isMoveOrderRecieved.Value = false;
        }
    }
}
