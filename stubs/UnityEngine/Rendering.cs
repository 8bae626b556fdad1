// Stand-in for Unity's renderers, meshes, particle systems, gizmos and animation curves: plain state, nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] string m_SortingLayerName = "Default";
        [SerializeField] int m_SortingOrder;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public string sortingLayerName { get => m_SortingLayerName; set => m_SortingLayerName = value; }
        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }
    }

    public class SpriteRenderer : Renderer
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] Color m_Color = Color.white;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Color color { get => m_Color; set => m_Color = value; }
    }

    public class MeshRenderer : Renderer { }

    public class TrailRenderer : Renderer
    {
        public void Clear() { }
    }

    public class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;
        public Mesh mesh { get => m_Mesh; set => m_Mesh = value; }
    }

    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    /// <summary>Vertices, the first UV channel and the index lists of its sub-meshes.</summary>
    public class Mesh : Object
    {
        List<Vector3> _vertices = new List<Vector3>();
        List<Vector2> _uv = new List<Vector2>();
        int[][] _indices = { new int[0] };

        public Vector3[] vertices { get => _vertices.ToArray(); set => _vertices = new List<Vector3>(value); }
        public int[] triangles { get => _indices.SelectMany(i => i).ToArray(); set => _indices = new[] { (int[])value.Clone() }; }
        public int subMeshCount
        {
            get => _indices.Length;
            set { var old = _indices; _indices = new int[value][]; for (int i = 0; i < value; i++) _indices[i] = i < old.Length ? old[i] : new int[0]; }
        }

        public void Clear() { _vertices.Clear(); _uv.Clear(); _indices = new[] { new int[0] }; }
        public void SetVertices(List<Vector3> inVertices) => _vertices = new List<Vector3>(inVertices);
        /// <summary>
        /// Only UV channel 0 is kept in this stub, and other channels are dropped without notice,
        /// whereas Unity stores UVs for channels 0 to 7.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) _uv = new List<Vector2>(uvs); }
        /// <summary>
        /// The topology argument is ignored in this stub, and the sub-mesh is not told that its
        /// indices are lines or points, whereas Unity records a topology for each sub-mesh.
        /// </summary>
        public void SetIndices(int[] indices, MeshTopology topology, int submesh) => _indices[submesh] = (int[])indices.Clone();
        /// <summary>
        /// Both recalculations do nothing in this stub, whereas Unity computes normals and bounds
        /// from the vertices and indices.
        /// </summary>
        public void RecalculateNormals() { }
        public void RecalculateBounds() { }
    }

    public class ParticleSystem : Component
    {
        bool _playing, _shapeEnabled = true;
        MeshRenderer _shapeMeshRenderer;

        public bool isPlaying => _playing;
        public ShapeModule shape => new ShapeModule(this);
        public void Play() => _playing = true;
        public void Stop() => _playing = false;
        /// <summary>
        /// Clear does nothing in this stub, whereas Unity removes all live particles.
        /// </summary>
        public void Clear() { }

        /// <summary>A view on the system's shape settings, as in Unity: setting a copy's members sets the system's.</summary>
        public struct ShapeModule
        {
            readonly ParticleSystem _system;
            internal ShapeModule(ParticleSystem system) { _system = system; }
            public bool enabled { get => _system._shapeEnabled; set => _system._shapeEnabled = value; }
            public MeshRenderer meshRenderer { get => _system._shapeMeshRenderer; set => _system._shapeMeshRenderer = value; }
        }
    }

    /// <summary>Editor drawing: nothing is drawn.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    /// <summary>A key of an AnimationCurve. Data: <c>{"time": 0, "value": 1}</c>.</summary>
    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    /// <summary>A curve, evaluated linearly between its keys. Data: <c>{"keys": [{"time": 0, "value": 0}, {"time": 1, "value": 1}]}</c>.</summary>
    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] Keyframe[] m_Curve = new Keyframe[0];
        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        public Keyframe[] keys { get => (Keyframe[])m_Curve.Clone(); set => m_Curve = value.OrderBy(k => k.time).ToArray(); }

        public float Evaluate(float time)
        {
            var k = m_Curve;
            if (k.Length == 0) return 0;
            if (time <= k[0].time) return k[0].value;
            for (int i = 1; i < k.Length; i++)
                if (time <= k[i].time)
                    return k[i].time == k[i - 1].time ? k[i].value : Mathf.Lerp(k[i - 1].value, k[i].value, (time - k[i - 1].time) / (k[i].time - k[i - 1].time));
            return k[k.Length - 1].value;
        }
    }
}

namespace UnityEngine.Rendering
{
    // SettingsScreen.cs imports this namespace but uses nothing from it; this type only makes the namespace exist.
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
