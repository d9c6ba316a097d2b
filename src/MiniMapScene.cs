/*
 * Spawns MiniMapPrefab as a child at start, keeping the prefab's local transform values.
 */
using UnityEngine;

public class MiniMapScene : MonoBehaviour
{
    public GameObject MiniMapPrefab;

    void Start()
    {
        Instantiate(MiniMapPrefab, transform, false);
    }
}
