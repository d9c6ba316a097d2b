/*
 * Editor-time scattering tool. While DropNow is set, each Update fires one random downward raycast
 * in the area and spawns a random DebrisDrop prefab where it lands on a listed Ground transform.
 * Ticking SortingNow once moves every DebrisSorting object to a random ground hit.
 * ExecuteInEditMode lets both run from the inspector without entering play mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DebrisDropRandom : MonoBehaviour
{
    public bool DropNow;
    public bool SortingNow;
    public Vector3 AreaLevel = new Vector3(100, 10, 100);
    public Transform[] Ground;
    public GameObject[] DebrisDrop;
    public GameObject[] DebrisSorting;
    Vector3 newPos;
    RaycastHit hit;
    GameObject clone;
    int randomIndex;
    int triesLeft = 1000;
    void Update()
    {

        // DropNow is not cleared here, so drops continue once per frame until it is unticked;
        // frames whose ray misses ground spawn nothing.
        if (DropNow)
        {
            Drop();
        }

        if (SortingNow)
        {
            // Cleared before running, so one tick gives exactly one pass.
            SortingNow = false;
            Sorting();
        }
    }

    void Drop()
    {
        // Sampling spans the full AreaLevel on each side, twice the half-extents used by Sorting
        // and drawn by the gizmo: for AreaLevel.x 100 that is ±100 against ±50.
        newPos.x = UnityEngine.Random.Range(transform.position.x - AreaLevel.x, transform.position.x + AreaLevel.x);
        newPos.z = UnityEngine.Random.Range(transform.position.z - AreaLevel.z, transform.position.z + AreaLevel.z);
        newPos.y = transform.position.y + AreaLevel.y;

        // The ray starts AreaLevel.y above this object and reaches up to 1000 units down.
        if (Physics.Raycast(newPos, -Vector3.up, out hit, 1000))
        {
            bool ceck = false;
            for (int i = 0; i < Ground.Length; i++)
            {
                if (hit.transform == Ground[i])
                {
                    ceck = true;
                    break;
                }
            }
            if (ceck)
            {
                randomIndex = UnityEngine.Random.Range(0, DebrisDrop.Length);
                clone = Instantiate(DebrisDrop[randomIndex], hit.point, Quaternion.identity);
                // Parenting to this object keeps the spawned debris grouped under the tool.
                clone.transform.parent = transform;
            }
        }
    }
        

     void Sorting()
    {
        for (int i = 0; i < DebrisSorting.Length; i++)
        {
            triesLeft = 5000;
            // Each object gets up to 5000 samples; if none lands on a Ground transform, the object
            // keeps its position.
            while (triesLeft > 0)
            {
                newPos.x = UnityEngine.Random.Range(transform.position.x - (AreaLevel.x * 0.5f), transform.position.x + (AreaLevel.x * 0.5f));
                newPos.z = UnityEngine.Random.Range(transform.position.z - (AreaLevel.z * 0.5f), transform.position.z + (AreaLevel.z * 0.5f));
                newPos.y = transform.position.y + AreaLevel.y;

                if (Physics.Raycast(newPos, -Vector3.up, out hit, 1000))
                {
                    bool ceck = false;
                    for (int ii = 0; ii < Ground.Length; ii++)
                    {
                        if (hit.transform == Ground[ii])
                        {
                            ceck = true;
                            break;
                        }
                    }
                    if (ceck)
                    {
                        DebrisSorting[i].transform.position = hit.point;
                        break;
                    }
                }
                triesLeft -= 1;
            }
        }
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(0.6f, 0.6f, 0.9f, 0.5f);
        Gizmos.DrawCube(transform.position, AreaLevel);
    }
}
