using UnityEngine;
using UnityEngine.UI;

namespace Brinonor.OilHunt2
{
    /// <summary>
    /// UGUIのVerticalLayoutGroupを派生またはコピーして上方向に並ぶようにしたもの
    /// </summary>
    public class VerticalLayoutUpwards : VerticalLayoutGroup
    {
        /// <summary>
        /// Calculate the layout input along the vertical axis.
        /// </summary>
        public override void CalculateLayoutInputVertical()
        {
            CalcAlongAxisUpwards(1, true);
        }

        /// <summary>
        /// Generic method used by horizontal/vertical layout elements to calculate the min, preferred and flexible sizes along the axis.
        /// </summary>
        /// <param name="axis">The axis to calculate for. 0 is horizontal and 1 is vertical.</param>
        /// <param name="isVertical">True if the axis is vertical; otherwise, false if horizontal.</param>
        protected void CalcAlongAxisUpwards(int axis, bool isVertical)
        {
            float combinedPadding = (axis == 0 ? padding.horizontal : padding.vertical);
            bool controlSize = (axis == 0 ? m_ChildControlWidth : m_ChildControlHeight);
            bool childForceExpandSize = (axis == 0 ? childForceExpandWidth : childForceExpandHeight);

            float totalMin = combinedPadding;
            float totalPreferred = combinedPadding;
            float totalFlexible = 0;

            // Children are read last to first, matching the upward placement below; the sums are
            // the same in either order.
            for (int i = rectChildren.Count - 1; i > -1; i--)
            {
                RectTransform child = rectChildren[i];
                float min, preferred, flexible;
                GetChildrenSize(child, axis, controlSize, childForceExpandSize, out min, out preferred, out flexible);

                totalMin += min + spacing;
                totalPreferred += preferred + spacing;
                totalFlexible += flexible;
            }

            if (rectChildren.Count > 0)
            {
                // Spacing was added after every child, so one is taken back: three children of 40
                // with spacing 10 give 40*3 + 10*2 = 140 plus padding.
                totalMin -= spacing;
                totalPreferred -= spacing;
            }
            // Keeps preferred from falling below min, for example when spacing is negative.
            totalPreferred = Mathf.Max(totalMin, totalPreferred);
            SetLayoutInputForAxis(totalMin, totalPreferred, totalFlexible, axis);
        }

        /// <summary>
        /// Called by the layout system to set the vertical layout of the children.
        /// </summary>
        public override void SetLayoutVertical()
        {
            SetChildrenAlongAxisUpwards(1, true);
        }

        /// <summary>
        /// Method to size, position and set child layout elements properties along a given axis.
        /// </summary>
        /// <param name="axis">The axis to handle. 0 is horizontal and 1 is vertical.</param>
        /// <param name="isVertical">To axis is vertical or horizontal.</param>
        protected void SetChildrenAlongAxisUpwards(int axis, bool isVertical)
        {
            float size = rectTransform.rect.size[axis];
            bool controlSize = (axis == 0 ? m_ChildControlWidth : m_ChildControlHeight);
            bool childForceExpandSize = (axis == 0 ? childForceExpandWidth : childForceExpandHeight);
            float alignmentOnAxis = GetAlignmentOnAxis(axis);

            float startOffset = axis == 0 ? padding.left : padding.top;
            // Alignment only shifts the block when nothing flexes and the preferred size fits;
            // otherwise placement starts at the top or left padding.
            if (GetTotalFlexibleSize(axis) == 0 && GetTotalPreferredSize(axis) < size)
            {
                startOffset = GetStartOffset(axis, GetTotalPreferredSize(axis) - (axis == 0 ? padding.horizontal : padding.vertical));
            }

            float t = 0;
            // Guards the division when min and preferred totals are equal; t then stays 0 and
            // children get their min size.
            if (GetTotalMinSize(axis) != GetTotalPreferredSize(axis))
            {
                // t blends each child between min and preferred size: with min total 100,
                // preferred total 200 and 150 available, t = 0.5.
                t = Mathf.Clamp01((size - GetTotalMinSize(axis)) / (GetTotalPreferredSize(axis) - GetTotalMinSize(axis)));
            }

            float surplusHeight = 0;
            if (size > GetTotalPreferredSize(axis) && GetTotalFlexibleSize(axis) > 0)
            {
                // Space left beyond the preferred size per unit of flexibility: 60 spare across
                // flexible total 3 gives each unit 20.
                surplusHeight = (size - GetTotalPreferredSize(axis)) / GetTotalFlexibleSize(axis);
            }

            // Lay out the children in reverse order.
            for (var i = rectChildren.Count - 1; i >= 0; --i)
            {
                RectTransform child = rectChildren[i];
                float min, preferred, flexible;
                GetChildrenSize(child, axis, controlSize, childForceExpandSize, out min, out preferred, out flexible);

                float childSize = Mathf.Lerp(min, preferred, t);
                childSize += flexible * surplusHeight;

                if (controlSize)
                {
                    SetChildAlongAxis(child, axis, startOffset, childSize);
                }
                else
                {
                    // Without size control the child keeps its own size and is placed inside its
                    // cell by the alignment on this axis.
                    float offsetInCell = (childSize - child.sizeDelta[axis]) * alignmentOnAxis;

                    SetChildAlongAxis(child, axis, startOffset + offsetInCell);
                }

                startOffset += childSize + spacing;
            }
        }

        private void GetChildrenSize(RectTransform child, int axis, bool controlSize, bool childForceExpand, out float min, out float preferred, out float flexible)
        {
            // Without size control the child's own sizeDelta serves as both min and preferred, and
            // it never flexes.
            if (!controlSize)
            {
                min = child.sizeDelta[axis];
                preferred = min;
                flexible = 0;
            }
            else
            {
                min = LayoutUtility.GetMinSize(child, axis);
                preferred = LayoutUtility.GetPreferredSize(child, axis);
                flexible = LayoutUtility.GetFlexibleSize(child, axis);
            }

            if (childForceExpand)
            {
                // Force-expand gives each child a flexible weight of at least 1, so it takes a
                // share of surplus space.
                flexible = Mathf.Max(flexible, 1);
            }
        }
    }
}
