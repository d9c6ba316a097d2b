/*
 * At start, divides the LODGroup's size and local reference point by the object's average scale,
 * reduced by ten percent when above 1.
 */
using UnityEngine;

public class LodScaleFix : MonoBehaviour
{
    // Use this for initialization
    public void Start()
    {
        LODGroup lodGroup = GetComponent<LODGroup>();
        float objectScale = (transform.localScale.x + transform.localScale.y + transform.localScale.z) / 3;

        if (objectScale > 1f)
        {
            // Example: scale (2,2,2) averages 2 and becomes 1.8, so a size of 9 becomes 5.
            objectScale = objectScale - (objectScale * 0.1f);
        }

        lodGroup.size = lodGroup.size / objectScale;

        Vector3 lodRef = lodGroup.localReferencePoint;
        lodRef.x /= objectScale;
        lodRef.y /= objectScale;
        lodRef.z /= objectScale;
        lodGroup.localReferencePoint = lodRef;
    }
}
