/*
 * Carries the local player along a spline. Entering the trigger rewinds trackRoot, starts it at
 * speed and calls OnLadder. Each frame the player is then moved with the velocity of PointDrag.
 * Once passedTime reaches 1, the player gets OffLadder at PointDrag and the spline is stopped and
 * rewound.
 */
using UnityEngine;

public class JumpMovements: MonoBehaviour
{
    Transform player;
    public SplineAnimator trackRoot;
    public Transform PointDrag;

    Vector3 _oldPosition;

    public float speed = 1f;

    Vector3 moveVelocity = Vector3.zero;


    void Awake()
    {
        // The spline stays parked at its start until a player enters.
        trackRoot.speed = 0f;
        trackRoot.passedTime = 0f;

    }

    void Update()
    {
        // The velocity comes from PointDrag's displacement since the last frame; for example, 0.1
        // units in 0.02 s gives 5 units/s. This depends on _oldPosition being refreshed at the end
        // of Update.
        moveVelocity = (PointDrag.position - _oldPosition) / Time.deltaTime;

        if (player != null)
		{

			player.GetComponent<CharacterController> ().SimpleMove (moveVelocity);

		}

		if (trackRoot.passedTime >= 1f)
		{

			if (player != null)
			{
				bl_PlayerMovement _playerMovement = player.GetComponent<bl_PlayerMovement> ();

				_playerMovement.OffLadder (PointDrag);
			}

			player = null;
			moveVelocity = Vector3.zero;
			trackRoot.speed = 0f;
			trackRoot.passedTime = 0f;
			_oldPosition = transform.position;

		}


        _oldPosition = PointDrag.position;

	}
    void OnTriggerEnter(Collider m_other)
    {

        if (m_other.transform.GetComponent<bl_PlayerSettings>() && m_other.transform.GetComponent<bl_PlayerSettings>().isMine)
        {
            player = null;
            moveVelocity = Vector3.zero;
			trackRoot.speed = 0f;
			trackRoot.passedTime = 0f;
			_oldPosition = transform.position;

            trackRoot.speed = speed;
			player = m_other.transform;

			bl_PlayerMovement _playerMovement = m_other.GetComponent<bl_PlayerMovement> ();
            _playerMovement.OnLadder();
        }
    }

    void OnTriggerExit(Collider m_other)
    {

        if (m_other.transform.GetComponent<bl_PlayerSettings>() && m_other.transform.GetComponent<bl_PlayerSettings>().isMine)
        {
        }
    }
}
