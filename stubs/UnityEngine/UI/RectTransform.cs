// Plain stand-in for Unity's RectTransform, Canvas, CanvasGroup, RectOffset and TextAnchor: rects
// from anchors, pivot and size inside the parent's rect; a root canvas covers the screen.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    [Serializable]
    public class RectOffset
    {
        [SerializeField] int m_Left, m_Right, m_Top, m_Bottom;

        public RectOffset()
        {
        }

        /// <summary>
        /// Only left and top have setters here; Unity's RectOffset also exposes right and bottom as
        /// properties and has a constructor taking all four values.
        /// </summary>
        public int left { get => m_Left; set => m_Left = value; }
        public int top { get => m_Top; set => m_Top = value; }
        public int horizontal => m_Left + m_Right;
        public int vertical => m_Top + m_Bottom;
    }

    // The anchored position is the stored truth; localPosition.xy is derived from it and the parent's
    // rect, so a parent that changes size moves its children as in Unity.
    public class RectTransform : Transform
    {
        public enum Edge { Left, Right, Top, Bottom }

        [SerializeField] Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_AnchoredPosition;
        [SerializeField] Vector2 m_SizeDelta = new Vector2(100f, 100f);
        [SerializeField] Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMin { get => m_AnchorMin; set => Change(ref m_AnchorMin, value); }
        public Vector2 anchorMax { get => m_AnchorMax; set => Change(ref m_AnchorMax, value); }
        public Vector2 sizeDelta { get => m_SizeDelta; set => Change(ref m_SizeDelta, value); }
        public Vector2 pivot { get => m_Pivot; set => Change(ref m_Pivot, value); }

        public Vector2 anchoredPosition
        {
            get => m_AnchoredPosition;
            set
            {
                m_AnchoredPosition = value;
                m_LocalPosition = localPosition;
            }
        }

        public override Vector3 localPosition
        {
            get
            {
                var r = AnchorReference();
                return new Vector3(r.x + m_AnchoredPosition.x, r.y + m_AnchoredPosition.y, m_LocalPosition.z);
            }
            set
            {
                m_AnchoredPosition = (Vector2)value - AnchorReference();
                m_LocalPosition = value;
            }
        }

        Rect ParentRect => parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);

        // The point in the parent's space that anchoredPosition is measured from.
        Vector2 AnchorReference()
        {
            if (!(parent is RectTransform))
            {
                return Vector2.zero;
            }
            var r = ParentRect;
            return new Vector2(
                r.xMin + r.width * Mathf.LerpUnclamped(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x),
                r.yMin + r.height * Mathf.LerpUnclamped(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
        }

        public Rect rect
        {
            get
            {
                var ps = ParentRect.size;
                var size = new Vector2(ps.x * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x,
                    ps.y * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y);
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get => m_AnchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot);
            set
            {
                var d = value - offsetMin;
                m_AnchoredPosition += Vector2.Scale(d, Vector2.one - m_Pivot);
                sizeDelta = m_SizeDelta - d;
            }
        }

        public Vector2 offsetMax
        {
            get => m_AnchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot);
            set
            {
                var d = value - offsetMax;
                m_AnchoredPosition += Vector2.Scale(d, m_Pivot);
                sizeDelta = m_SizeDelta + d;
            }
        }

        // Anchors to one parent edge, sets the size on that axis and the distance (inset) from that edge.
        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int i = edge == Edge.Left || edge == Edge.Right ? 0 : 1;
            bool far = edge == Edge.Right || edge == Edge.Top;
            Vector2 min = m_AnchorMin, max = m_AnchorMax, s = m_SizeDelta, p = m_AnchoredPosition;
            min[i] = max[i] = far ? 1f : 0f;
            s[i] = size;
            p[i] = far ? -inset - size * (1f - m_Pivot[i]) : inset + size * m_Pivot[i];
            if (min == m_AnchorMin && max == m_AnchorMax && s == m_SizeDelta && p == m_AnchoredPosition)
            {
                return;
            }
            m_AnchoredPosition = p;
            m_AnchorMin = min;
            m_AnchorMax = max;
            m_SizeDelta = s;
            Changed();
        }

        // A new parent keeps the anchored position (world position when the core's SetParent keeps it).
        internal override void OnParentChanged() => Changed();

        void Change(ref Vector2 field, Vector2 value)
        {
            if (field.x == value.x && field.y == value.y)
            {
                return;
            }
            field = value;
            Changed();
        }

        // Own rect (and maybe the children's) changed: tell the UI components below, as Unity does.
        void Changed()
        {
            m_LocalPosition = localPosition;
            Notify(this);
        }

        static void Notify(Transform t)
        {
            foreach (var ui in t.gameObject.GetComponents<UIBehaviour>())
            {
                ui.OnRectTransformDimensionsChange();
            }
            for (int i = 0; i < t.childCount; i++)
            {
                if (t.GetChild(i) is RectTransform c)
                {
                    c.m_LocalPosition = c.localPosition;
                    Notify(c);
                }
            }
        }
    }

    public sealed class Canvas : Behaviour
    {
        [SerializeField] RenderMode m_RenderMode;
        static readonly List<Canvas> enabledCanvases = new List<Canvas>();

        static Canvas()
        {
            UI.UISystem.Init();
        }

        public RenderMode renderMode { get => m_RenderMode; set { m_RenderMode = value; FitScreen(); } }
        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;

        internal static IEnumerable<Canvas> Enabled => enabledCanvases.ToArray();

        void Awake()
        {
            if (!(transform is RectTransform))
            {
                gameObject.AddComponent<RectTransform>();
            }
            FitScreen();
        }

        void OnEnable()
        {
            enabledCanvases.Add(this);
            FitScreen();
        }

        void OnDisable()
        {
            enabledCanvases.Remove(this);
        }

        internal static void ResetAll() => enabledCanvases.Clear();

        // A root screen-space canvas covers the screen: sized to it, its centre at the screen centre.
        internal void FitScreen()
        {
            if (m_RenderMode == RenderMode.WorldSpace || !isRootCanvas || !(transform is RectTransform rt))
            {
                return;
            }
            // The screen size is used for both screen-space modes, whereas Unity sizes a
            // ScreenSpaceCamera canvas from its camera when one is set.
            var size = new Vector2(Screen.width, Screen.height);
            rt.anchorMin = rt.anchorMax = Vector2.zero;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = size;
            if (rt.parent == null)
            {
                rt.anchoredPosition = size * 0.5f;
            }
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] float m_Alpha = 1f;
        [SerializeField] bool m_Interactable = true;
        [SerializeField] bool m_BlocksRaycasts = true;
        /// <summary>
        /// No public property reads or sets this here, unlike Unity's
        /// CanvasGroup.ignoreParentGroups, so its value only comes from serialized data.
        /// </summary>
        [SerializeField] bool m_IgnoreParentGroups;

        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public bool blocksRaycasts { get => m_BlocksRaycasts; set => m_BlocksRaycasts = value; }

        // True when every enabled group from t up to the root (or to a group ignoring its parents) passes.
        internal static bool All(Transform t, Func<CanvasGroup, bool> test)
        {
            for (; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (var g in t.gameObject.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled)
                    {
                        continue;
                    }
                    if (!test(g))
                    {
                        return false;
                    }
                    stop |= g.m_IgnoreParentGroups;
                }
                if (stop)
                {
                    break;
                }
            }
            return true;
        }
    }
}
