/*
 * Each frame, places the camera between two configured poses. It interpolates local position and Y
 * rotation by where the camera's current aspect ratio lies between two reference aspects.
 */
using UnityEngine;

namespace EvmeTra.UI.Common
{
    [RequireComponent(typeof(UnityEngine.Camera))]
    public class MixCameraPosition : MonoBehaviour
    {
        [Header("First")]
        [SerializeField] private Vector3 firstPosition = Vector3.zero;
        [SerializeField] private float firstAspect;
        [SerializeField] private float firstRotationY;
        [Header("Second")]
        [SerializeField] private Vector3 secondPosition = Vector3.zero;
        [SerializeField] private float secondAspect;
        [SerializeField] private float secondRotationY;

        private UnityEngine.Camera cam;

        private void Awake()
        {
            cam = GetComponent<UnityEngine.Camera>();
        }

        private void Update()
        {
            // For example, firstAspect 1.33, secondAspect 1.78 and aspect 1.555 give a factor of
            // 0.5. Both Lerp calls clamp the factor to 0..1, so wider or narrower screens keep the
            // nearer pose. The two aspects must differ.
            float factor = ((cam.aspect - firstAspect) / (secondAspect - firstAspect));
            transform.localPosition = Vector3.Lerp(firstPosition, secondPosition, factor);
            Vector3 rot = transform.localEulerAngles;
            rot.y = Mathf.Lerp(firstRotationY, secondRotationY, factor);
            transform.localEulerAngles = rot;
        }
    }

}
