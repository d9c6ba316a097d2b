/*
 * Scrolls a texture offset on this renderer's shared material by uvAnimationRate per second of
 * unscaled time, so it keeps moving while the game is paused. Each axis wraps into 0 to 1, or 0 to
 * -1 when its rate is not positive.
 */
using UnityEngine;

public class ScrollingUVs_Layers : MonoBehaviour
{

    private Renderer mesh;
    public Vector2 uvAnimationRate = new Vector2(1.0f, 0.0f);
    public string textureName = "_MainTex";

    Vector2 uvOffset = Vector2.zero;

    void Start()
    {
        mesh = GetComponent<Renderer>();
    }

    void LateUpdate()
    {
        uvOffset += (uvAnimationRate * Time.unscaledDeltaTime);
        if (uvAnimationRate.x > 0.0f) 
            uvOffset.x = Mathf.Repeat(uvOffset.x, 1);
        else
            uvOffset.x = -Mathf.Repeat(-uvOffset.x, 1);
        if (uvAnimationRate.y > 0.0f)
            uvOffset.y = Mathf.Repeat(uvOffset.y, 1);
        else
            uvOffset.y = -Mathf.Repeat(-uvOffset.y, 1);

        if (mesh.enabled)
        {
            mesh.sharedMaterial.SetTextureOffset(textureName, uvOffset);
        }
    }
}
