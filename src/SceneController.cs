/*
 * Applies the current device's quality template to a scene and keeps adjusting shadows and
 * particles while it runs. Awake registers the controller with the quality and app singletons. In
 * battle scenes it also strips shadows from most mesh renderers, marks non-directional lights as
 * lightmapped, and sorts the configured shadow receivers into always-on and distance-checked sets.
 * Outside ED mode it hides the ED-only objects. Start calls SetSceneQualitySettings, which sets
 * two-sided casters, bird count, detail-level objects and post-processing cameras from the
 * template. LateUpdate then runs a throttled step that takes turns between distance-based shadow
 * receiving and particle manager updates.
 */
using System.Collections.Generic;
using CytaVan.Common.Utils.Singleton;
using EvmeTra.App;
using UnityEngine;
using System.Linq;
using UnityEngine.Rendering;

/// <summary>
/// Has responsibility for scene settings
/// </summary>
public class SceneController : MonoBehaviour
{
    /// <summary>
    /// Inspector-filled groups of shadow receivers. Awake adds every renderer of each element
    /// without DoNotCheck to FarMesh, and ShadowUpdate switches receiveShadows on those entries by
    /// camera distance.
    /// </summary>
    [System.Serializable]
    public class ShadowController
    {
        public ShadowElement[] MeshSupportShadow;
        public List<MeshRenderer> FarMesh = new List<MeshRenderer>(0);
        public List<MeshRenderer> NearMesh = new List<MeshRenderer>(0);
    }

    [System.Serializable]
    public class ShadowElement
    {
        /// <summary>
        /// When true, the element's renderers get receiveShadows turned on once in Awake and are
        /// never distance-checked. When false they go into FarMesh instead.
        /// </summary>
        public bool DoNotCheck;
        public MeshRenderer[] ElementMeshRenderer;
    }

    /// <summary>
    /// Three alternative post-processing camera objects. At most one is active after PostFxEnable
    /// or ForcedPostFxEnable, because both first deactivate all three.
    /// </summary>
    [System.Serializable]
    public class PostFxController
    {
        public GameObject CameraLow;
        public GameObject CameraMedium;
        public GameObject CameraHi;
    }

    [System.Serializable]
    public class BirdFlocksController
    {
        public FlockRoamingArea BirdController;
        /// <summary>
        /// Bird count at the highest flock quality; SetBirdFlocksCount scales it by FlockLimit / 4.
        /// </summary>
        public byte BirdCountMax;
    }
    /// <summary>
    /// Detail groups are switched on cumulatively: Low from level 0, Normal from level 1, Medium
    /// from level 2. GameMode_ED objects are deactivated in Awake whenever a game manager exists
    /// and its mode is not ED.
    /// </summary>
    [System.Serializable]
    public class SceneGameObjectController
    {
        public float GlobalFarClip;
        public GameObject[] DetailLevelLow;
        public GameObject[] DetailLevelNormal;
        public GameObject[] DetailLevelMedium;
        public GameObject[] GameMode_ED;
    }

    /// <summary>
    /// Quality template for the current device, read again at the start of every
    /// SetSceneQualitySettings call, so later changes in the QualityController take effect when it
    /// is called again.
    /// </summary>
    private QualityTemplate _curDevicePerforms;
    public SceneType SceneType;
    public PostFxController ToolsPostFxController;
    public ShadowController ToolsShadowController;
    public BirdFlocksController ToolsBirdFlocksController;
    public SceneGameObjectController ToolsSceneGameObjectsController;

    /// <summary>
    /// Loop counters shared by all methods of this class. A loop must not call another method that
    /// reuses the same counter, or the outer loop's position would be overwritten.
    /// </summary>
    int s;
    int p;
    int i;
    int f;

    private Camera _camera;
    private Transform _cameraTransform;
    private Vector3 _cameraPosition;

    /// <summary>
    /// Renderers that cast two-sided shadows, collected once in Awake. SetSceneQualitySettings
    /// enables or disables these renderers as a whole.
    /// </summary>
    private List<MeshRenderer> _shadowMeshRenderer = new List<MeshRenderer>(0);

    private List<MeshRenderer> AllMeshrender = new List<MeshRenderer>(0);
    /// <summary>
    /// Filled by a scene search in battle scenes and by RegistParticleManager. ParticleUpdate
    /// passes the camera position to each entry.
    /// </summary>
    private List<ParticleManager> ParticleManager = new List<ParticleManager>(0);
    /// <summary>
    /// Filled only through RegistCustomParticleCulling; CameraUpdate calls SetCamera on each entry.
    /// </summary>
    private List<CustomParticleCulling> CustomParticleCulling = new List<CustomParticleCulling>(0);

    List<Light> AllLight = new List<Light>(0);

    private float tempDistance;
    /// <summary>
    /// Copy of QualitySettings.shadowDistance taken in SetSceneQualitySettings; ShadowUpdate
    /// derives its on and off thresholds from it.
    /// </summary>
    private float shdowDistance;
    private bl_GameManager gameManager;

    void Awake()
    {
        _curDevicePerforms = DontDestroyMonoSingleton<QualityController>.Instance.GetDevicePerforms();
        // crossFadeAnimationDuration is static, so this sets the cross-fade time for every
        // LODGroup, not only this scene's.
        LODGroup.crossFadeAnimationDuration = 0.333f;

        DontDestroyMonoSingleton<QualityController>.Instance.CurSceneController = this;
        DontDestroyMonoSingleton<AppController>.Instance.CurSceneController = this;

        // Init shadow mesh on sceene
        if (SceneType == SceneType.Battle)
        {
            // FindObjectsOfType returns only active objects, so renderers that are inactive at
            // this point keep their shadow settings.
            AllMeshrender = FindObjectsOfType<MeshRenderer>().ToList();
            for (i = 0; i < AllMeshrender.Count; i++)
            {
                if (AllMeshrender[i] != null)
                {
                    AllMeshrender[i].receiveShadows = false;
                    // Two-sided casters keep casting and are remembered so quality settings can
                    // switch them. Every other renderer stops casting, and all of them stop
                    // receiving.
                    if (AllMeshrender[i].shadowCastingMode != ShadowCastingMode.TwoSided)
                    {
                        AllMeshrender[i].shadowCastingMode = ShadowCastingMode.Off;
                    }
                    else
                    {
                        _shadowMeshRenderer.Add(AllMeshrender[i]);
                    }
                }
            }

            // Skip for bakes light
            AllLight = FindObjectsOfType<Light>().ToList();
            for (i = 0; i < AllLight.Count; i++)
            {
                if (AllLight[i] != null)
                {
                    if (AllLight[i].type != LightType.Directional)
                    {
                        // Non-directional lights are flagged as already baked into lightmaps;
                        // directional lights keep their realtime contribution.
                        AllLight[i].alreadyLightmapped = true;
                    }
                }
            }
            // The search results are needed only during Awake, so both lists are emptied here.
            AllLight.Clear();
            AllMeshrender.Clear();

            // Assumes MeshSupportShadow and every ElementMeshRenderer array are assigned. FarMesh
            // entries start with receiveShadows off from the pass above until ShadowUpdate finds
            // them in range.
            for (f = 0; f < ToolsShadowController.MeshSupportShadow.Length; f++)
            {
                for (i = 0; i < ToolsShadowController.MeshSupportShadow[f].ElementMeshRenderer.Length; i++)
                {
                    if (ToolsShadowController.MeshSupportShadow[f].DoNotCheck)
                    {
                        ToolsShadowController.MeshSupportShadow[f].ElementMeshRenderer[i].receiveShadows = true;
                    }
                    else
                    {
                        ToolsShadowController.FarMesh.Add(ToolsShadowController.MeshSupportShadow[f].ElementMeshRenderer[i]);
                    }
                }
            }

            // Add particle managers
            ParticleManager = FindObjectsOfType<ParticleManager>().ToList();
        }

        gameManager = DontDestroyMonoSingleton<AppController>.Instance.GameManager;
        if (gameManager != null)
        {
            // With no game manager, the GameMode_ED objects are left as they are.
            if (gameManager.GetGameMode != GameMode.ED)
            {
                if (ToolsSceneGameObjectsController.GameMode_ED != null)
                {
                    for (f = 0; f < ToolsSceneGameObjectsController.GameMode_ED.Length; f++)
                    {
                        if (ToolsSceneGameObjectsController.GameMode_ED[f] != null)
                        {
                            ToolsSceneGameObjectsController.GameMode_ED[f].SetActive(false);
                        }
                    }
                }
            }
        }
    }

    // Update Scene
    private void Start()
    {
        SetSceneQualitySettings();

        i = 0;
        f = 0;
        s = 0;
        p = 0;
    }

    // Update quality and performance settings
    public void SetSceneQualitySettings()
    {
        _curDevicePerforms = DontDestroyMonoSingleton<QualityController>.Instance.GetDevicePerforms();

        // Static shadow enable
        for (i = 0; i < _shadowMeshRenderer.Count; i++)
        {
            if (_shadowMeshRenderer[i] != null)
            {
                // Two-sided casters are disabled entirely, not just their shadows, when
                // ShadowStaticObjects is 0 or the ShadersQuality hash code is below 250. Otherwise
                // they are re-enabled, so calling this again restores them.
                if (_curDevicePerforms.ShadowStaticObjects == 0 || _curDevicePerforms.ShadersQuality.GetHashCode() < 250)
                {
                    _shadowMeshRenderer[i].enabled = false;
                }
                else
                {
                    _shadowMeshRenderer[i].enabled = true;
                }
            }
        }

        // Dynamic shadow settings
        shdowDistance = QualitySettings.shadowDistance;

        // Each of these three reads the template refreshed at the top of this method.
        SetBirdFlocksCount();
        SceneGameObjects();
        PostFxEnable();
    }

    /// <summary>
    /// About 30 steps per second. LateUpdate counts down with Time.deltaTime, so the step rate
    /// follows the time scale and stops when the time scale is 0.
    /// </summary>
    private const float updateTime = 0.033f;
    private float timer;

    // Time-processed scenario query
    private void LateUpdate()
    {
        // Any overshoot below zero is discarded. At 20 fps (deltaTime 0.05) the timer goes 0.033
        // to -0.017, so a step runs every second frame.
        if (timer > 0)
        {
            timer -= Time.deltaTime;
        }
        else
        {
            timer = updateTime;
            CustomFixedUpdate();
        }
    }

    /// <summary>
    /// Cycles 0, 1, 2 across steps. 0 runs shadows, 1 runs particles and 2 does neither, so each
    /// runs once every third step, roughly every 0.1 s.
    /// </summary>
    private byte Queue;
    // Script event step
    private void CustomFixedUpdate()
    {
        // The player camera may not exist yet, so it is looked up each step until one is cached. A
        // destroyed camera compares equal to null and is fetched again.
        if (_camera == null)
        {
            _camera = DontDestroyMonoSingleton<AppController>.Instance.PlayerCamera;
            if (_camera != null)
            {
                _cameraTransform = _camera.transform;
            }
        }
        
        // A pattern for updating shadows
        if (Queue == 0 && ToolsShadowController.FarMesh.Count > 0 && _curDevicePerforms.ShadowDistance > 0)
        {
            ShadowUpdate();
        }

        // Updating particle managers
        if (Queue == 1 && ParticleManager.Count != 0)
        {
            ParticleUpdate();
        }

        Queue++;
        if (Queue > 2)
        {
            Queue = 0;
        }
    }

    // Enable pop by number
    public void ForcedPostFxEnable(int indexDevice = 0)
    {
        PostFxDisable();

        if (indexDevice == 1 && ToolsPostFxController.CameraLow != null)           
        {
            ToolsPostFxController.CameraLow.SetActive(true);
        }

        if (indexDevice == 2 && ToolsPostFxController.CameraMedium != null)           
        {
            ToolsPostFxController.CameraMedium.SetActive(true);
        }

        if (indexDevice == 3 && ToolsPostFxController.CameraHi != null)           
        {
            ToolsPostFxController.CameraHi.SetActive(true);
        }
    }

	// Enable pop
	public void PostFxEnable()
    {
		PostFxDisable();

        // With UseGlobalPostFx off, PostFXLimit outside 1 to 3, or the matching camera unassigned,
        // every post-FX camera stays off.
        if (DontDestroyMonoSingleton<QualityController>.Instance.UseGlobalPostFx)
		{
			if (_curDevicePerforms.PostFXLimit == 1 && ToolsPostFxController.CameraLow != null)
			{
				ToolsPostFxController.CameraLow.SetActive(true);
				return;
			}

			if (_curDevicePerforms.PostFXLimit == 2 && ToolsPostFxController.CameraMedium != null)
			{
				ToolsPostFxController.CameraMedium.SetActive(true);
				return;
			}

			if (_curDevicePerforms.PostFXLimit == 3 && ToolsPostFxController.CameraHi != null)
			{
				ToolsPostFxController.CameraHi.SetActive(true);
				return;
			}
        }
	}

	// Off scene setting pop
	public void PostFxDisable()
    {
		if (ToolsPostFxController.CameraHi != null)
        {
            ToolsPostFxController.CameraHi.SetActive(false);
        }

		if (ToolsPostFxController.CameraMedium != null)
        {
            ToolsPostFxController.CameraMedium.SetActive(false);
        }

		if (ToolsPostFxController.CameraLow != null)
        {
            ToolsPostFxController.CameraLow.SetActive(false);
        }
	}

    /// <summary>
    /// Null entries left by destroyed culling components are skipped.
    /// </summary>
    public void CameraUpdate()
    {
        for (i = 0; i < CustomParticleCulling.Count; i++)
        {
            if (CustomParticleCulling[i] != null)
            {
                CustomParticleCulling[i].SetCamera();
            }
        }
    }

    // Set the number of scene birds
    private void SetBirdFlocksCount()
    {
        if (ToolsBirdFlocksController.BirdController == null)
        {
            return;
        }

        // BirdCountMax 40 with FlockLimit 2 gives 40 * 0.5 = 20. The cast drops fractions (7 *
        // 0.75 = 5.25 becomes 5), and a result below 1, such as with FlockLimit 0, is raised to 1.
        byte birdToSpawn = (byte)(ToolsBirdFlocksController.BirdCountMax * (_curDevicePerforms.FlockLimit / 4f));
        if (birdToSpawn < 1)
        {
            birdToSpawn = 1;
        }

        ToolsBirdFlocksController.BirdController.SetChildAmount(birdToSpawn);
    }

    // Particle manager allocator
    public void RegistParticleManager(ParticleManager _particleManager)
    {
        // There is no duplicate check, so a manager registered twice is updated twice per step.
        ParticleManager.Add(_particleManager);
    }
    
    // Custom particle manager allocator
    public void RegistCustomParticleCulling(CustomParticleCulling _customParticleCulling)
    {
        CustomParticleCulling.Add(_customParticleCulling);
    }

    // Scene shadow control
    private void ShadowUpdate()
    {
        // Without a camera, each mesh is treated as being at twice the shadow distance, which is
        // past the 1.5x off threshold, so every receiver turns off.
        if (_camera != null)
            _cameraPosition = _cameraTransform.position;

        for (s = 0; s < ToolsShadowController.FarMesh.Count; s++)
        {
            if (_camera != null)
            {
                tempDistance = (ToolsShadowController.FarMesh[s].transform.position - _cameraPosition).magnitude;
            }
            else
            {
                tempDistance = shdowDistance * 2;
            }

            if (tempDistance < 0)
            {
                tempDistance = 0;
            }

            // Hysteresis keeps receivers from flickering at the edge. Below 1.25x shadowDistance
            // they turn on, at 1.5x or more they turn off, and in between the last state is kept.
            // With shadowDistance 40, a mesh at 45 turns on, at 60 it turns off, and at 55 it is
            // unchanged.
            if (tempDistance < (shdowDistance * 1.25f))
            {
                ToolsShadowController.FarMesh[s].receiveShadows = true;
            }

            if (tempDistance >= (shdowDistance * 1.50f))
            {
                ToolsShadowController.FarMesh[s].receiveShadows = false;
            }
        }
    }

    /// <summary>
    /// Set after a step with no camera or a zero ParticleVFXLimit. Managers then get one final
    /// update with Vector3.zero and none after that until both conditions hold again.
    /// </summary>
    private bool closeParticleUpdate;

    // Particle controller
    private void ParticleUpdate()
    {
        if (_camera != null && DontDestroyMonoSingleton<QualityController>.Instance.ParticleVFXLimit() > 0)
        {
            _cameraPosition = _cameraTransform.position;
            closeParticleUpdate = false;
        }
        else
        {
            _cameraPosition = Vector3.zero;
        }
        
        if (!closeParticleUpdate)
        {
            for (p = 0; p < ParticleManager.Count; p++)
            {
                if (ParticleManager[p] != null)
                {
                    ParticleManager[p].ParticleManagerUpdate(_cameraPosition);
                }
            }
        }

        if (_cameraPosition == Vector3.zero)
        {
            closeParticleUpdate = true;
        }
    }

    // Scene Object Controller Algorithm
    private void SceneGameObjects()
    {
        if (ToolsSceneGameObjectsController.DetailLevelLow != null)
        {
            // PlantsLimit is shifted down by one: 1 shows only Low, 2 adds Normal, 3 adds Medium,
            // and 0 or less hides all three groups.
            bool _isEnable = (_curDevicePerforms.PlantsLimit - 1) >= 0;

            for (f = 0; f < ToolsSceneGameObjectsController.DetailLevelLow.Length; f++)
            {
                if (ToolsSceneGameObjectsController.DetailLevelLow[f] != null)
                {
                    ToolsSceneGameObjectsController.DetailLevelLow[f].SetActive(_isEnable);
                }
            }
        }

        if (ToolsSceneGameObjectsController.DetailLevelNormal != null)
        {
            bool _isEnable = (_curDevicePerforms.PlantsLimit - 1) >= 1;
            for (f = 0; f < ToolsSceneGameObjectsController.DetailLevelNormal.Length; f++)
            {
                if (ToolsSceneGameObjectsController.DetailLevelNormal[f] != null)
                {
                    ToolsSceneGameObjectsController.DetailLevelNormal[f].SetActive(_isEnable);
                }
            }
        }

        if (ToolsSceneGameObjectsController.DetailLevelMedium != null)
        {
            bool _isEnable = (_curDevicePerforms.PlantsLimit - 1) >= 2;
            for (f = 0; f < ToolsSceneGameObjectsController.DetailLevelMedium.Length; f++)
            {
                if (ToolsSceneGameObjectsController.DetailLevelMedium[f] != null)
                {
                    ToolsSceneGameObjectsController.DetailLevelMedium[f].SetActive(_isEnable);
                }
            }
        }
    }

    /// <summary>
    /// Takes the detail level directly, without the PlantsLimit offset and without reading the
    /// template. A negative index hides all three groups.
    /// </summary>
    public void SceneGameObjects(int index = 0)
    {
        if (ToolsSceneGameObjectsController.DetailLevelLow != null)
        {
            bool _isEnable = index >= 0;

            for (f = 0; f < ToolsSceneGameObjectsController.DetailLevelLow.Length; f++)
            {
                if (ToolsSceneGameObjectsController.DetailLevelLow[f] != null)
                {
                    ToolsSceneGameObjectsController.DetailLevelLow[f].SetActive(_isEnable);
                }
            }
        }

        if (ToolsSceneGameObjectsController.DetailLevelNormal != null)
        {
            bool _isEnable = index >= 1;
            for (f = 0; f < ToolsSceneGameObjectsController.DetailLevelNormal.Length; f++)
            {
                if (ToolsSceneGameObjectsController.DetailLevelNormal[f] != null)
                {
                    ToolsSceneGameObjectsController.DetailLevelNormal[f].SetActive(_isEnable);
                }
            }
        }

        if (ToolsSceneGameObjectsController.DetailLevelMedium != null)
        {
            bool _isEnable = index >= 2;
            for (f = 0; f < ToolsSceneGameObjectsController.DetailLevelMedium.Length; f++)
            {
                if (ToolsSceneGameObjectsController.DetailLevelMedium[f] != null)
                {
                    ToolsSceneGameObjectsController.DetailLevelMedium[f].SetActive(_isEnable);
                }
            }
        }
    }
}
