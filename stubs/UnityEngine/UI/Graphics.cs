// Plain stand-in for Unity's UI graphics (UnityEngine.UI): Graphic, MaskableGraphic, VertexHelper,
// UIVertex, Image and Text. Nothing is drawn; a dirty graphic rebuilds its vertex list at the end of
// the frame.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Color32 color;
        public Vector2 uv0;
    }

    public class VertexHelper : IDisposable
    {
        readonly List<UIVertex> verts = new List<UIVertex>();
        readonly List<int> indices = new List<int>();

        public int currentVertCount => verts.Count;

        public void Clear()
        {
            verts.Clear();
            indices.Clear();
        }

        public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
        {
            verts.Add(new UIVertex { position = position, normal = Vector3.back, color = color, uv0 = uv0 });
        }

        public void AddTriangle(int i0, int i1, int i2)
        {
            indices.Add(i0);
            indices.Add(i1);
            indices.Add(i2);
        }

        public void Dispose() => Clear();

        // A quad over r (corners counter-clockwise from the lower left).
        internal void AddRect(Rect r, Color32 c)
        {
            int start = verts.Count;
            AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(0f, 0f));
            AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(0f, 1f));
            AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(1f, 1f));
            AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(1f, 0f));
            AddTriangle(start, start + 1, start + 2);
            AddTriangle(start + 2, start + 3, start);
        }
    }

    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Color m_Color = Color.white;

        static Graphic()
        {
            UISystem.Init();
        }

        public virtual Color color
        {
            get => m_Color;
            set
            {
                if (m_Color == value)
                {
                    return;
                }
                m_Color = value;
                SetVerticesDirty();
            }
        }

        public RectTransform rectTransform => transform as RectTransform ?? gameObject.AddComponent<RectTransform>();

        public virtual void SetAllDirty()
        {
            SetLayoutDirty();
            SetVerticesDirty();
        }

        public virtual void SetVerticesDirty() => UISystem.dirtyGraphics.Add(this);

        public virtual void SetLayoutDirty() => LayoutRebuilder.MarkLayoutForRebuild(rectTransform);

        protected override void OnEnable() => SetAllDirty();

        protected override void OnDisable() => SetLayoutDirty();

        protected internal override void OnRectTransformDimensionsChange() => SetVerticesDirty();

        // Default geometry: one quad over the rect in the graphic's colour.
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            vh.AddRect(rectTransform.rect, color);
        }

        [Obsolete("Use OnPopulateMesh(VertexHelper vh) instead.")]
        protected virtual void OnFillVBO(List<UIVertex> vbo)
        {
        }

        [Obsolete("Use OnPopulateMesh(VertexHelper vh) instead.")]
        protected virtual void OnPopulateMesh(Mesh m)
        {
        }

        internal int builtVertexCount = -1;

        internal void Build()
        {
            var vh = new VertexHelper();
            OnPopulateMesh(vh);
            builtVertexCount = vh.currentVertCount;
        }
    }

    /// <summary>
    /// Masking and clipping are absent here: Unity's MaskableGraphic adds the maskable flag and
    /// works with Mask and RectMask2D, while this class adds nothing to Graphic.
    /// </summary>
    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic, ILayoutElement
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] float m_FillAmount = 1f;

        public Sprite sprite
        {
            get => m_Sprite;
            // Marks layout and vertices dirty even when the same sprite is assigned again, whereas
            // Unity's Image does so only when the sprite actually changes.
            set
            {
                m_Sprite = value;
                SetAllDirty();
            }
        }

        public float fillAmount
        {
            get => m_FillAmount;
            set
            {
                var v = Mathf.Clamp01(value);
                if (v == m_FillAmount)
                {
                    return;
                }
                m_FillAmount = v;
                SetVerticesDirty();
            }
        }

        // Size of the sprite in canvas units (100 pixels per unit is one canvas unit per pixel).
        Vector2 NativeSize
        {
            get
            {
                if (m_Sprite == null)
                {
                    return Vector2.zero;
                }
                // The canvas reference of 100 pixels per unit is fixed here, whereas Unity takes
                // referencePixelsPerUnit from the Canvas. For example, a sprite at 50 pixels per
                // unit gives scale 100 / 50 = 2, so a 64-pixel-wide rect is 128 units wide.
                float scale = m_Sprite.pixelsPerUnit > 0f ? 100f / m_Sprite.pixelsPerUnit : 1f;
                return m_Sprite.rect.size * scale;
            }
        }

        public void SetNativeSize()
        {
            if (m_Sprite == null)
            {
                return;
            }
            var rt = rectTransform;
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = NativeSize;
            SetAllDirty();
        }

        public virtual float minWidth => 0f;
        public virtual float preferredWidth => NativeSize.x;
        public virtual float flexibleWidth => -1f;
        public virtual float minHeight => 0f;
        public virtual float preferredHeight => NativeSize.y;
        public virtual float flexibleHeight => -1f;
        public virtual int layoutPriority => 0;

        public virtual void CalculateLayoutInputHorizontal()
        {
        }

        public virtual void CalculateLayoutInputVertical()
        {
        }
    }

    // Text with a fixed glyph box: half the font size wide, the font size high.
    public class Text : MaskableGraphic, ILayoutElement
    {
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] int m_FontSize = 14;

        public virtual string text
        {
            get => m_Text;
            set
            {
                value ??= string.Empty;
                if (m_Text == value)
                {
                    return;
                }
                m_Text = value;
                SetAllDirty();
            }
        }

        string[] Lines => m_Text.Replace("\r", string.Empty).Split('\n');

        // One quad per visible character, laid out in rows from the rect's top-left corner.
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            // Draws without any font, whereas Unity's Text returns without adding vertices when
            // its font is null and otherwise places glyphs using the font's metrics.
            vh.Clear();
            var r = rectTransform.rect;
            float w = m_FontSize * 0.5f, h = m_FontSize;
            var lines = Lines;
            for (int row = 0; row < lines.Length; row++)
            {
                for (int col = 0; col < lines[row].Length; col++)
                {
                    if (!char.IsWhiteSpace(lines[row][col]))
                    {
                        vh.AddRect(new Rect(r.xMin + col * w, r.yMax - (row + 1) * h, w, h), color);
                    }
                }
            }
        }

        public virtual float minWidth => 0f;
        public virtual float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (var line in Lines)
                {
                    longest = Math.Max(longest, line.Length);
                }
                return longest * m_FontSize * 0.5f;
            }
        }
        public virtual float flexibleWidth => -1f;
        public virtual float minHeight => 0f;
        public virtual float preferredHeight => m_Text.Length == 0 ? 0f : Lines.Length * m_FontSize;
        public virtual float flexibleHeight => -1f;
        public virtual int layoutPriority => 0;

        public virtual void CalculateLayoutInputHorizontal()
        {
        }

        public virtual void CalculateLayoutInputVertical()
        {
        }
    }
}
