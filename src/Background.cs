/*
 * Moves the object by a share of the camera's travel since it woke, giving a parallax effect, and
 * smooths each frame's move with SmoothDamp.
 */
using UnityEngine;

public class Background : MonoBehaviour
{
    public float Depth;

    Transform CameraTransform;
    Vector3 StartPos;
    Vector3 BackgroungPos;
    float OffsetX;
    float OffsetY;

    Transform transformObj;
    public Vector3 smooth;
    private void Awake()
    {
        transformObj = transform;
        CameraTransform = Camera.main.transform;
        StartPos.x = transformObj.position.x;
        StartPos.y = transformObj.position.y;
        StartPos.z = transformObj.position.z;
    }
    /// <summary>
    /// LateUpdate runs after every Update, so the camera has already moved this frame.
    /// </summary>
    private void LateUpdate()
    {
        // Depth is a percentage: with Depth 50, start x 0 and camera x 10, the result is 0 + 10 ×
        // 0.5 = 5.
        OffsetX = StartPos.x + (CameraTransform.position.x - StartPos.x) * (Depth / 100);
        OffsetY = StartPos.y + (CameraTransform.position.y - StartPos.y) * (Depth / 100);

        BackgroungPos.z = transformObj.position.z;
        BackgroungPos.y = OffsetY;
        BackgroungPos.x = OffsetX;

        // The speed cap is 1, and smooth holds the damping velocity from frame to frame.
        transformObj.position = Vector3.SmoothDamp(BackgroungPos, transformObj.position, ref smooth, Time.smoothDeltaTime, 1);
    }
}
