/*
 * While selected in the editor, stores the straight-line length between the OffMeshLink's start
 * and end transforms in Distance and marks both ends with small spheres.
 */
using UnityEngine;
using UnityEngine.AI;
[RequireComponent(typeof(OffMeshLink))]
public class OffMeshLinkDistance : MonoBehaviour
{
    public float Distance;

    void OnDrawGizmosSelected()
    {
        OffMeshLink _Off = GetComponent<OffMeshLink>();
        Distance = (_Off.endTransform.position - _Off.startTransform.position).magnitude;
        Gizmos.color = new Color(1f, 0f, 0.5f, 0.9f);
        Gizmos.DrawSphere(_Off.startTransform.position, 0.3f);
        Gizmos.DrawSphere(_Off.endTransform.position, 0.3f);
    }
}
