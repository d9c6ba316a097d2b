/*
 * Plays randomly chosen ambience clips at random intervals from a point that is moved to a random
 * spot on the edge of a rectangle around this object. LateUpdate counts the countdown in
 * _ambienceDistance down every frame, and about every 0.024 seconds it checks whether the
 * countdown has reached zero. When it has, PlayAmbienceClip picks a clip, restarts the countdown
 * as a random wait plus the clip's length, plays the clip on the configured AudioSource, and calls
 * PlayPositionUpate to move the root. The isPlay flags and oldIndexClipPlay remember the last clip
 * between plays.
 */
using UnityEngine;
using Random = UnityEngine.Random;

public class AmbienceController : MonoBehaviour
{
    private Transform transformObj;
    private int randomIndex;
    public AmbienceDistance _ambienceDistance;

    /// <summary>
    /// Seconds between countdown checks; the countdown itself still drops every frame.
    /// </summary>
    private const float updateTime = 0.024f;
    private float timer;

    [System.Serializable]
    public class AmbienceDistance
    {
        public Transform ambienceDistanceRoot;
        public AudioSource audioSource;
        public float weitTime;
        [HideInInspector]
        public float ambienceDistanceCurTime;
        public AudioClipItem[] ambienceClip;
        /// <summary>
        /// Starts at 0, so the first play clears the flag of entry 0.
        /// </summary>
        [HideInInspector]
        public int oldIndexClipPlay;
    }

    [System.Serializable]
    public class AudioClipItem
    {
        public AudioClip audioClip;
        [HideInInspector]
        public bool isPlay;
        /// <summary>
        /// PlayAmbienceClip accepts a draw when a roll from 0 to 100 is below this value.
        /// </summary>
        [Range(0,100)]
        public byte Roll = 50;
    }

    public Vector3 AreaLevel = new Vector3(100, 10, 100);
    Vector3 newPos;
    int indexArea;

    private void Awake()
    {
        transformObj = transform;
        // The first delay is weitTime plus a random value between half and one and a half times
        // weitTime, so for weitTime 10 the first clip starts 15 to 25 seconds in.
        _ambienceDistance.ambienceDistanceCurTime = _ambienceDistance.weitTime + Random.Range(_ambienceDistance.weitTime - (_ambienceDistance.weitTime * 0.5f), _ambienceDistance.weitTime + (_ambienceDistance.weitTime * 0.5f));
    }

    private void LateUpdate()
    {
        TimeUpate();
        // timer starts at 0, so the first LateUpdate already runs the check.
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
        // An empty clip list never plays, however long the countdown has expired.
        if(_ambienceDistance.ambienceDistanceCurTime <= 0 && _ambienceDistance.ambienceClip.Length > 0)
        {
            PlayAmbienceClip();
        }
    }

    public void PlayAmbienceClip(int overrideIndex = -1)
    {
        bool ceckPlay = false;
        // Makes up to Length random draws, and repeats are possible. A draw is kept only if that
        // clip isn't flagged as last played and a 0 to 100 roll is below its Roll, so Roll 50
        // passes 50 of 101 outcomes and Roll 0 never passes.
        for (int i = 0; i < _ambienceDistance.ambienceClip.Length; i++)
        {
            randomIndex = Random.Range(0, _ambienceDistance.ambienceClip.Length);
            if (!_ambienceDistance.ambienceClip[randomIndex].isPlay)
            {
                int randChance = Random.Range(0,101);
                if (randChance < _ambienceDistance.ambienceClip[randomIndex].Roll)
                {
                    ceckPlay = true;
                    break;
                }
            }
        }

        // When no draw passed, any clip is taken uniformly, including the one just played.
        if (!ceckPlay)
        {
            randomIndex = Random.Range(0, _ambienceDistance.ambienceClip.Length);
        }

        // Only values above zero replace the pick; the default -1 and 0 keep the random choice.
        if (overrideIndex > 0)
        {
            randomIndex = overrideIndex;
        }

        _ambienceDistance.ambienceDistanceCurTime = _ambienceDistance.weitTime + Random.Range(_ambienceDistance.weitTime - (_ambienceDistance.weitTime * 0.5f), _ambienceDistance.weitTime + (_ambienceDistance.weitTime * 0.5f));
        // Adding the clip length makes the wait count from the clip's end: a 6 second clip with
        // weitTime 10 gives 21 to 31 seconds until the next play.
        _ambienceDistance.ambienceDistanceCurTime += _ambienceDistance.ambienceClip[randomIndex].audioClip.length;
        _ambienceDistance.audioSource.clip = _ambienceDistance.ambienceClip[randomIndex].audioClip;
        _ambienceDistance.audioSource.Play();

        PlayPositionUpate();


        // Clearing the old flag before setting the new one keeps one flag true, even when the same
        // index is picked again.
        _ambienceDistance.ambienceClip[_ambienceDistance.oldIndexClipPlay].isPlay = false;
        _ambienceDistance.ambienceClip[randomIndex].isPlay = true;
        _ambienceDistance.oldIndexClipPlay = randomIndex;
    }

    void TimeUpate()
    {
        // Stops decrementing once negative, so the value sits just below zero until the next play
        // resets it.
        if (_ambienceDistance.ambienceDistanceCurTime >= 0f)
        {
            _ambienceDistance.ambienceDistanceCurTime -= Time.deltaTime;
        }
    }

    void PlayPositionUpate()
    {
        // Chooses one of four edges of the AreaLevel rectangle centred on this object. Two edges
        // fix z at half the depth and randomise x; the other two fix x and randomise z. For
        // AreaLevel (100,10,100) at the origin, index 0 gives x in -50..50 and z = -50.
        indexArea = Random.Range(0, 4);//0 Atas, 1, Bawah, 2, Kir, 3, Kanan
        if (indexArea == 0)
        {
            newPos.x = Random.Range(transformObj.position.x - (AreaLevel.x * 0.5f), transformObj.position.x + (AreaLevel.x * 0.5f));
            newPos.z = transformObj.position.z - (AreaLevel.z * 0.5f);
        }
        if (indexArea == 1)
        {
            newPos.x = Random.Range(transformObj.position.x - (AreaLevel.x * 0.5f), transformObj.position.x + (AreaLevel.x * 0.5f));
            newPos.z = transformObj.position.z + (AreaLevel.z * 0.5f);
        }
        if (indexArea == 2)
        {
            newPos.x = transformObj.position.x - (AreaLevel.x * 0.5f);
            newPos.z = Random.Range(transformObj.position.z - (AreaLevel.z * 0.5f), transformObj.position.z + (AreaLevel.z * 0.5f));
        }
        if (indexArea == 3)
        {
            newPos.x = transformObj.position.x + (AreaLevel.x * 0.5f);
            newPos.z = Random.Range(transformObj.position.z - (AreaLevel.z * 0.5f), transformObj.position.z + (AreaLevel.z * 0.5f));
        }
        // Height follows this object; AreaLevel.y plays no part in placement here.
        newPos.y = transformObj.position.y; 
        _ambienceDistance.ambienceDistanceRoot.position = newPos;
    }
}
