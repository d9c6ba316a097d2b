/*
 * Waits briefly between movements and longer after losing a target, and ends early on certain
 * events. OnStart draws a short wait of 1 to 1.5 seconds for range attackers (0 for others) and a
 * lose-target wait of 3 to 9 seconds, and records whether an enemy exists. OnUpdate counts both
 * down and succeeds on a new enemy, a move order, fear or stun, or an expired timer.
 */
using System;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace EvmeTra
{
    public class MovementWait : BehaviorDesigner.Runtime.Tasks.Action
    {
        public BehaviorDataHolderSharedVariable dataHolder;

        private float usualWaitTimeMin = 1;
        private float usualWaitTimeMax = 1.5f;
        private float loseTargetWaitTimeMin = 3;
        private float loseTargetWaitTimeMax = 9;

        private float usualWaitTime;
        private float loseTargetWaitTime;

        private bool enemyExist;

        public override void OnStart()
        {
            if (dataHolder.Value.Me.AttackSettings.IsRangeAttacker)
            {
                usualWaitTime = UnityEngine.Random.Range(usualWaitTimeMin, usualWaitTimeMax);
            }
            else
            {
                usualWaitTime = 0;
            }

            loseTargetWaitTime = UnityEngine.Random.Range(loseTargetWaitTimeMin, loseTargetWaitTimeMax);

            enemyExist = dataHolder.Value.Enemy.Exist;
        }

        public override TaskStatus OnUpdate()
        {
            usualWaitTime -= Time.deltaTime;
            loseTargetWaitTime -= Time.deltaTime;

            if (dataHolder.Value.Enemy.Exist && !enemyExist)
                return TaskStatus.Success;

            if (dataHolder.Value.Me.MovementSettings.IsMoveOrderRecieved)
            {
                dataHolder.Value.Me.UnitSettings.DelayAfterLoseTarget = false;
                return TaskStatus.Success;
            }

            if (dataHolder.Value.Me.Effects.InFear || dataHolder.Value.Me.Effects.InStun)
                return TaskStatus.Success;

            // While DelayAfterLoseTarget is set and no enemy exists, the short wait is ignored, so
            // a melee unit then waits its full lose-target time, e.g. 5 seconds, instead of 0.
            if (usualWaitTime < 0)
                if (!dataHolder.Value.Me.UnitSettings.DelayAfterLoseTarget || dataHolder.Value.Enemy.Exist)
                    return TaskStatus.Success;

            if (loseTargetWaitTime < 0)
            {
                dataHolder.Value.Me.UnitSettings.DelayAfterLoseTarget = false;
                return TaskStatus.Success;
            }

            return TaskStatus.Running;
        }
    }
}
