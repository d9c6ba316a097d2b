/*
 * Creates one randomly chosen flock prefab as a child of this object the first time
 * CurFlockBehaviour is read, gives it the roaming area size and registers it with the landing spot
 * controller; later reads reuse that instance.
 */
using UnityEngine;

public class FlockRoamingArea : MonoBehaviour
{
    public LandingSpotController _landingSpotController;
    public FlockController[] FlockBehaviour;
    FlockController _curFlockBehaviour;
    public FlockController CurFlockBehaviour
    {
        get
        {
            if (_curFlockBehaviour == null)
            {
                OnCreateFlockBehaviour();
            }

            return _curFlockBehaviour;
        }
    }
    GameObject clone;
    public Vector3 AreaSize = new Vector3(25f, 10f, 25f);
    void OnCreateFlockBehaviour()
    {
        int index = Random.Range(0, FlockBehaviour.Length);
        clone = Instantiate(FlockBehaviour[index].gameObject, transform.position, transform.rotation);
        clone.transform.parent = transform;
        _curFlockBehaviour = clone.GetComponent<FlockController>();
        _curFlockBehaviour.SetRoamingArea(AreaSize);
        _landingSpotController.SetFlockBehaviour(_curFlockBehaviour);
        // New flocks start with zero children, so the count comes only from later SetChildAmount
        // calls.
        _curFlockBehaviour.SetChildAmount(0);
    }

    public void SetChildAmount(byte _childCount)
    {
        // Reading CurFlockBehaviour here spawns the flock if none exists yet.
        if (CurFlockBehaviour != null)
        {
            CurFlockBehaviour.SetChildAmount(_childCount);
        }
    }
}
