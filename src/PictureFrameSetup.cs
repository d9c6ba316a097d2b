/*
 * Shows one picture from Pictures and gives its renderer a material chosen by how the frame is
 * oriented. RandomPicture -1 picks a random index from 0 to Length - 1. Any preset value must be a
 * valid index.
 */
using UnityEngine;

public class PictureFrameSetup : MonoBehaviour
{
    public Material Horizontal;
    public Material Vertical;

    public GameObject[] Pictures;

    public int RandomPicture = -1;


    void Start()
    {
        if (RandomPicture == -1)
        {
            RandomPicture = Random.Range(0, Pictures.Length);
        }

        for (int i = 0; i < Pictures.Length; i++)
        {
            if (i != RandomPicture)
            {
                Pictures[i].SetActive(false);
            }
        }

        Renderer _renderer = Pictures[RandomPicture].GetComponent<Renderer>();

        // A frame whose up axis points sideways (90° from world up) gets Vertical. A frame within
        // 45° of upright gets Horizontal.
        if (Vector3.Angle(transform.up, Vector3.up) > 45f)
            _renderer.sharedMaterial = Vertical;
        else
            _renderer.sharedMaterial = Horizontal;
    }
}
