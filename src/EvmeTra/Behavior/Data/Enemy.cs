/*
 * Tracks one attack target. Setting AttackTarget caches that target's root transform and damage
 * manager, and the alive, fallen and reloading checks then read those cached references.
 */
using UnityEngine;

namespace EvmeTra.Behavior.Data
{
    public class Enemy
    {
        public bool Exist { get => AttackTarget != null && !DamageManager.IsDead; }

        public bool CanAtack { get => AttackTarget != null && !DamageManager.IsDead; }

        private Transform _attackTarget;
        public Transform AttackTarget { get => _attackTarget; 
            set
            {
                _attackTarget = value;
                if (_attackTarget != null)
                {
                    Root = _attackTarget.root;
                    DamageManager = Root.GetComponent<bl_PlayerDamageManager>();
                }
            } 
        }

        public Transform Root;
        public bl_PlayerDamageManager DamageManager;
        public bool IsTargetLost;
        public Vector3 LastKnownPos;
        public bool IsBot;
        public bool IsFallDown { get => AttackTarget != null && DamageManager.IsDead; }
        public bool IsReloadSlug { get => Root != null && Root.GetComponent<bl_PlayerSync>() is bl_PlayerSync sync && sync.WeaponState == "Reloading"; }

        /// <summary>
        /// Clearing the target goes through the setter, which skips its caching branch on null, so
        /// DamageManager keeps its last value while Root is cleared here.
        /// </summary>
        public void Reset()
        {
            AttackTarget = null;
            Root = null;
        }
    }
}
