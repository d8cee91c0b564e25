// Plain stand-in for Unity's Camera: real, self-consistent projection math (perspective and
// orthographic, any rotation), Camera.main, and the end-of-frame render pass that sends
// OnPreRender and recomputes Renderer.isVisible. Nothing is drawn.
using System.Linq;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        [SerializeField] bool m_Orthographic;
        [SerializeField] float m_OrthographicSize = 5f;
        [SerializeField] float m_FieldOfView = 60f;
        [SerializeField] float m_NearClipPlane = 0.3f;
        [SerializeField] float m_FarClipPlane = 1000f;
        [SerializeField] float m_Depth;
        [SerializeField] int m_CullingMask = -1;
        [SerializeField] RenderTexture m_TargetTexture;

        static Camera()
        {
            EngineHost.RenderHook += RenderFrame;
        }

        /// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main
        {
            get { return EngineHost.Live<Camera>().FirstOrDefault(c => c.isActiveAndEnabled && c.CompareTag("MainCamera")); }
        }

        public bool orthographic { get { return m_Orthographic; } set { m_Orthographic = value; } }
        public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
        public int cullingMask { get { return m_CullingMask; } set { m_CullingMask = value; } }
        public RenderTexture targetTexture { get { return m_TargetTexture; } set { m_TargetTexture = value; } }

        /// <summary>
        /// Always the whole screen or the target texture, because this stub has no viewport rect.
        /// Unity's pixelWidth and pixelHeight follow the camera's rect.
        /// </summary>
        public int pixelWidth { get { return m_TargetTexture != null ? m_TargetTexture.width : Screen.width; } }
        public int pixelHeight { get { return m_TargetTexture != null ? m_TargetTexture.height : Screen.height; } }

        /// <summary>Width over height of the pixel size.</summary>
        public float aspect
        {
            // Always derived from the pixel size. Unity's aspect can also be assigned, but this
            // stub has no setter.
            get { return pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; }
        }

        /// <summary>Half the view's width and height at the given distance along forward.</summary>
        Vector2 HalfExtents(float distance)
        {
            float h = m_Orthographic ? m_OrthographicSize : distance * Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(h * aspect, h);
        }

        Vector3 ToLocal(Vector3 world)
        {
            var t = transform;
            return Quaternion.Inverse(t.rotation) * (world - t.position);
        }

        Vector3 FromLocal(Vector3 local)
        {
            var t = transform;
            return t.position + t.rotation * local;
        }

        /// <summary>Viewport x, y in 0..1 across the view; z is the distance along forward.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var p = ToLocal(position);
            var half = HalfExtents(p.z);
            float vx = half.x != 0f ? 0.5f + p.x / (2f * half.x) : 0.5f;
            float vy = half.y != 0f ? 0.5f + p.y / (2f * half.y) : 0.5f;
            return new Vector3(vx, vy, p.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            var half = HalfExtents(position.z);
            return FromLocal(new Vector3((position.x - 0.5f) * 2f * half.x, (position.y - 0.5f) * 2f * half.y, position.z));
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
        }

        /// <summary>Copies the other camera's settings and its transform's position and rotation.</summary>
        public void CopyFrom(Camera other)
        {
            m_Orthographic = other.m_Orthographic;
            m_OrthographicSize = other.m_OrthographicSize;
            m_FieldOfView = other.m_FieldOfView;
            m_NearClipPlane = other.m_NearClipPlane;
            m_FarClipPlane = other.m_FarClipPlane;
            m_Depth = other.m_Depth;
            m_CullingMask = other.m_CullingMask;
            m_TargetTexture = other.m_TargetTexture;
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
        }

        /// <summary>Draws nothing.</summary>
        public void Render() { EngineHost.CameraRenderCalls++; }

        /// <summary>Whether a world box touches the view: no side of the view has all eight corners outside.</summary>
        internal bool Sees(Bounds b)
        {
            var inv = Quaternion.Inverse(transform.rotation);
            var origin = transform.position;
            var unit = m_Orthographic ? HalfExtents(0f) : HalfExtents(1f);
            var e = b.extents;
            int[] inside = new int[6];
            for (int i = 0; i < 8; i++)
            {
                var p = inv * (b.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z) - origin);
                float w = m_Orthographic ? unit.x : p.z * unit.x, h = m_Orthographic ? unit.y : p.z * unit.y;
                if (p.z >= m_NearClipPlane) inside[0]++;
                if (p.z <= m_FarClipPlane) inside[1]++;
                if (p.x <= w) inside[2]++;
                if (-p.x <= w) inside[3]++;
                if (p.y <= h) inside[4]++;
                if (-p.y <= h) inside[5]++;
            }
            return inside.All(n => n > 0);
        }

        /// <summary>End of frame: OnPreRender on each camera's object by depth, then visibility.</summary>
        static void RenderFrame()
        {
            var cams = EngineHost.Live<Camera>().Where(c => c.isActiveAndEnabled).OrderBy(c => c.m_Depth).ToList();
            foreach (var cam in cams)
            {
                if (Object.IsAlive(cam) && cam.isActiveAndEnabled) EngineHost.Send(cam.gameObject, "OnPreRender");
            }
            cams.RemoveAll(c => !Object.IsAlive(c) || !c.isActiveAndEnabled);
            foreach (var r in EngineHost.Live<Renderer>())
            {
                var go = r.gameObject;
                r.visible = false;
                if (!r.enabled || !go.activeInHierarchy) continue;
                var b = r.bounds;
                // Only the flag changes here. Unity also sends OnBecameVisible and
                // OnBecameInvisible when visibility flips, and this stub sends neither message.
                r.visible = cams.Any(c => (c.m_CullingMask & (1 << go.layer)) != 0 && c.Sees(b));
            }
        }
    }
}
