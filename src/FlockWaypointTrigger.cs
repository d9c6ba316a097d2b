/*
 * Makes a flock child wander repeatedly, using the parent's FlockChild when none is assigned, at
 * one interval drawn once between _timer and three times _timer.
 */
using UnityEngine;

public class FlockWaypointTrigger : MonoBehaviour {
    public FlockChild _flockChild;
    public float _timer = 1f;
	// Use this for initialization
	public void Start ()
    {
        if (_flockChild == null)
        {
            _flockChild = transform.parent.GetComponent<FlockChild>();
        }

        float time = Random.Range(_timer, _timer * 3);
        InvokeRepeating("Trigger", time, time);
    }

    public void Trigger()
    {
        _flockChild.Wander(0f);
    }
}
