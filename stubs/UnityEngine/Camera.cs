// Stand-in for UnityEngine.Camera: a state holder; nothing is rendered. Points project through the
// camera's perspective view (its transform, field of view and the screen's aspect).
using System;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private float? _aspect;

        public static Camera main { get { return Object.FindObjectOfType<Camera>(); } }
        public static Camera[] allCameras { get { return Object.FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray(); } }

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public int cullingMask { get; set; } = -1;
        public float depth { get; set; }
        public Color backgroundColor { get; set; }
        public float[] layerCullDistances { get; set; } = new float[32];

        public float aspect
        {
            get { return _aspect ?? (float)Screen.width / Screen.height; }
            set { _aspect = value; }
        }

        /// <summary>x and y from 0 to 1 across the view (bottom left is 0,0), z the distance in
        /// front of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad), z = Math.Abs(p.z) < 1e-6f ? 1e-6f : p.z;
            return new Vector3(0.5f + p.x / (z * tan * aspect) * 0.5f, 0.5f + p.y / (z * tan) * 0.5f, p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        /// <summary>Whether a sphere is at least partly inside the view volume.</summary>
        internal bool Sees(Vector3 center, float radius)
        {
            var p = Quaternion.Inverse(transform.rotation) * (center - transform.position);
            if (p.z + radius < nearClipPlane || p.z - radius > farClipPlane) return false;
            float halfY = fieldOfView * 0.5f * Mathf.Deg2Rad, halfX = Mathf.Atan(Mathf.Tan(halfY) * aspect);
            return Math.Abs(p.y) - radius / Mathf.Cos(halfY) <= Math.Max(p.z, 0f) * Mathf.Tan(halfY)
                && Math.Abs(p.x) - radius / Mathf.Cos(halfX) <= Math.Max(p.z, 0f) * Mathf.Tan(halfX);
        }
    }
}
