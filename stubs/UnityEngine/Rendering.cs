// Stand-in for UnityEngine's rendering objects: renderers, meshes, shaders, property blocks,
// lights, LOD groups, text meshes, culling groups, gizmos and the UnityEngine.Rendering enums.
// Nothing is drawn: each keeps the state the code gives it. What a camera would see is answered
// from the enabled cameras' view volumes (Camera.Sees).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>A renderer starts with one blank material, the way a scene's renderers carry
    /// their (placeholder) art.</summary>
    public class Renderer : Component
    {
        private Material[] _materials = { new Material { name = "Default-Material" } };
        private readonly List<Material> _instances = new List<Material>();
        private readonly MaterialPropertyBlock _block = new MaterialPropertyBlock();

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;

        public bool isVisible
        {
            get { return enabled && gameObject.activeInHierarchy && Camera.allCameras.Any(c => c.Sees(transform.position, transform.lossyScale.magnitude)); }
        }

        public Material sharedMaterial
        {
            get { return _materials.Length > 0 ? _materials[0] : null; }
            set { if (_materials.Length > 0) _materials[0] = value; else _materials = new[] { value }; }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])_materials.Clone(); }
            set { _materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        /// <summary>The renderer's own copy of its first material, made on first use.</summary>
        public Material material
        {
            get { return _materials.Length > 0 ? Own(0) : null; }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < _materials.Length; i++) Own(i);
                return sharedMaterials;
            }
            set { sharedMaterials = value; }
        }

        private Material Own(int i)
        {
            var m = _materials[i];
            if (m == null || _instances.Contains(m)) return m;
            m = new Material(m) { name = m.name + " (Instance)" };
            _instances.Add(m);
            return _materials[i] = m;
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties) { properties.CopyFrom(_block); }
        public void SetPropertyBlock(MaterialPropertyBlock properties) { _block.CopyFrom(properties); }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public SkinQuality quality { get; set; }

        /// <summary>A snapshot of the mesh (there is no skeleton pose to apply).</summary>
        public void BakeMesh(Mesh mesh)
        {
            if (sharedMesh != null) mesh.CopyFrom(sharedMesh);
        }
    }

    public enum SkinQuality
    {
        Auto = 0,
        Bone1 = 1,
        Bone2 = 2,
        Bone4 = 4
    }

    /// <summary>
    /// MeshFilter holds no mesh in this stub, unlike Unity's, whose mesh and sharedMesh properties
    /// give the mesh that the renderer draws.
    /// </summary>
    public class MeshFilter : Component { }

    /// <summary>Art is not rebuilt: a mesh holds the vertices and colours it is given.</summary>
    public class Mesh : Object
    {
        private Vector3[] _vertices = new Vector3[0];
        private Color32[] _colors = new Color32[0];

        public int vertexCount { get { return _vertices.Length; } }

        public void GetVertices(List<Vector3> vertices) { vertices.Clear(); vertices.AddRange(_vertices); }
        public void GetColors(List<Color32> colors) { colors.Clear(); colors.AddRange(_colors); }
        public void SetColors(List<Color32> inColors) { _colors = inColors.ToArray(); }

        internal void CopyFrom(Mesh other)
        {
            _vertices = other._vertices;
            _colors = other._colors;
        }
    }

    public class MaterialPropertyBlock
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public void SetColor(string name, Color value) { _values[name] = value; }
        public void SetFloat(string name, float value) { _values[name] = value; }

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            _values.Clear();
            foreach (var pair in other._values) _values[pair.Key] = pair.Value;
        }
    }

    /// <summary>A shader by name; the global keywords, textures and LOD limit keep what is set.</summary>
    public class Shader : Object
    {
        private static readonly HashSet<string> Keywords = new HashSet<string>();
        private static readonly Dictionary<string, Texture> Textures = new Dictionary<string, Texture>();

        static Shader()
        {
            Engine.ResetHook += () =>
            {
                Keywords.Clear();
                Textures.Clear();
                globalMaximumLOD = int.MaxValue;
            };
        }

        public static int globalMaximumLOD { get; set; } = int.MaxValue;

        public static void EnableKeyword(string keyword) { Keywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { Keywords.Remove(keyword); }
        public static bool IsKeywordEnabled(string keyword) { return Keywords.Contains(keyword); }
        public static void SetGlobalTexture(string name, Texture value) { Textures[name] = value; }
        public static Texture GetGlobalTexture(string name) { Texture t; return Textures.TryGetValue(name, out t) ? t : null; }
    }

    public class ShaderVariantCollection : Object
    {
        public bool isWarmedUp { get; private set; }
        /// <summary>
        /// WarmUp compiles nothing here and only sets isWarmedUp, where Unity prewarms each shader
        /// variant in the collection.
        /// </summary>
        public void WarmUp() { isWarmedUp = true; }
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] _positions = new Vector3[0];

        public int positionCount
        {
            get { return _positions.Length; }
            set { Array.Resize(ref _positions, Math.Max(0, value)); }
        }

        public void SetPosition(int index, Vector3 position) { _positions[index] = position; }
    }

    [RequireComponent(typeof(MeshRenderer))]
    public class TextMesh : Component
    {
        public string text { get; set; } = string.Empty;
        public Font font { get; set; }
        public int fontSize { get; set; }
        public Color color { get; set; } = Color.white;
        public TextAnchor anchor { get; set; }
    }

    public enum TextAlignment
    {
        Left,
        Center,
        Right
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public float intensity { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
        public bool alreadyLightmapped { get; set; }
    }

    public enum LightType
    {
        Spot = 0,
        Directional = 1,
        Point = 2
    }

    public class LODGroup : Component
    {
        public static float crossFadeAnimationDuration { get; set; } = 0.5f;
        public float size { get; set; } = 1f;
        public Vector3 localReferencePoint { get; set; }
    }

    public struct BoundingSphere
    {
        public Vector3 position;
        public float radius;

        public BoundingSphere(Vector3 pos, float rad)
        {
            position = pos;
            radius = rad;
        }
    }

    public struct CullingGroupEvent
    {
        public bool isVisible { get; internal set; }
    }

    /// <summary>Answers whether its spheres are in the target camera's view when asked. No culling
    /// pass runs, so onStateChanged is kept but never raised.</summary>
    public class CullingGroup : IDisposable
    {
        private BoundingSphere[] _spheres = new BoundingSphere[0];
        private int _count;

        public delegate void StateChanged(CullingGroupEvent sphere);

        public StateChanged onStateChanged { get; set; }
        public bool enabled { get; set; } = true;
        public Camera targetCamera { get; set; }

        public void SetBoundingSpheres(BoundingSphere[] array) { _spheres = array ?? new BoundingSphere[0]; }
        public void SetBoundingSphereCount(int count) { _count = count; }

        public bool IsVisible(int index)
        {
            if (!enabled || targetCamera == null || index < 0 || index >= Math.Min(_count, _spheres.Length)) return false;
            return targetCamera.Sees(_spheres[index].position, _spheres[index].radius);
        }

        public void Dispose()
        {
            _spheres = new BoundingSphere[0];
            targetCamera = null;
            onStateChanged = null;
        }
    }

    /// <summary>Editor drawing: nothing is drawn; the colour is kept.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
        TwoSided = 2
    }

    public enum LightProbeUsage
    {
        Off = 0,
        BlendProbes = 1
    }
}
