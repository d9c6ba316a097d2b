/*
 * Flies a camera freely from the keyboard each frame: W, A, S and D move along the camera's
 * forward and right axes, and E and Q move along its up axis. Holding either Shift key raises the
 * speed from 20 to 40 units per second, and Time.deltaTime keeps it frame-rate independent. The
 * Camera and Transform are looked up on first use and cached.
 */
using UnityEngine;

public class bl_SpectatorCamera : MonoBehaviour
{
    /// <summary>
    /// Update overwrites this every frame, so a value set from outside lasts only until the next
    /// frame.
    /// </summary>
    public int speed = 20;

    Transform _Transform;
    Camera _Cam;

    void Update()
    {
        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
        {
            speed = 40;
        }
        else { speed = 20; }

        // Each key adds its own step, so opposite keys cancel and two keys together move
        // diagonally, about 1.41 times as fast.
        if (Input.GetKey(KeyCode.A))
        {
            Transform.position = Transform.position + (-UseCamera.transform.right * speed * Time.deltaTime);
        }
        if (Input.GetKey(KeyCode.S))
        {
            Transform.position = Transform.position + (-UseCamera.transform.forward * speed * Time.deltaTime);
        }
        if (Input.GetKey(KeyCode.D))
        {
            Transform.position = Transform.position + (UseCamera.transform.right * speed * Time.deltaTime);
        }
        if (Input.GetKey(KeyCode.W))
        {
            Transform.position = Transform.position + (UseCamera.transform.forward * speed * Time.deltaTime);
        }
        if (Input.GetKey(KeyCode.E))
        {
            Transform.position = Transform.position + (UseCamera.transform.up * speed * Time.deltaTime);
        }
        if (Input.GetKey(KeyCode.Q))
        {
            Transform.position = Transform.position + (-UseCamera.transform.up * speed * Time.deltaTime);
        }
    }

    /// <summary>
    /// Cached after the first GetComponent call; it is null if the GameObject has no Camera.
    /// </summary>
    public Camera UseCamera
    {
        get
        {
            if (_Cam == null)
            {
                _Cam = GetComponent<Camera>();
            }
            return _Cam;
        }
    }

    public Transform Transform
    {
        get
        {
            if (_Transform == null)
            {
                _Transform = GetComponent<Transform>();
            }
            return _Transform;
        }
    }
}
