/*
 * Destroys its whole game object destroyAfter seconds after Start.
 */
using UnityEngine;

public class DestroyAfter : MonoBehaviour
{
    public float destroyAfter = 15;

    void Start()
    {
        Destroy(this.gameObject, destroyAfter);
    }
}
