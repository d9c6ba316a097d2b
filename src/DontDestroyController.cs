/*
 * Runs once per process: the first Awake detaches and activates one set of objects, and marks a
 * second set to survive scene loads.
 */
using UnityEngine;

public class DontDestroyController : MonoBehaviour {
    [SerializeField]
    private GameObject[] dontDestroyOnLoadObjects;

    [SerializeField]
    private GameObject[] dontDestroyOnLoadObjects2;

	/// <summary>
	/// Static, so it stays true across scene loads and later instances skip the work.
	/// </summary>
	private static bool initialized = false;

	void Awake()
	{
		if(!initialized) {
			initialized = true;
			foreach (GameObject obj in dontDestroyOnLoadObjects) {
				obj.transform.parent = null;
				obj.SetActive (true);
			}

			foreach (GameObject obj in dontDestroyOnLoadObjects2) {
				DontDestroyOnLoad(obj);
			}
		}
	}
}
