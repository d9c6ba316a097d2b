/*
 * Plain data record for the source of damage: the attacker's type and transform, an optional
 * weapon type, the kind of damage (Direct by default) and an optional hit transform.
 */
using System;
using UnityEngine;

namespace EvmeTra.Game {
    [SerializeField]
    public class Attacker {
        public Attacker( Type type, Transform transform, Type weaponType = null, DamageType damageType = DamageType.Direct, Transform hitTransform = null ) {
            this.type = type;
            this.transform = transform;
            this.weaponType = weaponType;
            this.damageType = damageType;
            this.hitTransform = hitTransform;
        }

        public Type type;
        public Transform transform;
        public Type weaponType;
        public DamageType damageType;
        public Transform hitTransform;
    }
}
