/*
 * Turns bl_UpperAnimations updating on while this object's renderer is visible to a camera, off
 * otherwise.
 */
using UnityEngine;

public class bl_OnVisible : MonoBehaviour
{
    public bl_UpperAnimations Upper;


    void OnBecameInvisible()
    {
        Upper.m_Update = false;
    }

    void OnBecameVisible()
    {
        Upper.m_Update = true;
    }
}
