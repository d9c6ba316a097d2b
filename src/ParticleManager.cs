/*
 * Scales particle limits for each group by the distance from this object to a camera position
 * given to ParticleManagerUpdate. Start prepares every group and registers this manager with the
 * current scene controller. A zero camera position sets every group's count to 0, which pauses and
 * hides it. Otherwise, the distance minus minDistanceParticle, clamped at 0, goes to each group's
 * SetCalculateCount with dividerCount. Each group's ParticleManagerUpdate then applies the result.
 */
using UnityEngine;
using CytaVan.Common.Utils.Singleton;
using EvmeTra.App;

public class ParticleManager : MonoBehaviour
{
    Transform transformObj;

    public ParticleGroup[] ParticlesGroup;

    [SerializeField]
    private byte minCountParticle = 10;

    [SerializeField]
    private ushort maxCountParticle = 200;

    [SerializeField]
    private byte minDistanceParticle = 5;

    [SerializeField]
    private ushort maxDistanceParticle = 10;

    /// <summary>
    /// Starts at 1 and is passed to every group as a multiplier on both count limits.
    /// </summary>
    float dividerCount = 1;
    float tempDistance;

    [System.Serializable]
    public class ParticleGroup
    {

        public ParticleSystem particleSystem;

        private ParticleSystemRenderer particleRender;

        private ParticleSystem.MainModule particleMain;

        private bool renderDisable;
        private bool isVisible;
        private int curCount;
        private int oldCount;
        private float smoothStep;

        public byte minCountParticle = 10;

        public byte maxCountParticle = 200;

        public byte minDistanceParticle = 5;

        public byte maxDistanceParticle = 10;

        public void SetupStart()
        {
            curCount = minCountParticle;
            // Using -1 makes the next ParticleManagerUpdate always write maxParticles.
            oldCount = -1;

            particleRender = particleSystem.gameObject.GetComponent<ParticleSystemRenderer>();
            particleMain = particleSystem.main;
            ParticleManagerUpdate();
        }

        public void SetParticleCount(int _count)
        {
            curCount = _count;
        }

        public void SetCalculateCount(float _tempDistance, float _dividerCount)
        {
            // The t argument works out to (max - d) / max, and Mathf.Lerp clamps it to the range 0
            // to 1. With max 10: d 0 gives the maximum of 200, d 5 gives 105, and d 10 gives
            // min(10). At d 10 the inner division is infinite, so t becomes 0.
            curCount = (int)Mathf.Lerp((minCountParticle * _dividerCount), (maxCountParticle * _dividerCount), 1/( (maxDistanceParticle / (maxDistanceParticle - _tempDistance) )));
        }

        public void ParticleManagerUpdate()
        {
            // While the group is hidden, the limit is not written. After it is shown again,
            // oldCount still differs, so the new count is applied on the following call.
            if (!renderDisable)
            {
                if (oldCount != curCount)
                {
                    particleMain.maxParticles = curCount;
                    oldCount = curCount;
                }
            }

            // A count of 0 first writes maxParticles 0, then pauses and hides the group once. The
            // false arguments leave child particle systems alone.
            if (curCount == 0)
            {
                if (!renderDisable)
                {
                    if (particleRender != null && particleSystem != null)
                    {
                        particleSystem.Pause(false);
                        particleRender.enabled = false;
                    }
                    renderDisable = true;
                }
            }
            else
            {
                if (renderDisable)
                {
                    if (particleRender != null && particleSystem != null)
                    {
                        particleSystem.Play(false);
                        particleRender.enabled = true;
                        renderDisable = false;
                    }
                }
            }
        }

    }

    void Awake()
    {

        transformObj = transform;
    }

    void Start()
    {
        for (int i = 0; i < ParticlesGroup.Length; i++)
        {
            ParticlesGroup[i].SetupStart();
        }
        if (DontDestroyMonoSingleton<AppController>.Instance.CurSceneController!= null) { 
            DontDestroyMonoSingleton<AppController>.Instance.CurSceneController.RegistParticleManager(this);
        }
    }

    public void ParticleManagerUpdate(Vector3 _cameraPosition)
    {
        if (_cameraPosition == Vector3.zero)
        {
            for (int i = 0; i < ParticlesGroup.Length; i++)
            {
                ParticlesGroup[i].SetParticleCount(0);
                ParticlesGroup[i].ParticleManagerUpdate();
            }
        }
        else {
            // Distances inside minDistanceParticle clamp to 0, which gives the group its maximum
            // count.
            tempDistance = (transformObj.position - _cameraPosition).magnitude - minDistanceParticle;
            if (tempDistance < 0)
            {
                tempDistance = 0;
            }

            for (int i = 0; i < ParticlesGroup.Length; i++)
            {
                ParticlesGroup[i].SetCalculateCount(tempDistance, dividerCount);
                ParticlesGroup[i].ParticleManagerUpdate();
            }
        }
        
    }
}
