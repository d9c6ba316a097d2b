using UnityEngine;

/// <summary>
/// Moves this object along a Catmull-Rom spline through the nodes (objects riding the track,
/// like a drag point, are its children; the nodes are not). passedTime runs from 0 (first node)
/// to 1 (last node) at speed per second and stops at 1; speed 0 holds the object.
/// </summary>
public class SplineAnimator : MonoBehaviour
{
    public Transform[] nodes;

    public float speed;

    public float passedTime;

    private void Update()
    {
        if (speed <= 0f || passedTime >= 1f)
        {
            return;
        }
        passedTime = Mathf.Min(1f, passedTime + speed * Time.deltaTime);
        if (nodes != null && nodes.Length > 0)
        {
            transform.position = Evaluate(passedTime);
        }
    }

    private Vector3 Evaluate(float t)
    {
        int last = nodes.Length - 1;
        if (last == 0)
        {
            return nodes[0].position;
        }
        float scaled = t * last;
        int i = Mathf.Min((int)scaled, last - 1);
        float u = scaled - i;
        Vector3 p0 = nodes[Mathf.Max(i - 1, 0)].position;
        Vector3 p1 = nodes[i].position;
        Vector3 p2 = nodes[i + 1].position;
        Vector3 p3 = nodes[Mathf.Min(i + 2, last)].position;
        return 0.5f * (2f * p1 + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (u * u)
            + (3f * p1 - p0 - 3f * p2 + p3) * (u * u * u));
    }
}
