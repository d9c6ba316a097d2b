/*
 * When this object dies, it disables the assigned capsule collider if one is set and then destroys
 * its own game object.
 */
using UnityEngine;

public class DestructibleTargetFire : DestructibleObject
{
    public CapsuleCollider Target;

    protected override void OnStart()
    {

    }

    protected override void OnDamage(float t_damage, Vector3 t_hitPoint)
    {
    }

    protected override void Die()
    {
        if (Target != null)
        {
            Target.enabled = false;
        }
        Destroy(this.gameObject);
    }
}
