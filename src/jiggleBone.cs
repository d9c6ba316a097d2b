/*
 * Simulates a springy bone. Each LateUpdate a target point is placed targetDistance along boneAxis
 * from this transform, and a lagging dynamic point is pulled toward it by a damped spring. The
 * bone is then turned to look at the dynamic point and optionally squashed and stretched by how
 * far it lags. Awake decides once whether simulation runs, and Reset starts a two-second settling
 * period in which the dynamic point sticks to the target.
 */
using UnityEngine;

public class jiggleBone : MonoBehaviour
{
    public Vector3 boneAxis = new Vector3(0, 0, 1);
    Vector3 targetPos;
    public float targetDistance = 2;

    public Transform Parent;

    Transform TransformObj;

    public Vector3 upDirection = new Vector3(0, 1, 0);
    Vector3 forwardVector, upVector, dynamicPos, dynamicVec;

    public Vector3 extraRotation = new Vector3(0, 0, 0);

    public float bStiffness = 0.1f, bMass = 0.9f, bDamping = 0.75f, bGravity = 0.75f;
    private Vector3 force = default(Vector3);
    private Vector3 acc = default(Vector3);
    private Vector3 vel = default(Vector3);

    public bool SquashAndStretch = true;

    public float sideStretch = 0.15f, frontStretch = 0.2f;
    float  xStretch, yStretch, zStretch, stretchMag;
    Vector3 transformDirection, transformScale;
    bool _active;

    private void Awake()
    {
        TransformObj = transform;
        if (Parent != null)
        {
            // Active only when Parent is assigned and Parent's own parent has no
            // SkinnedMeshManager. An unassigned Parent leaves _active false, so Reset disables the
            // component.
            _active = !Parent.parent.GetComponent<SkinnedMeshManager>();
        }
        Reset();
    }

    float timeout;
    public void Reset()
    {
        if (!_active)
        {
            enabled = false;
            return;
        }
        // Length of the settling period, counted down in LateUpdate.
        timeout = 2f;
    }

    private void LateUpdate()
    {
        if (!_active)
        {
            return;
        }

        // Overwrites the rotation left by last frame's LookAt, so the directions computed below
        // don't include this bone's previous swing.
        TransformObj.rotation = new Quaternion();

        transformDirection.x = boneAxis.x * targetDistance;
        transformDirection.y = boneAxis.y * targetDistance;
        transformDirection.z = boneAxis.z * targetDistance;

        forwardVector = TransformObj.TransformDirection(transformDirection);
        upVector = TransformObj.TransformDirection(upDirection);

        transformDirection.x = boneAxis.x * targetDistance;
        transformDirection.y = boneAxis.y * targetDistance;
        transformDirection.z = boneAxis.z * targetDistance;

        targetPos = TransformObj.position + TransformObj.TransformDirection(transformDirection);

        // For the first two seconds after Reset the dynamic point is snapped to the target, so no
        // lag builds up while the pose settles.
        if (timeout > 0f)
        {
            timeout -= Time.deltaTime;
            dynamicPos = targetPos;
        }

        // The force with which the swinging bone wants to reach the target pos
        force.x = (targetPos.x - dynamicPos.x) * bStiffness;
        // less mass means more reaction to force
        acc.x = force.x / bMass;
        // velocity is acceleration applied to current
        // velocity of the swing with damping applied. 
        vel.x = vel.x + acc.x * (1 - bDamping);
        // The same spring step runs for y and z. Steps are per frame and not scaled by deltaTime.
        // Example: a lag of 1 on an axis with the defaults gives force 0.1, acceleration 0.111 and
        // a velocity gain of about 0.028 that frame.
        force.y = (targetPos.y - dynamicPos.y) * bStiffness;
        acc.y = force.y / bMass;
        vel.y = vel.y + acc.y * (1 - bDamping);
        force.z = (targetPos.z - dynamicPos.z) * bStiffness;
        acc.z = force.z / bMass;
        vel.z = vel.z + acc.z * (1 - bDamping);
        // add calculated velocity into the swing.
        dynamicPos = dynamicPos + vel + force;

        // upVector ties the roll of the look to upDirection in bone space; extraRotation is then
        // applied in local space on top.
        TransformObj.LookAt(dynamicPos, upVector);
        TransformObj.Rotate(extraRotation, Space.Self);

        // Squashes and stretches.
        if (SquashAndStretch)
        {
            dynamicVec = dynamicPos - targetPos;
            stretchMag = dynamicVec.magnitude;

            // Axes along boneAxis lengthen by stretchMag×frontStretch and the others shrink by
            // stretchMag×sideStretch. For boneAxis (0,0,1) and a lag of 0.5, scale becomes (0.925,
            // 0.925, 1.1).
            if (boneAxis.x == 0)
            {
                xStretch = 1 + -stretchMag * sideStretch;
            }
            else
            {
                xStretch = 1 + stretchMag * frontStretch;
            }
            if (boneAxis.y == 0)
            {
                yStretch = 1 + -stretchMag * sideStretch;
            }
            else
            {
                yStretch = 1 + stretchMag * frontStretch;
            }
            if (boneAxis.z == 0)
            {
                zStretch = 1 + -stretchMag * sideStretch;
            }
            else
            {
                zStretch = 1 + stretchMag * frontStretch;
            }

            // The computed scale is stored here and applied to the transform.
            transformScale.x = xStretch;
            transformScale.y = yStretch;
            transformScale.z = zStretch;
            // Scale is set absolutely each frame, so any authored local scale is replaced while
            // SquashAndStretch is on.
            TransformObj.localScale = transformScale;
        }
    }
}
