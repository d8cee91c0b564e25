// Plain stand-in for Unity's Rect and Bounds (engine stand-in): 2D rectangles and axis-aligned boxes.
using System;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    public struct Rect : IEquatable<Rect>
    {
        [SerializeField] float m_XMin, m_YMin, m_Width, m_Height;

        /// <summary>
        /// Unlike Unity's Rect, this stub defines no == or != operators and no Contains, Overlaps
        /// or position.
        /// </summary>
        public Rect(float x, float y, float width, float height) { m_XMin = x; m_YMin = y; m_Width = width; m_Height = height; }

        public float x { get { return m_XMin; } set { m_XMin = value; } }
        public float y { get { return m_YMin; } set { m_YMin = value; } }
        public float width { get { return m_Width; } set { m_Width = value; } }
        public float height { get { return m_Height; } set { m_Height = value; } }
        public Vector2 size { get { return new Vector2(m_Width, m_Height); } set { m_Width = value.x; m_Height = value.y; } }
        public Vector2 center
        {
            get { return new Vector2(m_XMin + m_Width / 2f, m_YMin + m_Height / 2f); }
            set { m_XMin = value.x - m_Width / 2f; m_YMin = value.y - m_Height / 2f; }
        }
        public float xMin { get { return m_XMin; } set { float max = xMax; m_XMin = value; m_Width = max - m_XMin; } }
        public float yMin { get { return m_YMin; } set { float max = yMax; m_YMin = value; m_Height = max - m_YMin; } }
        public float xMax { get { return m_Width + m_XMin; } set { m_Width = value - m_XMin; } }
        public float yMax { get { return m_Height + m_YMin; } set { m_Height = value - m_YMin; } }

        public bool Equals(Rect o) => x.Equals(o.x) && y.Equals(o.y) && width.Equals(o.width) && height.Equals(o.height);
        public override bool Equals(object o) => o is Rect r && Equals(r);
        public override int GetHashCode() => x.GetHashCode() ^ (width.GetHashCode() << 2) ^ (y.GetHashCode() >> 2) ^ (height.GetHashCode() >> 1);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
    }

    [Serializable]
    public struct Bounds : IEquatable<Bounds>
    {
        /// <summary>
        /// Unlike Unity, this Bounds also has no == or != operators and no Contains, Intersects or
        /// Expand.
        /// </summary>
        [SerializeField] Vector3 m_Center, m_Extent;

        public Bounds(Vector3 center, Vector3 size) { m_Center = center; m_Extent = size * 0.5f; }

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public Vector3 extents { get { return m_Extent; } set { m_Extent = value; } }
        public Vector3 size { get { return m_Extent * 2f; } set { m_Extent = value * 0.5f; } }
        public Vector3 min { get { return m_Center - m_Extent; } set { SetMinMax(value, max); } }
        public Vector3 max { get { return m_Center + m_Extent; } set { SetMinMax(min, value); } }

        /// <summary>Halved before subtracting, so inverted extremes (max float as min) don't overflow.</summary>
        public void SetMinMax(Vector3 min, Vector3 max)
        {
            // Unity subtracts first and then halves, as (max - min) * 0.5, so results here can
            // differ in the last bits.
            m_Extent = max * 0.5f - min * 0.5f;
            m_Center = min + m_Extent;
        }
        public void Encapsulate(Vector3 p) { SetMinMax(Vector3.Min(min, p), Vector3.Max(max, p)); }

        public bool Equals(Bounds o) => m_Center.Equals(o.m_Center) && m_Extent.Equals(o.m_Extent);
        public override bool Equals(object o) => o is Bounds b && Equals(b);
        public override int GetHashCode() => m_Center.GetHashCode() ^ (m_Extent.GetHashCode() << 2);
        public override string ToString() => "Center: " + m_Center + ", Extents: " + m_Extent;
    }
}
