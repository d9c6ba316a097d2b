/*
 * Maps each skinned mesh renderer to its bone transforms. During Awake it registers itself with a
 * SkinnedMeshManager, taking the parent's manager if none is assigned, and CurBone then answers
 * bone lookups by renderer.
 */
using System;
using UnityEngine;

public class CharacterParts : MonoBehaviour
{
    public BonePart[] BonePartSource;
    public SkinnedMeshManager DecalScript;
    byte i;
    Transform[] NullBone = new Transform[0];

    [Serializable]
    public class BonePart
    {
        public SkinnedMeshRenderer RootSkin;
        public Transform[] Bone;
    }
    void Awake()
    {
        if (DecalScript == null && transform.parent != null)
        {
            DecalScript = transform.parent.GetComponent<SkinnedMeshManager>();
        }
        if (DecalScript != null)
        {
            DecalScript.BonePartSource = this;
        }
    }
    /// <summary>
    /// Linear search by RootSkin where the first matching entry wins. An unmatched renderer gets
    /// the shared empty array rather than null.
    /// </summary>
    public Transform[] CurBone(SkinnedMeshRenderer curSkin)
    {
        i = 0;
        while (i < BonePartSource.Length)
        {
            if (BonePartSource[i].RootSkin == curSkin)
            {
                return BonePartSource[i].Bone;
            }
            i++;
        }
        return NullBone;
    }
}
