/*
 * Serializable pairing of a set of step sound clips with a tag string.
 */
using UnityEngine;


[System.Serializable]
public class bl_FootstepInfo
{
    public AudioClip[] StepsSound;
    public string Tag = "Untagged";
}
