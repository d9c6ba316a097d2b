/*
 * Plays a randomly chosen clip from ambienceClip on one AudioSource at random intervals and never
 * moves the source. A countdown drops every frame and is checked about every 0.024 seconds. Each
 * play sets the next delay to weitTime plus 0.5 to 1.5 times weitTime plus the clip's length.
 * isPlay and oldIndexClipPlay mark the last clip so the weighted draws skip it.
 */
using System;
using UnityEngine;

public class RandomSoundFxController : MonoBehaviour
{

    private int randomIndex;
    public AudioSource audioSource;
    public float weitTime;
    [HideInInspector]
    public float ambienceDistanceCurTime;
    public AudioClipItem[] ambienceClip;
    [HideInInspector]
    public int oldIndexClipPlay;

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
        // For weitTime 10 the first play comes 15 to 25 seconds after Awake.
        ambienceDistanceCurTime = weitTime + UnityEngine.Random.Range(weitTime - (weitTime * 0.5f), weitTime + (weitTime * 0.5f));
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
        if (ambienceDistanceCurTime <= 0 && ambienceClip.Length > 0)
        {
            bool ceckPlay = false;
            for (int i = 0; i < ambienceClip.Length; i++)
            {
                randomIndex = UnityEngine.Random.Range(0, ambienceClip.Length);
                if (!ambienceClip[randomIndex].isPlay)
                {
                    // The test is <= Roll, so Roll 100 always passes and Roll 0 still passes on a
                    // draw of 0, one chance in 101.
                    if (UnityEngine.Random.Range(0, 101) <= ambienceClip[randomIndex].Roll)
                    {
                        ceckPlay = true;
                        break;
                    }
                }
            }

            // The fallback pick ignores both isPlay and Roll.
            if (!ceckPlay)
            {
                randomIndex = UnityEngine.Random.Range(0, ambienceClip.Length);
            }

            ambienceDistanceCurTime = weitTime + UnityEngine.Random.Range(weitTime - (weitTime * 0.5f), weitTime + (weitTime * 0.5f));
            ambienceDistanceCurTime += ambienceClip[randomIndex].audioClip.length;
            audioSource.clip = ambienceClip[randomIndex].audioClip;
            audioSource.Play();


            // Clearing before setting keeps a single flag true, even when the same index repeats.
            ambienceClip[oldIndexClipPlay].isPlay = false;
            ambienceClip[randomIndex].isPlay = true;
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
