// Plain stand-in for Unity's renderers and render assets: renderers with bounds, visibility and
// sorting; materials and property blocks that keep their values; sprites, textures, render
// textures, shaders and meshes that hold data only. Nothing is drawn.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    /// <summary>Named shader properties: colours, vectors and floats as Vector4, plus textures.</summary>
    internal sealed class PropertyStore
    {
        internal readonly Dictionary<string, Vector4> values = new Dictionary<string, Vector4>();
        internal readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        public Vector4 Get(string name) { Vector4 v; return values.TryGetValue(name, out v) ? v : Vector4.zero; }
        public void Clear() { values.Clear(); textures.Clear(); }

        public void CopyFrom(PropertyStore other)
        {
            Clear();
            foreach (var p in other.values) values[p.Key] = p.Value;
            foreach (var p in other.textures) textures[p.Key] = p.Value;
        }
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly PropertyStore store = new PropertyStore();

        public void Clear() { store.Clear(); }
        public void SetFloat(string name, float value) { store.values[name] = new Vector4(value, 0, 0, 0); }
        public void SetVector(string name, Vector4 value) { store.values[name] = value; }
        public Vector4 GetVector(string name) { return store.Get(name); }
        public void SetTexture(string name, Texture value) { store.textures[name] = value; }
        public float GetFloat(string name) { return store.Get(name).x; }
        public Texture GetTexture(string name) { Texture t; return store.textures.TryGetValue(name, out t) ? t : null; }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

        static Shader() { EngineHost.ResetHook += () => found.Clear(); }

        Shader() { }

        /// <summary>
        /// Always true here; Unity gives false for a shader that the current graphics device cannot
        /// run.
        /// </summary>
        public bool isSupported { get { return true; } }

        /// <summary>Every shader name exists here; the same name gives the same shader.</summary>
        public static Shader Find(string name)
        {
            Shader s;
            // Unity's Shader.Find returns null for a name with no shader. This one creates and
            // caches a shader for any name, so a null check on the result never fails here.
            if (!found.TryGetValue(name, out s) || s == null) found[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Material : Object
    {
        internal readonly PropertyStore store = new PropertyStore();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            store.CopyFrom(source.store);
        }

        public Shader shader { get; set; }

        public void SetVector(string name, Vector4 value) { store.values[name] = value; }
        public void SetColor(string name, Color value) { store.values[name] = value; }
        public Vector4 GetVector(string name) { return store.Get(name); }
    }

    public class Texture : Object
    {
        [SerializeField] int m_Width, m_Height;

        public virtual int width { get { return m_Width; } set { m_Width = value; } }
        public virtual int height { get { return m_Height; } set { m_Height = value; } }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public sealed class RenderTexture : Texture
    {
        internal static readonly List<RenderTexture> held = new List<RenderTexture>();
        static readonly List<RenderTexture> pool = new List<RenderTexture>();

        static RenderTexture()
        {
            EngineHost.ResetHook += () => { held.Clear(); pool.Clear(); };
        }

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
        }

        public int depth { get; set; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0)
        {
            // Only width, height and depth are compared here, and released textures stay pooled
            // until the reset hook clears them. Unity also matches format and other settings, and
            // it destroys temporaries left unused for a few frames.
            var rt = pool.FirstOrDefault(t => t != null && t.width == width && t.height == height && t.depth == depthBuffer);
            if (rt != null) pool.Remove(rt);
            else rt = new RenderTexture(width, height, depthBuffer);
            held.Add(rt);
            return rt;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (held.Remove(temp)) pool.Add(temp);
        }
    }

    public sealed class Sprite : Object
    {
        [SerializeField] Texture2D m_Texture;
        [SerializeField] Rect m_Rect;
        [SerializeField] Vector2 m_Pivot;
        [SerializeField] float m_PixelsPerUnit = 100f;

        Sprite() { }

        /// <summary>pivot is normalized within rect (0.5, 0.5 is the centre).</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite
            {
                m_Texture = texture, m_Rect = rect, m_PixelsPerUnit = pixelsPerUnit,
                m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                name = texture != null ? texture.name : ""
            };
        }

        public Rect rect { get { return m_Rect; } }
        /// <summary>In pixels from the rect's bottom-left corner.</summary>
        public Vector2 pivot { get { return m_Pivot; } }
        public float pixelsPerUnit { get { return m_PixelsPerUnit; } }
        /// <summary>
        /// Always false here; Unity gives true for a sprite packed into an atlas.
        /// </summary>
        public bool packed { get { return false; } }

        public Bounds bounds
        {
            get
            {
                var size = m_Rect.size / m_PixelsPerUnit;
                var center = (m_Rect.size * 0.5f - m_Pivot) / m_PixelsPerUnit;
                return new Bounds(new Vector3(center.x, center.y, 0f), new Vector3(size.x, size.y, 0.2f));
            }
        }

        /// <summary>Texture coordinates of the four corners: top-left, top-right, bottom-right, bottom-left.</summary>
        public Vector2[] uv
        {
            get
            {
                float w = m_Texture != null && m_Texture.width > 0 ? m_Texture.width : m_Rect.width;
                float h = m_Texture != null && m_Texture.height > 0 ? m_Texture.height : m_Rect.height;
                if (w <= 0f || h <= 0f) { w = 1f; h = 1f; }
                float x0 = m_Rect.xMin / w, x1 = m_Rect.xMax / w, y0 = m_Rect.yMin / h, y1 = m_Rect.yMax / h;
                if (m_Texture == null) { x0 = 0; y0 = 0; x1 = 1; y1 = 1; }
                return new[] { new Vector2(x0, y1), new Vector2(x1, y1), new Vector2(x1, y0), new Vector2(x0, y0) };
            }
        }
    }

    public sealed class Mesh : Object
    {
        [SerializeField] Vector3[] m_Vertices = new Vector3[0];
        [SerializeField] Vector3[] m_Normals = new Vector3[0];
        [SerializeField] Vector2[] m_UV = new Vector2[0];
        [SerializeField] int[] m_Indices = new int[0];
        [SerializeField] MeshTopology m_Topology;
        [SerializeField] Bounds m_Bounds;

        public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }

        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set { m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; RecalculateBounds(); }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])m_Normals.Clone(); }
            set { m_Normals = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
        }

        public void SetVertices(List<Vector3> inVertices) { vertices = inVertices.ToArray(); }
        public void SetNormals(List<Vector3> inNormals) { normals = inNormals.ToArray(); }

        /// <summary>Only channel 0 is kept.</summary>
        public void SetUVs(int channel, List<Vector2> uvs)
        {
            // Unity stores several UV channels; here any channel but 0 is dropped without error.
            if (channel == 0) m_UV = uvs.ToArray();
        }

        /// <summary>One submesh is kept.</summary>
        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            // The submesh argument is ignored, so a call for any submesh overwrites the one index
            // list, where Unity keeps a separate list for each submesh.
            m_Indices = indices != null ? (int[])indices.Clone() : new int[0];
            m_Topology = topology;
        }

        public void Clear()
        {
            m_Vertices = new Vector3[0];
            m_Normals = new Vector3[0];
            m_UV = new Vector2[0];
            m_Indices = new int[0];
            m_Bounds = new Bounds();
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = new Bounds(); return; }
            var b = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (var v in m_Vertices) b.Encapsulate(v);
            m_Bounds = b;
        }
    }

    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material[] m_Materials = new Material[0];
        [SerializeField] int m_SortingLayerID;
        [SerializeField] int m_SortingOrder;
        // Size and centre (local space) of the blank art the host gives the renderer.
        [SerializeField] internal Vector3 m_ArtSize;
        [SerializeField] internal Vector3 m_ArtCenter;

        readonly List<Material> instances = new List<Material>();
        MaterialPropertyBlock block;
        internal bool visible;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isVisible { get { return visible; } }
        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
        public int sortingLayerID { get { return m_SortingLayerID; } set { m_SortingLayerID = value; } }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
        }

        /// <summary>The first get copies the shared material into an instance of this renderer.</summary>
        public Material material
        {
            get { return m_Materials.Length > 0 ? Instance(0) : null; }
            set { sharedMaterial = value; if (value != null) instances.Add(value); }
        }

        Material Instance(int i)
        {
            var m = m_Materials[i];
            if (m == null || instances.Contains(m)) return m;
            m = new Material(m) { name = m.name + " (Instance)" };
            instances.Add(m);
            return m_Materials[i] = m;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) { block = null; return; }
            block = new MaterialPropertyBlock();
            block.store.CopyFrom(properties.store);
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.Clear();
            if (block != null) dest.store.CopyFrom(block.store);
        }

        /// <summary>The box this renderer draws, in its own local space.</summary>
        internal virtual Bounds LocalBox { get { return new Bounds(m_ArtCenter, m_ArtSize); } }

        /// <summary>World-space box around the local box after position, rotation and scale.</summary>
        public Bounds bounds
        {
            get
            {
                var local = LocalBox;
                var m = transform.localToWorldMatrix;
                var result = new Bounds(m.MultiplyPoint3x4(local.center), Vector3.zero);
                var e = local.extents;
                for (int i = 0; i < 8; i++)
                {
                    var corner = new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
                    result.Encapsulate(m.MultiplyPoint3x4(local.center + corner));
                }
                return result;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override Bounds LocalBox
        {
            get
            {
                var filter = GetComponent<MeshFilter>();
                var mesh = filter != null ? filter.sharedMesh : null;
                return mesh != null ? mesh.bounds : base.LocalBox;
            }
        }
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
    }

    public sealed class SpriteRenderer : Renderer
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] Vector2 m_Size;

        /// <summary>The size follows the sprite.</summary>
        public Sprite sprite
        {
            get { return m_Sprite; }
            set
            {
                m_Sprite = value;
                if (value != null) m_Size = value.bounds.size;
            }
        }

        public Color color { get { return m_Color; } set { m_Color = value; } }
        public Vector2 size { get { return m_Size; } set { m_Size = value; } }

        internal override Bounds LocalBox
        {
            get { return m_Sprite != null ? m_Sprite.bounds : base.LocalBox; }
        }
    }
}
