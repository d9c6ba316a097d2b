/*
 * When this object dies, it spawns an optional effect and an optional replacement prefab, then
 * removes its own game object unless IsDestructible is off.
 */
using UnityEngine;

public class DestructibleProps : DestructibleObject
{

    public Transform _pointSpawnFx;

    public GameObject DestroyFx;
    public GameObject DestroyPrefab;

    public bool IsDestructible = true;

    protected override void OnStart()
    {

    }

    protected override void OnDamage(float t_damage, Vector3 t_hitPoint)
    {
       
    }

    protected override void Die()
    {
        if (DestroyFx)
        {
            // The effect appears at _pointSpawnFx when one is assigned, and otherwise at this
            // object's own position.
            if (_pointSpawnFx != null)
            {
                Instantiate(DestroyFx, _pointSpawnFx.position, Quaternion.identity);
            }
            else
            {
                Instantiate(DestroyFx, transformObj.position, Quaternion.identity);
            }
        }
        if(DestroyPrefab )
        {
            Instantiate(DestroyPrefab, transformObj.position, Quaternion.identity);
        }

        // When this is off, the object stays in the scene, but it is already marked dead, so Die
        // will not run again.
        if (IsDestructible)
        {
            Destroy(transformObj.gameObject);
        }
    }
}
