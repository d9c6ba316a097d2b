using UnityEngine;
using UnityEngine.UI;

public class PlayerNames : MonoBehaviour {
    /// <summary>
    /// Unity serializes this public field, so it is set in the Inspector.
    /// </summary>
    public Text playerNamePrefab;
    
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
