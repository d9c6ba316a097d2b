/*
 * When a collider tagged Player or AI enters this object's trigger, its bl_PlayerDamageManager, if
 * it has one, is told to commit suicide.
 */
using UnityEngine;

//===============================================================================================
/*                                      DeathTrigger
 *  A player or AI that touches the trigger commits suicide.
 * ============================================================================================*/

[RequireComponent(typeof(Collider))]
public class DeathTrigger : MonoBehaviour 
{

    void OnTriggerEnter(Collider other)
    {
        if(other.tag == "Player" || other.tag == "AI")
        {
            // Only the entering collider's own object is searched, so a tagged collider without
            // the component is ignored.
            bl_PlayerDamageManager hit = other.GetComponent<bl_PlayerDamageManager>();
            if (hit != null)
            {
                hit.Suicide();
            }
        }
    }
}
