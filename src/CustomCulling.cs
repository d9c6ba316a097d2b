/*
 * Uses a Unity CullingGroup to track whether one sphere is visible to the player camera. The
 * sphere is centred at this object's position plus offsetCenter, with radius cullingRadius. The
 * group is built once in OnEnable and disposed in OnDestroy. Start hands it the camera through
 * SetCamera, which can be called again later. Each visibility change or camera assignment is
 * passed to Cull as a visible or hidden flag.
 */
using UnityEngine;
using EvmeTra;
using CytaVan.Common.Utils.Singleton;
using EvmeTra.App;

public class CustomCulling : MonoBehaviour
{
    public Vector3 offsetCenter;
    CullingGroup m_CullingGroup;

    public SkinnedMeshManager SkinnedMeshManager;

    public float cullingRadius = 10f;

    void OnEnable()
    {
        if (m_CullingGroup == null)
        {
            m_CullingGroup = new CullingGroup();
            // The centre is captured only when the group is created, so later movement of the
            // object does not move the sphere.
            m_CullingGroup.SetBoundingSpheres(new BoundingSphere[] { new BoundingSphere(transform.position + offsetCenter, cullingRadius) });
            m_CullingGroup.SetBoundingSphereCount(1);
            m_CullingGroup.onStateChanged += OnStateChanged;
            Cull(m_CullingGroup.IsVisible(0));
        }
    }

    private void Start()
    {
        if (DontDestroyMonoSingleton<AppController>.Instance.CurSceneController != null)
        {
        }
         
        if (DontDestroyMonoSingleton<AppController>.Instance.PlayerCamera != null)
        {
            SetCamera();
        }
    }

    private void OnDisable()
    {

    }

    private void OnDestroy()
    {
        if (m_CullingGroup != null)
        {
            m_CullingGroup.Dispose();
        }
    }

    void OnStateChanged(CullingGroupEvent sphere)
    {
        Cull(sphere.isVisible);
    }

    public void SetCamera() 
    {
        if (m_CullingGroup != null)
        {
            // The camera is assigned before the null check, so a null camera also clears the
            // group's target.
            m_CullingGroup.targetCamera = DontDestroyMonoSingleton<AppController>.Instance.PlayerCamera;

            // Without a camera, the object is treated as hidden and the group is disabled. With a
            // camera, Cull is resynced to the current state before the group is enabled.
            if (DontDestroyMonoSingleton<AppController>.Instance.PlayerCamera == null)
            {
                Cull(false);
                m_CullingGroup.enabled = false;
            }
            else
            {
                Cull(m_CullingGroup.IsVisible(0));
                m_CullingGroup.enabled = true;
            }
        }
    }

    void Cull(bool visible)
    {
        if (visible)
        {
            if (SkinnedMeshManager != null)
            {
            }
        }
        else
        {
            if (SkinnedMeshManager != null)
            {
            }
        }
    }

    void OnDrawGizmos()
    {
        if (enabled)
        {
            Color c = Color.yellow;
            // The sphere is gray only once the group exists and reports it hidden. Before OnEnable
            // has run, for example in edit mode, it stays yellow.
            if (m_CullingGroup != null && !m_CullingGroup.IsVisible(0))
            {
                c = Color.gray;
            }

            Gizmos.color = c;
            Gizmos.DrawWireSphere(transform.position + offsetCenter, cullingRadius);
        }
    }
}
