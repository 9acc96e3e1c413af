// Stand-in for UnityEngine's renderers, meshes, materials and shaders (no GPU here): data holders that keep what is set.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] shared = new Material[0];
        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public int sortingOrder { get; set; }
        /// <summary>
        /// Unity reports whether any camera sees the renderer. Here it is only enabled and active
        /// in the hierarchy.
        /// </summary>
        public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }

        public Material sharedMaterial
        {
            get { return shared.Length > 0 ? shared[0] : null; }
            set { Material[] a = shared.Length > 0 ? (Material[])shared.Clone() : new Material[1]; a[0] = value; shared = a; }
        }
        public Material[] sharedMaterials
        {
            get { return (Material[])shared.Clone(); }
            set { shared = value == null ? new Material[0] : (Material[])value.Clone(); }
        }
        // Like Unity, reading material(s) gives this renderer its own copies on first access
        // (the copy remembers its owner, so a clone of this renderer makes copies of its own).
        public Material material
        {
            get { Own(0); return sharedMaterial; }
            set { sharedMaterial = value; if (value != null) value.owner = this; }
        }
        public Material[] materials
        {
            get { for (int i = 0; i < shared.Length; i++) Own(i); return sharedMaterials; }
            set { sharedMaterials = value; foreach (Material m in shared) if (m != null) m.owner = this; }
        }
        void Own(int i)
        {
            if (i >= shared.Length || shared[i] == null || shared[i].owner == this) return;
            Material[] a = (Material[])shared.Clone();
            a[i] = new Material(shared[i]) { name = shared[i].name + " (Instance)", owner = this };
            shared = a;
        }

        internal virtual Bounds? LocalBounds { get { return null; } }

        // World-space box around the local bounds; a zero box at the position when there is no geometry.
        public Bounds bounds
        {
            get
            {
                Bounds? lb = LocalBounds;
                if (lb == null) return new Bounds(transform.position, Vector3.zero);
                Vector3 c = lb.Value.center, e = lb.Value.extents;
                Bounds b = new Bounds(transform.TransformPoint(c - e), Vector3.zero);
                for (int i = 1; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(c + new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z)));
                return b;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override Bounds? LocalBounds
        {
            get { MeshFilter f = GetComponent<MeshFilter>(); return f != null && f.sharedMesh != null ? f.sharedMesh.bounds : (Bounds?)null; }
        }
    }

    public sealed class LineRenderer : Renderer
    {
        public float startWidth { get; set; } = 1;
        public float endWidth { get; set; } = 1;
    }

    public sealed class TrailRenderer : Renderer
    {
        public Gradient colorGradient { get; set; } = new Gradient();
        public float widthMultiplier { get; set; } = 1;
        public float time { get; set; } = 5;
        public bool emitting { get; set; } = true;
        public void Clear() { }
    }

    [Serializable]
    public class Gradient { }

    public sealed class MeshFilter : Component
    {
        Mesh m;
        public Mesh sharedMesh { get { return m; } set { m = value; } }
        // Like Unity: the first read gives this filter its own copy of the shared mesh.
        public Mesh mesh
        {
            get { if (m == null || m.owner != this) m = m == null ? new Mesh() : m.Copy(); m.owner = this; return m; }
            set { m = value; if (value != null) value.owner = this; }
        }
    }

    public sealed class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        int[] tris = new int[0];
        internal MeshFilter owner;
        public Vector3[] vertices { get { return (Vector3[])verts.Clone(); } set { verts = value == null ? new Vector3[0] : (Vector3[])value.Clone(); } }
        // Assigning triangles recalculates the bounds, as in Unity.
        public int[] triangles { get { return (int[])tris.Clone(); } set { tris = value == null ? new int[0] : (int[])value.Clone(); RecalculateBounds(); } }
        /// <summary>
        /// normals and uv hand out the stored array itself, unlike vertices and triangles. Unity
        /// returns a copy, so edits to the returned array here change the mesh directly.
        /// </summary>
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Bounds bounds { get; set; }
        public int vertexCount { get { return verts.Length; } }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = new Bounds(); return; }
            Bounds b = new Bounds(verts[0], Vector3.zero);
            foreach (Vector3 v in verts) b.Encapsulate(v);
            bounds = b;
        }
        internal Mesh Copy()
        {
            return new Mesh { name = name + " Instance", verts = verts, tris = tris, normals = (Vector3[])normals.Clone(), uv = (Vector2[])uv.Clone(), bounds = bounds };
        }
    }

    public class Material : Object
    {
        Dictionary<string, object> props = new Dictionary<string, object>();
        int queue = -1;
        internal Renderer owner;
        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            shader = source.shader; queue = source.queue; name = source.name;
            props = new Dictionary<string, object>(source.props);
        }
        public Shader shader { get; set; }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        // -1 means the shader's queue (Geometry, 2000).
        public int renderQueue { get { return queue < 0 ? 2000 : queue; } set { queue = value; } }

        T Get<T>(string n, T d) { object o; return props.TryGetValue(n, out o) && o is T ? (T)o : d; }
        /// <summary>
        /// Unity checks the properties declared by the shader. Here only names already set on this
        /// material count, so a fresh material reports false for "_Color".
        /// </summary>
        public bool HasProperty(string name) { return props.ContainsKey(name); }
        public void SetColor(string name, Color value) { props[name] = value; }
        public Color GetColor(string name) { return Get(name, Color.white); }
        public void SetFloat(string name, float value) { props[name] = value; }
        public float GetFloat(string name) { return Get(name, 0f); }
        public void SetVector(string name, Vector4 value) { props[name] = value; }
        public Vector4 GetVector(string name) { return Get(name, Vector4.zero); }
        public void SetTexture(string name, Texture value) { props[name] = value; }
        public Texture GetTexture(string name) { return Get<Texture>(name, null); }
        public void SetTextureScale(string name, Vector2 value) { props[name + "_ST.scale"] = value; }
        public Vector2 GetTextureScale(string name) { return Get(name + "_ST.scale", Vector2.one); }
        public void SetTextureOffset(string name, Vector2 value) { props[name + "_ST.offset"] = value; }
        public Vector2 GetTextureOffset(string name) { return Get(name + "_ST.offset", Vector2.zero); }
    }

    // Shaders are named placeholders; globals are kept by name.
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, object> globals = new Dictionary<string, object>();
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        /// <summary>
        /// Every name, even one no shader has, gives a new Shader object, whereas Unity returns
        /// null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
        public static int PropertyToID(string name) { int i; if (!ids.TryGetValue(name, out i)) ids[name] = i = ids.Count + 1; return i; }
        static T Get<T>(string n) { object o; return globals.TryGetValue(n, out o) && o is T ? (T)o : default(T); }
        public static void SetGlobalFloat(string name, float value) { globals[name] = value; }
        public static float GetGlobalFloat(string name) { return Get<float>(name); }
        public static void SetGlobalInt(string name, int value) { globals[name] = value; }
        public static int GetGlobalInt(string name) { return Get<int>(name); }
        public static void SetGlobalVector(string name, Vector4 value) { globals[name] = value; }
        public static Vector4 GetGlobalVector(string name) { return Get<Vector4>(name); }
        public static void SetGlobalColor(string name, Color value) { globals[name] = value; }
        public static Color GetGlobalColor(string name) { return Get<Color>(name); }
        public static void SetGlobalVectorArray(string name, Vector4[] values) { globals[name] = values == null ? null : (Vector4[])values.Clone(); }
        public static Vector4[] GetGlobalVectorArray(string name) { return Get<Vector4[]>(name); }
    }
}
