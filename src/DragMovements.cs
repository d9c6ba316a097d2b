/*
 * While the locally owned player (bl_PlayerSettings.isMine) is inside this object's trigger, it is
 * pulled toward this object each frame through its CharacterController, and leaving the trigger
 * releases it.
 */
using UnityEngine;

public class DragMovements: MonoBehaviour
{
    Transform player;

    void Update()
    {

        if (player != null)
		{

			// The normalized direction is scaled by 0.5 units per second, so at 60 fps each frame
			// moves about 0.0083 units.
			player.GetComponent<CharacterController>().Move((transform.position - player.transform.position).normalized* Time.deltaTime * 0.5f) ;

        }

    }

    void OnTriggerEnter(Collider m_other)
    {

        if (m_other.transform.GetComponent<bl_PlayerSettings>() && m_other.transform.GetComponent<bl_PlayerSettings>().isMine)
        {
            player = m_other.transform;
        }
    }

    void OnTriggerExit(Collider m_other)
    {

        if (m_other.transform.GetComponent<bl_PlayerSettings>() && m_other.transform.GetComponent<bl_PlayerSettings>().isMine)
        {
            player = null;
        }
    }



}
