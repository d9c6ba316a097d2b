using UnityEngine;
using CrossPlatformInputManager = UnityStandardAssets.CrossPlatformInput.CrossPlatformInputManager;

/// <summary>
/// Moves the local player with the on-screen stick (the Horizontal and Vertical axes) through its
/// CharacterController, relative to the way it faces. Pushing the stick fully forward sprints. A
/// ladder or drag track takes over the movement between OnLadder and OffLadder.
/// </summary>
public class bl_PlayerMovement : MonoBehaviour
{
    public float WalkSpeed = 4f;
    public float RunSpeed = 6.5f;
    /// <summary>Forward push of the stick from which the player sprints.</summary>
    public float SprintThreshold = 0.95f;

    /// <summary>Sprinting this frame.</summary>
    [HideInInspector] public bool sprint;
    /// <summary>Ground speed this frame, in units per second.</summary>
    [HideInInspector] public float velMagnitude;

    private CharacterController _controller;
    private Animator _animator;
    private bool _onLadder;
    private Vector3 _lastPosition;

    public Animator Animator
    {
        get
        {
            if (_animator == null)
            {
                _animator = GetComponentInChildren<Animator>(true);
            }
            return _animator;
        }
    }

    void Start()
    {
        _controller = GetComponent<CharacterController>();
        _lastPosition = transform.position;
    }

    void Update()
    {
        var input = new Vector3(CrossPlatformInputManager.GetAxis("Horizontal"), 0f, CrossPlatformInputManager.GetAxis("Vertical"));
        if (input.sqrMagnitude > 1f)
        {
            input.Normalize();
        }
        sprint = !_onLadder && input.z >= SprintThreshold;
        if (!_onLadder && _controller != null)
        {
            _controller.SimpleMove(transform.TransformDirection(input) * (sprint ? RunSpeed : WalkSpeed));
        }

        Vector3 moved = transform.position - _lastPosition;
        _lastPosition = transform.position;
        velMagnitude = Time.deltaTime > 0f ? new Vector3(moved.x, 0f, moved.z).magnitude / Time.deltaTime : 0f;

        if (Animator != null)
        {
            Animator.SetFloat("VelocityX", input.x);
            Animator.SetFloat("VelocityY", input.z);
            Animator.SetFloat("Speed", velMagnitude);
        }
    }

    /// <summary>A ladder or track moves the player from now on.</summary>
    public void OnLadder()
    {
        _onLadder = true;
    }

    /// <summary>The ladder lets go of the player at the given point; the stick moves it again.</summary>
    public void OffLadder(Transform releasePoint)
    {
        _onLadder = false;
        if (releasePoint != null)
        {
            transform.position = releasePoint.position;
            _lastPosition = transform.position;
        }
    }
}
