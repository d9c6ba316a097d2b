/*
 * Deactivates its game object once inactiveAfter seconds accumulate, resetting the timer so a
 * later activation counts from zero.
 */
using UnityEngine;

public class InactiveAfter : MonoBehaviour
{
    public float inactiveAfter = 15;
    private float time = 0;

    void Update()
    {
        time += Time.deltaTime;
        if (time >= inactiveAfter)
        {
            time = 0;
            this.gameObject.SetActive(false);
        }
    }
}
