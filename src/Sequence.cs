/*
 * Every WeitTime seconds while SequenceActive is set, gives each configured texture slot frame j
 * of its array, then advances j. A slot with a shorter array wraps j to 0, which also restarts the
 * later slots.
 */
using UnityEngine;

public class Sequence : MonoBehaviour {

	public bool SequenceActive;
	public SequenceSettings[] sequence;

	public float WeitTime = 0;
	private float time;

	private int j = 0;
	private int i = 0;

	private Renderer _curMaterial;

	void Start () {
		time = WeitTime;
		_curMaterial = GetComponent<Renderer>();
	}

	void LateUpdate () {

		time -= Time.deltaTime;
		if (time <= 0 && SequenceActive) {
			for (i = 0; i < sequence.Length; i++) {
				if (j >= sequence [i].sequence.Length) {
					j = 0;
				}
				_curMaterial.material.SetTexture (sequence [i].Slot, sequence [i].sequence [j]);
			}
			j++;
			time = WeitTime;
		}
	}

	[System.Serializable]
	public class SequenceSettings{
		public string Slot;
		public Texture2D[] sequence;
	}
}
