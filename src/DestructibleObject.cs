/*
 * Base class for damageable scene objects. GetDamage first lets a subclass react through OnDamage,
 * then records the hit and subtracts health. Once health reaches zero it clamps health to 0 and
 * calls Die exactly once. Start caches the transform before calling the OnStart hook.
 */
using UnityEngine;

public class DestructibleObject : MonoBehaviour
{
    private bool _isDead;
    private Transform _transformObj;

    public HitsType HitType;
    private Vector3 hitPoint;

    public float health=100f;

    [HideInInspector]
    public enum HitsType
    {
        None,
        Concrete,
        Wood,
        Metal,
        Old_metal,
        Glass,
        Generic,
        BodyPart,
        Size = 100
    }

    public Transform transformObj
    {
        get
        {
            return _transformObj;
        }
    }

    protected virtual void OnStart()
    {

    }
    protected virtual void OnDamage(float t_damage, Vector3 t_hitPoint)
    {
    }

    void Start()
    {
        _transformObj = this.transform;
        OnStart();
    }

    public void GetDamage(float t_damage, Vector3 t_hitPoint)
    {
        // Subclasses see each hit before health is reduced, and they still see hits after death.
        OnDamage(t_damage, t_hitPoint);

        hitPoint = t_hitPoint;
        health -= t_damage;

        if (health <= 0)
        {
            health = 0;
            // The flag makes later hits on a dead object skip Die. For example, health 10 hit for
            // 30 clamps to 0 and dies, and a further hit only re-clamps.
            if (!_isDead)
            {
                _isDead = true;
                Die();
            }
        }
    }

    protected virtual void Die()
    {
    }
}
