using EvmeTra.App;
using UnityEngine;

/// <summary>
/// The minimap: a view above the battle that follows its target (the local player) at a fixed
/// height and turns with it. It registers itself with the app controller, where the player's
/// marker finds it.
/// </summary>
public class bl_MiniMap : MonoBehaviour
{
    /// <summary>Height of the map view above the target.</summary>
    public float Height = 50f;

    private Transform _target;

    void Awake()
    {
        AppController.Instance.MiniMap = this;
    }

    void OnDestroy()
    {
        if (AppController.IsAlive && AppController.Instance.MiniMap == this)
        {
            AppController.Instance.MiniMap = null;
        }
    }

    public void SetTarget(GameObject target)
    {
        _target = target != null ? target.transform : null;
    }

    void LateUpdate()
    {
        if (_target == null)
        {
            return;
        }
        Vector3 position = _target.position;
        transform.position = new Vector3(position.x, position.y + Height, position.z);
        transform.rotation = Quaternion.Euler(90f, _target.eulerAngles.y, 0f);
    }
}
