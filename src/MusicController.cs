/*
 * Starts the attached audio source on Start. In ED mode it swaps in the GameMode_ED clip at zero
 * volume. LateUpdate then fades that music in or out based on deadite counts around the player
 * camera. timeAction builds while two or more are within RadiusZone and decays while two or fewer
 * are within 400 units. Past 4 seconds it latches activeAction, which raises volume toward 0.4.
 * Without a camera, or when no action is latched, volume falls at 0.1 per second.
 */
using UnityEngine;
using CytaVan.Common.Utils.Singleton;
using EvmeTra.App;

[RequireComponent(typeof(AudioSource))]
public class MusicController : MonoBehaviour
{
    [SerializeField]
    private AudioSource audioSource;

    [SerializeField]
    private AudioClip GameMode_ED;

    private bl_GameManager gameManager;

    public float RadiusZone = 100f; 
    private float count; 
    private float timeAction; 
    private bool activeAction;

    void Start()
    {
        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>(); 
        }

        gameManager = DontDestroyMonoSingleton<AppController>.Instance.GameManager;
        if (gameManager != null)
        {
            if (gameManager.GetGameMode == GameMode.ED)
            {
                audioSource.clip = GameMode_ED;
                audioSource.volume = 0f;
            }
        }
        audioSource.Play();
    }

    void LateUpdate()
    {
        if (gameManager != null)
        {
            if (gameManager.GetGameMode == GameMode.ED)
            {
                if (DontDestroyMonoSingleton<AppController>.Instance.PlayerCamera != null)
                {
                    count = DontDestroyMonoSingleton<AppController>.Instance.GetCountDeaditesInZone(DontDestroyMonoSingleton<AppController>.Instance.PlayerCamera.transform.position, RadiusZone);

                    // The cap check happens before the increment, so timeAction can end just above
                    // 8.
                    if (count >= 2 && timeAction < 8)
                    {
                        timeAction += Time.deltaTime;
                    }

                    // The latch clears only when the zone is empty. If timeAction is still above
                    // 4, the latch is set again in the same frame.
                    if (count == 0 && activeAction)
                    {
                        activeAction = false;
                    }

                    // Volume rises at 0.1 per second. From 0 it reaches 0.4 in about 4 seconds.
                    if (timeAction > 4f || activeAction)
                    {
                        activeAction = true;
                        if (audioSource.volume < 0.4f)
                        {
                            audioSource.volume += Time.deltaTime * 0.1f;
                        }
                    }
                    else
                    {
                        if (audioSource.volume > 0)
                        {
                            audioSource.volume -= Time.deltaTime * 0.1f;
                        }
                    }

                    // The decay uses a wider 400-unit radius and reuses count. With exactly two
                    // deadites inside both radii, the increment and decrement cancel in the same
                    // frame.
                    if (timeAction > 0)
                    {
                        count = DontDestroyMonoSingleton<AppController>.Instance.GetCountDeaditesInZone(DontDestroyMonoSingleton<AppController>.Instance.PlayerCamera.transform.position, 400f);

                        if (count <= 2)
                        {
                            timeAction -= Time.deltaTime;
                        }
                    }

                }
                else
                {
                    if (audioSource.volume > 0)
                    {
                        audioSource.volume -= Time.deltaTime * 0.1f;
                    }
                }
            }
        }
    }

}
