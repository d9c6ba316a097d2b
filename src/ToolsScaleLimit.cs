/*
 * Whenever gizmos are drawn, clamps each axis of local scale into minScale..maxScale and writes it
 * back, so edits outside the range snap back, e.g. (0.2,3,1) becomes (0.5,2,1).
 */
using UnityEngine;

public class ToolsScaleLimit : MonoBehaviour
{
    public float minScale = 0.5f;
    public float maxScale = 2f;

    void OnDrawGizmos()
    {
        Vector3 tempScale = transform.localScale;

        if (tempScale.x < minScale)
        {
            tempScale.x = minScale;
        }
        if (tempScale.y < minScale)
        {
            tempScale.y = minScale;
        }
        if (tempScale.z < minScale)
        {
            tempScale.z = minScale;
        }
        // The max checks run last, so if minScale exceeds maxScale, maxScale wins.
        if (tempScale.x > maxScale)
        {
            tempScale.x = maxScale;
        }
        if (tempScale.y > maxScale)
        {
            tempScale.y = maxScale;
        }
        if (tempScale.z > maxScale)
        {
            tempScale.z = maxScale;
        }
        transform.localScale = tempScale;
    }
}
