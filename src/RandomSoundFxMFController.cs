/*
 * Plays random ambience clips on one AudioSource on a countdown, choosing the clip list from the
 * linked bl_AISync's DeaditeType. Female, Kopral and Monster1 each map to one array, which is
 * assigned by reference into AmbienceClipDefault. Other types keep the inspector default list and
 * get one recheck four seconds later. The countdown drops every frame and is tested about every
 * 0.024 seconds; each play sets the next delay to weitTime plus 0.5 to 1.5 times weitTime plus the
 * clip's length.
 */
using System.Collections;
using UnityEngine;

public class RandomSoundFxMFController : MonoBehaviour
{

    private int randomIndex;
    public AudioSource audioSource;
    public float weitTime;
    [HideInInspector]
    public float ambienceDistanceCurTime;
    /// <summary>
    /// The list actually played. After Start it usually refers to one of the three type arrays, so
    /// isPlay flags set through it live on that array's items.
    /// </summary>
    public AudioClipItem[] AmbienceClipDefault;
    public AudioClipItem[] AmbienceMClips;
    public AudioClipItem[] AmbienceFClips;
    public AudioClipItem[] AmbienceMonserClips;
    [HideInInspector]
    public int oldIndexClipPlay;
    public bl_AISync AISync;

    private const float updateTime = 0.024f;
    private float timer;


    [System.Serializable]
    public class AudioClipItem
    {
        public AudioClip audioClip;
        [HideInInspector]
        public bool isPlay;
        [Range(0, 100)]
        public byte Roll = 50;
    }

    private void Awake()
    {
        ambienceDistanceCurTime = weitTime + UnityEngine.Random.Range(weitTime - (weitTime * 0.5f), weitTime + (weitTime * 0.5f));
    }

    void Start()
    {
        // Without AISync the inspector default list is used unchanged.
        if (AISync != null)
        {
            if (AISync.DeaditeType == DeaditeType.Female)
            {
                AmbienceClipDefault = AmbienceFClips;
            }
            else if (AISync.DeaditeType == DeaditeType.Kopral)
            {
                AmbienceClipDefault = AmbienceMClips;
            }
            else if (AISync.DeaditeType == DeaditeType.Monster1)
            {
                AmbienceClipDefault = AmbienceMonserClips;
            }
            else
            {
                // Handles a type outside the three at Start with a single recheck; if the type
                // still doesn't match, the default list stays.
                StartCoroutine(ResetAmbience(4f));
            }
        }
    }

    IEnumerator ResetAmbience(float time)
    {
        yield return new WaitForSeconds(time);
        if (AISync.DeaditeType == DeaditeType.Female)
        {
            AmbienceClipDefault = AmbienceFClips;
        }
        else if (AISync.DeaditeType == DeaditeType.Kopral)
        {
            AmbienceClipDefault = AmbienceMClips;
        }
        else if (AISync.DeaditeType == DeaditeType.Monster1)
        {
            AmbienceClipDefault = AmbienceMonserClips;
        }
    }

    private void LateUpdate()
    {
        TimeUpate();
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
    void CustomFixedUpdate()
    {
        if (ambienceDistanceCurTime <= 0 && AmbienceClipDefault.Length > 0)
        {
            bool ceckPlay = false;
            for (int i = 0; i < AmbienceClipDefault.Length; i++)
            {
                randomIndex = UnityEngine.Random.Range(0, AmbienceClipDefault.Length);
                if (!AmbienceClipDefault[randomIndex].isPlay)
                {
                    // Acceptance uses <= Roll, so Roll 50 passes draws 0 to 50, that is 51 of 101
                    // outcomes.
                    if (UnityEngine.Random.Range(0, 101) <= AmbienceClipDefault[randomIndex].Roll)
                    {
                        ceckPlay = true;
                        break;
                    }
                }
            }

            if (!ceckPlay)
            {
                // The fallback pick ignores isPlay and Roll, so the last clip can repeat.
                randomIndex = UnityEngine.Random.Range(0, AmbienceClipDefault.Length);
            }

            ambienceDistanceCurTime = weitTime + UnityEngine.Random.Range(weitTime - (weitTime * 0.5f), weitTime + (weitTime * 0.5f));
            ambienceDistanceCurTime += AmbienceClipDefault[randomIndex].audioClip.length;
            audioSource.clip = AmbienceClipDefault[randomIndex].audioClip;
            audioSource.Play();


            // oldIndexClipPlay may come from a longer list used before the swap, so it is
            // bounds-checked before clearing.
            if (oldIndexClipPlay < AmbienceClipDefault.Length)
                AmbienceClipDefault[oldIndexClipPlay].isPlay = false;
            AmbienceClipDefault[randomIndex].isPlay = true;
            oldIndexClipPlay = randomIndex;
        }
    }

    void TimeUpate()
    {
        if (ambienceDistanceCurTime >= 0f)
        {
            ambienceDistanceCurTime -= Time.deltaTime;
        }
    }
}
