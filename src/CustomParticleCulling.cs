using CytaVan.Common.Utils.Singleton;
using EvmeTra.App;
using UnityEngine;

/// <summary>
/// Pauses and hides the particle systems under this object while a sphere around it is out of
/// the player camera's view. The scene controller hands it the camera again whenever that
/// camera changes (SetCamera).
/// </summary>
public class CustomParticleCulling : MonoBehaviour
{
    public Vector3 offsetCenter;

    public float cullingRadius = 10f;

    private CullingGroup _cullingGroup;
    private ParticleSystem[] _particleSystems;

    private void Start()
    {
        _particleSystems = GetComponentsInChildren<ParticleSystem>(true);
        _cullingGroup = new CullingGroup();
        _cullingGroup.SetBoundingSpheres(new BoundingSphere[] { new BoundingSphere(transform.position + offsetCenter, cullingRadius) });
        _cullingGroup.SetBoundingSphereCount(1);
        _cullingGroup.onStateChanged += OnStateChanged;

        var sceneController = DontDestroyMonoSingleton<AppController>.Instance.CurSceneController;
        if (sceneController != null)
        {
            sceneController.RegistCustomParticleCulling(this);
        }
        SetCamera();
    }

    private void OnDestroy()
    {
        if (_cullingGroup != null)
        {
            _cullingGroup.Dispose();
            _cullingGroup = null;
        }
    }

    /// <summary>
    /// Takes the current player camera; without one the particles count as out of view.
    /// </summary>
    public void SetCamera()
    {
        if (_cullingGroup == null)
        {
            return;
        }
        Camera playerCamera = DontDestroyMonoSingleton<AppController>.Instance.PlayerCamera;
        _cullingGroup.targetCamera = playerCamera;
        _cullingGroup.enabled = playerCamera != null;
        Cull(playerCamera != null && _cullingGroup.IsVisible(0));
    }

    private void OnStateChanged(CullingGroupEvent sphere)
    {
        Cull(sphere.isVisible);
    }

    private void Cull(bool visible)
    {
        foreach (var particles in _particleSystems)
        {
            if (particles == null)
            {
                continue;
            }
            if (visible)
            {
                particles.Play(false);
            }
            else
            {
                particles.Pause(false);
            }
            var particleRender = particles.GetComponent<ParticleSystemRenderer>();
            if (particleRender != null)
            {
                particleRender.enabled = visible;
            }
        }
    }
}
