/*
 * Shows an edge-of-screen indicator that points toward a target while the target is off screen.
 * Each LateUpdate first steps a looping sprite animation. It then hides the Image when there is no
 * target or player camera, or when the target projects inside the screen in front of the camera.
 * Otherwise it places the indicator where the direction from the screen centre to the target meets
 * the screen rectangle, scaled by OffsetScreen, and rotates it to face the target.
 */
using UnityEngine;
using UnityEngine.UI;
using EvmeTra.App;
using CytaVan.Common.Utils.Singleton;




public class OffScreenTargetCanvas : MonoBehaviour
{
    [SerializeField]
    Transform _target;
    [SerializeField]
    Vector3 _targetOffset = Vector3.zero;
    Vector3 _oldTargetOffset = Vector3.zero;
    RectTransform rectTransform;
    Image _renderer;
    Vector2 screenSize;

    public Sprite[] AnimSprite;
    /// <summary>
    /// Seconds per animation frame; WeitAfterLoop is the pause after the last frame before the loop
    /// restarts.
    /// </summary>
    public float Updatetimer = 0.2f;
    public float WeitAfterLoop = 0.2f;
    float updatetimer;
    int i;

    public float OffsetScreen = 1f;

    void Start()
    {
        rectTransform = GetComponent<RectTransform>();
        _renderer = GetComponent<Image>();

        updatetimer = Updatetimer;
    }

    public void SwitchTarget(Transform _newTarget)
    {
        _target = _newTarget;

    }

    /// <summary>
    /// Gives the negated signed angle in radians between the two vectors. With v2 set to
    /// Vector2.right it reduces to atan2(v1.y, v1.x), which is v1's own angle.
    /// </summary>
    private static float Vector2dSignedAngle(Vector2 v1, Vector2 v2)
    {
        return -Mathf.Atan2(v1.x * v2.y - v1.y * v2.x, v1.x * v2.x + v1.y * v2.y);
    }

    /// <summary>
    /// Returns the distance from the centre to the rectangle edge along angle t, as
    /// min(halfWidth/|cos t|, halfHeight/|sin t|) with both halves scaled by OffsetScreen, capped
    /// at the full diagonal. For example, on a 1920x1080 screen with t = 0, 1/sin gives infinity,
    /// so the result is 960.
    /// </summary>
    private float RectangleRadius(Vector2 size, float t)
    {
        float a = 1f / Mathf.Cos(t);
        float b = 1f / Mathf.Sin(t);
        float c = size.magnitude;

        float d = (size.x * 0.5f) * OffsetScreen;
        float e = (size.y * 0.5f) * OffsetScreen;

        return Mathf.Min(c, Mathf.Min(d * Mathf.Abs(a), e * Mathf.Abs(b)));
    }

    void LateUpdate()
    {
        // A negative WeitAfterLoop leaves updatetimer below zero after a loop, and this check then
        // stops the animation for good.
        if(AnimSprite.Length>0 && updatetimer >= 0.0f)
        {
            updatetimer -= Time.deltaTime;
            if(updatetimer <= 0.0f)
            {
                _renderer.sprite = AnimSprite [i];
                i++;
                updatetimer = Updatetimer;
        
                if (i >= AnimSprite.Length)
                {
                    i = 0;
                    updatetimer = WeitAfterLoop;
                }
            }

        }
        
        if (_target == null || DontDestroyMonoSingleton<AppController>.Instance.PlayerCamera == null)
        {
            if (_renderer.enabled)
            {
                _renderer.enabled = false;
                // Resets the frame index so the animation restarts from its first sprite when the
                // indicator shows again.
                i = 0;

            }
            return;
        }

        Vector3 worldPosition = _target.position + _targetOffset;
        Vector3 pos = DontDestroyMonoSingleton<AppController>.Instance.PlayerCamera.WorldToScreenPoint(worldPosition);
        screenSize.x = Screen.width;
        screenSize.y = Screen.height;

        // The target counts as visible only if it is in front of the camera and strictly inside
        // the screen bounds.
        bool isTargetVisible = pos.z > 0.0f && pos.x > 0.0f && pos.x < screenSize.x && pos.y > 0.0f && pos.y < screenSize.y;

        _renderer.enabled = !isTargetVisible;
        if (isTargetVisible)
        {
            i = 0; 

            return;
        }
        // Moves the screen coordinates so the origin is the screen centre, which the angle and
        // radius maths below expect.
        pos.x -= screenSize.x * 0.5f;
        pos.y -= screenSize.y * 0.5f;

        // A target behind the camera projects mirrored, so flipping the vector makes the indicator
        // point to the side the target is actually on.
        if (pos.z < 0)
        {
            pos *= -1;

        }

        // Subtracting 90 degrees turns a sprite drawn pointing up so that it points along the
        // target direction.
        float angle = Mathf.Atan2(pos.y, pos.x) * Mathf.Rad2Deg - 90.0f;
        var dir = new Vector2(pos.x, pos.y).normalized;
        var dirAngle = Vector2dSignedAngle(dir, Vector2.right);

        float radius = RectangleRadius(screenSize, dirAngle);
        rectTransform.localPosition = new Vector3(radius * Mathf.Cos(dirAngle), radius * Mathf.Sin(dirAngle), 0.0f);
        rectTransform.localEulerAngles = new Vector3(0, 0, angle);

    }
}
