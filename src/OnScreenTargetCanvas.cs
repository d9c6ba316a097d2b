/*
 * Keeps a marker Image on a target's screen position, clamped to the screen edges. Awake caches
 * the components and hides the marker. Update hides the marker when there is no target, when the
 * target is outside the view cone tested below, or when the target is within 5 units of the
 * camera. Otherwise it moves the marker to the projected point. SwitchTarget with null hides the
 * marker at once.
 */
using UnityEngine;
using UnityEngine.UI;
using EvmeTra.App;
using CytaVan.Common.Utils.Singleton;

public class OnScreenTargetCanvas : MonoBehaviour
{
    [SerializeField]
    Vector3 _targetOffset = Vector3.zero;
    Vector3 _oldTargetOffset = Vector3.zero;
    RectTransform rectTransform;
    Image _renderer;

    public Transform target;
    Vector2 screenSize;

    /// <summary>
    /// A new non-null target is not shown until the next Update decides whether it is visible.
    /// </summary>
    public void SwitchTarget(Transform _newTarget)
    {
        target = _newTarget;
        if (target == null)
            _renderer.enabled = false;
    }

    public void SetOffset(Vector3 _newOffset)
    {
        _targetOffset = _newOffset;

    }

    void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        _renderer = GetComponent<Image>();
        _oldTargetOffset = _targetOffset;
        _renderer.enabled = false;
    }

	void Update ()
	{
        // The angle is measured between the camera's forward vector and the direction from the
        // target to the camera. For example, a target straight ahead gives 180 degrees and is
        // shown, while a target 90 degrees to the side is hidden. The marker therefore shows only
        // for targets within 60 degrees of forward.
        if (target == null || (target != null && DontDestroyMonoSingleton<AppController>.Instance.PlayerCamera != null && Vector3.Angle(DontDestroyMonoSingleton<AppController>.Instance.PlayerCamera.transform.forward, DontDestroyMonoSingleton<AppController>.Instance.PlayerCamera.transform.position - target.position) < 120) || (target != null && DontDestroyMonoSingleton<AppController>.Instance.PlayerCamera != null && (DontDestroyMonoSingleton<AppController>.Instance.PlayerCamera.transform.position - target.position).magnitude < 5.0f))
        {
            _renderer.enabled = false;
            return;
        }
        Vector3 worldPosition = target.position + _targetOffset;
        Vector3 pos = RectTransformUtility.WorldToScreenPoint(DontDestroyMonoSingleton<AppController>.Instance.PlayerCamera, worldPosition);

        screenSize.x = Screen.width;
        screenSize.y = Screen.height;
        // Clamping keeps the marker on the screen border when the projected point falls outside
        // it.
        pos.x = Mathf.Clamp(pos.x, 0, screenSize.x);
        pos.y = Mathf.Clamp(pos.y, 0, screenSize.y);

        pos.z = 0;
        rectTransform.position = pos;
        if (target != null)
            _renderer.enabled = true;
	}
}
