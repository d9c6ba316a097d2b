/*
 * Holds an obstacle prefab and tree references but defines no methods.
 */
using UnityEngine;

public class ToolsTreeObstacles : MonoBehaviour
{
    public GameObject ObstaclesPrefab;
    public Transform[] Tree;
    public Transform TreeAnchore;

    GameObject clone;

}
