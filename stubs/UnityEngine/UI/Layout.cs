// Plain stand-in for Unity's UI auto layout (UnityEngine.UI): ILayoutElement, LayoutGroup,
// HorizontalOrVerticalLayoutGroup and VerticalLayoutGroup placing their children (the vertical pass
// is left to subclasses), LayoutUtility and LayoutRebuilder. A changed group is rebuilt at the end of
// the frame.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
    }

    public abstract class LayoutGroup : UIBehaviour, ILayoutElement
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        [SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;
        [NonSerialized] readonly List<RectTransform> m_RectChildren = new List<RectTransform>();
        [NonSerialized] Vector2 totalMin, totalPreferred, totalFlexible;
        [NonSerialized] internal bool dirty = true;
        [NonSerialized] internal List<Transform> lastChildren = new List<Transform>();

        static LayoutGroup()
        {
            UISystem.Init();
        }

        public RectOffset padding { get => m_Padding; set => SetProperty(ref m_Padding, value); }

        protected RectTransform rectTransform => transform as RectTransform ?? gameObject.AddComponent<RectTransform>();

        protected List<RectTransform> rectChildren => m_RectChildren;

        public virtual float minWidth => GetTotalMinSize(0);
        public virtual float preferredWidth => GetTotalPreferredSize(0);
        public virtual float flexibleWidth => GetTotalFlexibleSize(0);
        public virtual float minHeight => GetTotalMinSize(1);
        public virtual float preferredHeight => GetTotalPreferredSize(1);
        public virtual float flexibleHeight => GetTotalFlexibleSize(1);
        public virtual int layoutPriority => 0;

        // Active RectTransform children.
        public virtual void CalculateLayoutInputHorizontal()
        {
            // Unlike Unity, children are not checked for an ILayoutIgnorer such as a LayoutElement
            // with ignoreLayout set, so every active RectTransform child is laid out.
            m_RectChildren.Clear();
            foreach (var child in ActiveChildren(rectTransform))
            {
                if (child is RectTransform rt)
                {
                    m_RectChildren.Add(rt);
                }
            }
        }

        public abstract void CalculateLayoutInputVertical();
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();

        internal static List<Transform> ActiveChildren(Transform t)
        {
            var list = new List<Transform>();
            for (int i = 0; i < t.childCount; i++)
            {
                var c = t.GetChild(i);
                if (c.gameObject.activeInHierarchy)
                {
                    list.Add(c);
                }
            }
            return list;
        }

        protected float GetTotalMinSize(int axis) => totalMin[axis];
        protected float GetTotalPreferredSize(int axis) => totalPreferred[axis];
        protected float GetTotalFlexibleSize(int axis) => totalFlexible[axis];

        protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
        {
            this.totalMin[axis] = totalMin;
            this.totalPreferred[axis] = totalPreferred;
            this.totalFlexible[axis] = totalFlexible;
        }

        // 0 for left/top, 0.5 for centre, 1 for right/bottom.
        protected float GetAlignmentOnAxis(int axis)
        {
            int a = (int)m_ChildAlignment;
            return axis == 0 ? (a % 3) * 0.5f : (a / 3) * 0.5f;
        }

        // Where a block needing requiredSpaceWithoutPadding starts, after padding and alignment.
        protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
        {
            float required = requiredSpaceWithoutPadding + (axis == 0 ? m_Padding.horizontal : m_Padding.vertical);
            float surplus = rectTransform.rect.size[axis] - required;
            return (axis == 0 ? m_Padding.left : m_Padding.top) + surplus * GetAlignmentOnAxis(axis);
        }

        // Places the child pos units from the left (axis 0) or top (axis 1) edge, keeping its size.
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos)
        {
            if (rect != null)
            {
                rect.SetInsetAndSizeFromParentEdge(axis == 0 ? RectTransform.Edge.Left : RectTransform.Edge.Top, pos, rect.sizeDelta[axis]);
            }
        }

        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
        {
            if (rect != null)
            {
                rect.SetInsetAndSizeFromParentEdge(axis == 0 ? RectTransform.Edge.Left : RectTransform.Edge.Top, pos, size);
            }
        }

        protected void SetProperty<T>(ref T currentValue, T newValue)
        {
            if (EqualityComparer<T>.Default.Equals(currentValue, newValue))
            {
                return;
            }
            currentValue = newValue;
            SetDirty();
        }

        /// <summary>
        /// Only sets the flag, whereas Unity's LayoutGroup.SetDirty also marks its rect for rebuild
        /// through LayoutRebuilder.
        /// </summary>
        protected void SetDirty() => dirty = true;

        protected override void OnEnable()
        {
            UISystem.layoutGroups.Add(this);
            SetDirty();
        }

        protected override void OnDisable()
        {
            UISystem.layoutGroups.Remove(this);
            LayoutRebuilder.MarkLayoutForRebuild(transform.parent as RectTransform);
        }

        /// <summary>
        /// Dirties on any size change, whereas Unity's LayoutGroup does so only when it is a root
        /// layout group, one whose parent has no layout group.
        /// </summary>
        protected internal override void OnRectTransformDimensionsChange() => SetDirty();
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;
        [SerializeField] protected bool m_ChildForceExpandWidth = true;
        [SerializeField] protected bool m_ChildForceExpandHeight = true;
        [SerializeField] protected bool m_ChildControlWidth = true;
        [SerializeField] protected bool m_ChildControlHeight = true;

        public float spacing { get => m_Spacing; set => SetProperty(ref m_Spacing, value); }
        public bool childForceExpandWidth { get => m_ChildForceExpandWidth; set => SetProperty(ref m_ChildForceExpandWidth, value); }
        public bool childForceExpandHeight { get => m_ChildForceExpandHeight; set => SetProperty(ref m_ChildForceExpandHeight, value); }
        public bool childControlHeight { get => m_ChildControlHeight; set => SetProperty(ref m_ChildControlHeight, value); }

        // Min, preferred and flexible size of one child on an axis: its own size when not controlled.
        void ChildSizes(RectTransform child, int axis, bool control, bool forceExpand, out float min, out float preferred, out float flexible)
        {
            if (control)
            {
                min = LayoutUtility.GetMinSize(child, axis);
                preferred = LayoutUtility.GetPreferredSize(child, axis);
                flexible = LayoutUtility.GetFlexibleSize(child, axis);
            }
            else
            {
                min = preferred = child.sizeDelta[axis];
                flexible = 0f;
            }
            if (forceExpand)
            {
                flexible = Mathf.Max(flexible, 1f);
            }
        }

        // Across the stacking axis the largest child (plus padding) decides.
        protected void CalcAlongAxis(int axis)
        {
            // Only the across-axis case exists here: Unity's CalcAlongAxis also takes an
            // isVertical flag and, along the stacking axis, sums the children's sizes plus
            // spacing, which this stub never does.
            float pad = axis == 0 ? m_Padding.horizontal : m_Padding.vertical;
            bool control = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            bool expand = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
            float min = pad, preferred = pad, flexible = 0f;
            for (int i = 0; i < rectChildren.Count; i++)
            {
                ChildSizes(rectChildren[i], axis, control, expand, out float cMin, out float cPref, out float cFlex);
                min = Mathf.Max(min, cMin + pad);
                preferred = Mathf.Max(preferred, cPref + pad);
                flexible = Mathf.Max(flexible, cFlex);
            }
            SetLayoutInputForAxis(min, Mathf.Max(min, preferred), flexible, axis);
        }

        // Across the stacking axis each child fills the inner space up to its preferred size (all of
        // it when flexible).
        protected void SetChildrenAlongAxis(int axis)
        {
            // As in CalcAlongAxis, only Unity's across-axis placement is done; Unity's along-axis
            // distribution of spacing and flexible space is absent.
            float size = rectTransform.rect.size[axis];
            float pad = axis == 0 ? m_Padding.horizontal : m_Padding.vertical;
            bool control = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            bool expand = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
            float align = GetAlignmentOnAxis(axis);
            float inner = size - pad;
            foreach (var child in rectChildren)
            {
                ChildSizes(child, axis, control, expand, out float cMin, out float cPref, out float cFlex);
                float space = Mathf.Clamp(inner, cMin, cFlex > 0f ? size : cPref);
                float start = GetStartOffset(axis, space);
                if (control)
                {
                    SetChildAlongAxis(child, axis, start, space);
                }
                else
                {
                    SetChildAlongAxis(child, axis, start + (space - child.sizeDelta[axis]) * align);
                }
            }
        }
    }

    /// <summary>
    /// Abstract here with no vertical pass, unlike Unity's VerticalLayoutGroup, a concrete
    /// component that stacks its children top to bottom using spacing.
    /// </summary>
    public abstract class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            CalcAlongAxis(0);
        }

        public override void SetLayoutHorizontal() => SetChildrenAlongAxis(0);
    }

    public static class LayoutUtility
    {
        public static float GetMinSize(RectTransform rect, int axis) =>
            GetLayoutProperty(rect, e => axis == 0 ? e.minWidth : e.minHeight, 0f);

        public static float GetPreferredSize(RectTransform rect, int axis) =>
            Mathf.Max(GetMinSize(rect, axis), GetLayoutProperty(rect, e => axis == 0 ? e.preferredWidth : e.preferredHeight, 0f));

        public static float GetFlexibleSize(RectTransform rect, int axis) =>
            GetLayoutProperty(rect, e => axis == 0 ? e.flexibleWidth : e.flexibleHeight, 0f);

        // Of the enabled layout elements on the object, the highest priority that sets the value
        // (not negative) wins; equal priorities take the largest value.
        public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue)
        {
            if (rect == null)
            {
                return 0f;
            }
            float result = defaultValue;
            int priority = int.MinValue;
            foreach (var c in rect.GetComponents<Component>())
            {
                if (!(c is ILayoutElement e) || (c is Behaviour b && !b.isActiveAndEnabled))
                {
                    continue;
                }
                float v = property(e);
                if (v < 0f)
                {
                    continue;
                }
                if (e.layoutPriority > priority)
                {
                    priority = e.layoutPriority;
                    result = v;
                }
                else if (e.layoutPriority == priority && v > result)
                {
                    result = v;
                }
            }
            return result;
        }
    }

    public static class LayoutRebuilder
    {
        // Runs every active layout group in the rect's hierarchy: inputs children first, placement
        // parents first, horizontal before vertical.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null || !layoutRoot.gameObject.activeInHierarchy)
            {
                return;
            }
            // Only LayoutGroup components are run; Unity also calls the layout input methods of
            // every ILayoutElement and drives other ILayoutController components such as
            // ContentSizeFitter.
            var groups = new List<LayoutGroup>();
            foreach (var g in layoutRoot.GetComponentsInChildren<LayoutGroup>())
            {
                if (g.enabled)
                {
                    groups.Add(g);
                }
            }
            for (int i = groups.Count - 1; i >= 0; i--)
            {
                groups[i].CalculateLayoutInputHorizontal();
            }
            groups.ForEach(g => g.SetLayoutHorizontal());
            for (int i = groups.Count - 1; i >= 0; i--)
            {
                groups[i].CalculateLayoutInputVertical();
            }
            groups.ForEach(g => g.SetLayoutVertical());
            foreach (var g in groups)
            {
                g.dirty = false;
                g.lastChildren = LayoutGroup.ActiveChildren(g.transform);
            }
        }

        // Marks the groups on the rect and on its parent (the one that places it) for the end of frame.
        public static void MarkLayoutForRebuild(RectTransform rect)
        {
            // Marks one level up only, whereas Unity climbs through every parent holding a valid
            // layout group to the topmost one and queues that root for the canvas layout pass.
            if (rect != null)
            {
                Mark(rect);
                Mark(rect.parent);
            }
        }

        static void Mark(Transform t)
        {
            if (t != null)
            {
                foreach (var g in t.gameObject.GetComponents<LayoutGroup>())
                {
                    g.dirty = true;
                }
            }
        }
    }
}
