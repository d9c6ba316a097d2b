// Stand-in for Unluck Software's flocking kit: a flock controller keeps its roaming area and its
// birds (FlockChild children, made or removed to the amount asked, each a copy of its bird prefab
// when it has one); a bird flies at a steady speed
// to a waypoint in the area and picks a new one when it arrives or is told to wander; a landing
// spot controller scares its flock's birds into wandering.
using UnityEngine;

public class FlockController : MonoBehaviour
{
    private Vector3 _roamingArea = new Vector3(25f, 10f, 25f);

    /// <summary>The bird a new child is copied from, with what the prefab holds under it; a blank
    /// bird when unset.</summary>
    public FlockChild _childPrefab;

    public void SetRoamingArea(Vector3 size) { _roamingArea = size; }

    public void SetChildAmount(int amount)
    {
        var children = GetComponentsInChildren<FlockChild>(true);
        for (int i = children.Length; i < amount; i++)
        {
            if (_childPrefab != null)
            {
                Instantiate(_childPrefab, transform, false);
                continue;
            }
            var child = new GameObject("FlockChild");
            child.transform.SetParent(transform, false);
            child.AddComponent<FlockChild>();
        }
        for (int i = amount; i < children.Length; i++) Destroy(children[i].gameObject);
    }

    /// <summary>A random point in the roaming area, centred on the controller.</summary>
    internal Vector3 RandomPoint()
    {
        var half = _roamingArea * 0.5f;
        return transform.position + new Vector3(Random.Range(-half.x, half.x), Random.Range(-half.y, half.y), Random.Range(-half.z, half.z));
    }
}

public class FlockChild : MonoBehaviour
{
    private const float Speed = 4f;
    private Vector3 _waypoint;
    private bool _flying;
    private float _wanderAt = -1f;

    /// <summary>After the delay, flies off to a new waypoint.</summary>
    public void Wander(float delay) { _wanderAt = Time.time + delay; }

    private void Start() { if (_wanderAt < 0f) Wander(0f); }

    private void Update()
    {
        if (_wanderAt >= 0f && Time.time >= _wanderAt)
        {
            _wanderAt = -1f;
            var flock = GetComponentInParent<FlockController>();
            _waypoint = flock != null ? flock.RandomPoint() : transform.position;
            _flying = true;
        }
        if (!_flying) return;
        transform.position = Vector3.MoveTowards(transform.position, _waypoint, Speed * Time.deltaTime);
        if (transform.position == _waypoint) Wander(0f);
    }
}

public class LandingSpotController : MonoBehaviour
{
    private FlockController _flock;

    public void SetFlockBehaviour(FlockController flock) { _flock = flock; }

    /// <summary>Every bird of the flock wanders off after a random delay in the range.</summary>
    public void ScareAll(float minDelay, float maxDelay)
    {
        if (_flock == null) return;
        foreach (var child in _flock.GetComponentsInChildren<FlockChild>(true)) child.Wander(Random.Range(minDelay, maxDelay));
    }
}
