/*
 * Each frame moves the local position toward TargetPosition by deltaTime×4 of the gap, about 7
 * percent per frame at 60 fps.
 */
using UnityEngine;

public class TransformLerpPosition : MonoBehaviour
{
    public Vector3 TargetPosition;
    Transform transformObj;

    void Awake()
    {
        transformObj = transform;
    }

    void LateUpdate()
    {
        transformObj.localPosition = Vector3.Lerp(transformObj.localPosition, TargetPosition, Time.deltaTime * 4);
    }
}
