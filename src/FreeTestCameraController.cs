/*
 * A debug fly camera. Every frame it disables each other enabled camera tagged MainCamera and
 * moves along its own forward and right axes from the Vertical and Horizontal input axes. Rotation
 * comes from touchpad deltas through CustomUpdate, which the input manager calls only while this
 * component is enabled.
 */
using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;

[RequireComponent(typeof(Camera))]
public class FreeTestCameraController : MonoBehaviour
{ 
    public float cameraSensitivity = 90;
    public float moveSpeed = 30;
     
    public float minimumX = -360F;
    public float maximumX = 360F;

    public float minimumY = -60F;
    public float maximumY = 60F;

    float rotationX = 0F;
    float rotationY = 0F;

    Quaternion originalRotation = Quaternion.identity;

    Camera _camera;
    
    private void Awake()
    {
        _camera = GetComponent<Camera>();
        originalRotation = transform.localRotation;
    }

    void OnEnable()
    {
        CrossPlatformInputManager._updateTouchPad += CustomUpdate;
    }

    void OnDisable()
    {
        CrossPlatformInputManager._updateTouchPad -= CustomUpdate;
    }

    private void Update()
    {
        var cameras = Camera.allCameras;

        foreach (var item in cameras)
        {
            if (item.tag == "MainCamera" && item != _camera)
            {
                item.enabled = false;
            }
        }

        // Speed is in units per second. At full axis input and 30 moveSpeed the camera travels 30
        // units each second, whatever the frame rate.
        transform.position += transform.forward * moveSpeed * CrossPlatformInputManager.GetAxis("Vertical") * Time.deltaTime;
        transform.position += transform.right * moveSpeed * CrossPlatformInputManager.GetAxis("Horizontal") * Time.deltaTime;
    }

    void CustomUpdate(float horizontal, float vertical)
    {
        // Deltas are scaled by sensitivity over 60. With the default 90, a horizontal delta of 2
        // adds 3 degrees of yaw.
        rotationX += horizontal * cameraSensitivity / 60;
        rotationY += vertical * cameraSensitivity / 60;

        rotationX = bl_UtilityHelper.ClampAngle(rotationX, minimumX, maximumX);
        rotationY = bl_UtilityHelper.ClampAngle(rotationY, minimumY, maximumY);

        Quaternion xQuaternion = Quaternion.AngleAxis(rotationX, Vector3.up);

        Quaternion yQuaternion = Quaternion.AngleAxis(rotationY, Vector3.left);

        // The accumulated angles are applied on top of the rotation captured in Awake. Yaw is
        // about world up and pitch is about Vector3.left, so a positive vertical delta tilts the
        // view upward.
        transform.localRotation = originalRotation * xQuaternion * yQuaternion;
    }
}
