/*
 * Each time the object is enabled it waits seconds, then deactivates its own GameObject.
 */
using System.Collections;
using UnityEngine;

public class HideAfter : MonoBehaviour
{
    [SerializeField]
    private float seconds = 1.0f;

    private void OnEnable()
    {
        StartCoroutine(Hide());
    }

    private IEnumerator Hide()
    {
        yield return new WaitForSeconds(seconds);
        gameObject.SetActive(false);
    }
}
