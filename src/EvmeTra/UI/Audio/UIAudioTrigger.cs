/*
 * Plays UI sounds on pointer click, press and release by spawning an AudioSource from a shared
 * PoolManager pool. The pool named "UIAudioManager" is built the first time any trigger plays a
 * clip, and later triggers find it by name instead of building it again. Each play spawns an
 * instance from the pool, then sets its loop flag and clip and starts it. A clip field left empty
 * means that pointer event makes no sound.
 */
using PathologicalGames;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;

namespace EvmeTra.UI.Audio
{
    public class UIAudioTrigger : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField] private AudioClip onPointerClickAudio;
        [SerializeField] private AudioClip onPointerUpAudio;
        [SerializeField] private AudioClip onPointerDownAudio;
        [SerializeField] private bool loop;

        /// <summary>
        /// Cached per component; it stays null until the first Play, so a trigger that never sounds
        /// never touches PoolManager.
        /// </summary>
        private SpawnPool pool;

        private string poolName = "UIAudioManager";
        private string prefabName = "UIAudioSourcePrefab";

        /// <summary>
        /// Must run before any Spawn. The first trigger in the scene creates the pool and its
        /// prefab, and every later trigger just looks up the existing pool by name.
        /// </summary>
        private void Setup()
        {
            if (pool == null)
            {
                if (!PoolManager.Pools.ContainsKey(poolName))
                {
                    pool = PoolManager.Pools.Create(poolName);
                    // The prefab is a new GameObject with an AudioSource built in code, not a
                    // loaded asset, and playOnAwake is off so spawning it does not start it.
                    AudioSource source = new GameObject(prefabName).AddComponent<AudioSource>();
                    source.playOnAwake = false;
                    AudioMixer mixer = Resources.Load<AudioMixer>("Sounds/Mixers/MasterMixer");
                    // Takes the first mixer group matching "SoundFX". If the mixer does not load
                    // or no group matches, this line throws and the pool is left without its
                    // prefab.
                    source.outputAudioMixerGroup = mixer.FindMatchingGroups("SoundFX")[0];
                    PrefabPool prefabPool = new PrefabPool(source.transform);
                    prefabPool.preloadAmount = 5;
                    prefabPool.cullDespawned = true;
                    prefabPool.cullAbove = 10;
                    prefabPool.cullDelay = 1;
                    // With at most 5 instances and FIFO limiting, a sixth overlapping sound reuses
                    // the oldest instance, so no more than five UI sounds play at once.
                    prefabPool.limitInstances = true;
                    prefabPool.limitAmount = 5;
                    prefabPool.limitFIFO = true;
                    pool.CreatePrefabPool(prefabPool);

                    Debug.Log(poolName + " was created.");
                }
                else
                {
                    pool = PoolManager.Pools[poolName];
                }
            }
        }

        public void OnPointerClick(PointerEventData pointerData)
        {
            if (onPointerClickAudio != null)
                Play(onPointerClickAudio);
        }

        public void OnPointerDown(PointerEventData pointerData)
        {
            if (onPointerDownAudio != null)
                Play(onPointerDownAudio);
        }

        public void OnPointerUp(PointerEventData pointerData)
        {
            if (onPointerUpAudio != null)
                Play(onPointerUpAudio);
        }

        private void Play(AudioClip clip)
        {
            Setup();

            // Looks up the prefab by the name given to the GameObject when the pool was built.
            Transform instance = pool.Spawn(pool.prefabs[prefabName]);

            AudioSource source = instance.GetComponent<AudioSource>();
            // The one loop setting applies to all three clips of this trigger.
            source.loop = loop;
            source.clip = clip;
            source.Play();
        }
    }
}
