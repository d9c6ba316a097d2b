/*
 * Forwards the hit point of every damage call to the assigned SkinnedMeshManager. Start and death
 * do nothing extra.
 */
using UnityEngine;

public class DestructibleBanner : DestructibleObject
{
    public SkinnedMeshManager Target;

    protected override void OnStart()
    {

    }

    protected override void OnDamage(float t_damage, Vector3 t_hitPoint)
    {
        Target.AddDamage(t_hitPoint);

    }

    protected override void Die()
    {

    }
}
