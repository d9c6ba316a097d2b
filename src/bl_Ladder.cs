/*
 * Computes once at Start a climb vector of (0, size.y, 0) from the attached BoxCollider, because
 * the position terms cancel; ClimbDirection returns it.
 */
using UnityEngine;

public class bl_Ladder : MonoBehaviour
{
    private Vector3 climbDirection = Vector3.zero;
    void Start()
    {
        climbDirection = gameObject.transform.position + new Vector3(0, (GetComponent<Collider>() as BoxCollider).size.y / 2f, 0) - (gameObject.transform.position - new Vector3(0, (GetComponent<Collider>() as BoxCollider).size.y / 2f, 0));
    }

    public Vector3 ClimbDirection()
    {
        return climbDirection;
    }
}
