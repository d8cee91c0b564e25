using System.Collections.Generic;
using UnityEngine;
using UnityToolbag;

namespace Brinonor.OilHunt2
{
    /// <summary>
    /// Contains a level block for panning.  The block can go in any of the main or
    /// background panners.  Positions are set by the panning system, so the block should
    /// be positioned to 0, 0 in its prefab.  Used in the game as well as the level editor.
    /// </summary>
    public class LevelBlock : MonoBehaviour
    {
        [SerializeField]
        [Reorderable]
        protected List<Renderer> renderers;

        [Reorderable]
        [SerializeField]
        protected List<OilCaveData> oilCaves;

        [SerializeField]
        protected BoundsOverride boundOverride;

        [System.Serializable]
        protected struct BoundsOverride
        {
            /// <summary>
            /// When set, GetBounds returns these hand-set extents relative to the block origin
            /// instead of the renderer bounds.
            /// </summary>
            public bool overRide;
            public float height;
            public float left;
            public float right;
        }

        public Renderer[] Renderers
        {
            // Returns copies, so callers cannot alter the stored lists.
            get { return renderers.ToArray(); }
        }

        public OilCaveData[] OilCaves
        {
            get { return oilCaves.ToArray(); }
        }

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor, so the lists fill
        /// automatically.
        /// </summary>
        void Reset()
        {
            GetData();
        }

        /// <summary>
        /// Collect renderers to the level block list.
        /// </summary>
        [ContextMenu("Collect Data")]
        public void GetData()
        {
            renderers = new List<Renderer>(transform.GetComponentsInChildren<Renderer>());
            // Inactive caves are included as well; the renderer list leaves inactive objects out.
            oilCaves = new List<OilCaveData>(GetComponentsInChildren<OilCaveData>(true));
        }

        [ContextMenu("Get Bounds")]
        void CollectBoundsData()
        {
            GetData();
            // Forces real renderer bounds so the override is taken from geometry even while it is
            // active.
            var bounds = GetBounds(true);
            boundOverride.height = bounds.size.y;
            var origin = transform.position;
            boundOverride.left = bounds.min.x - origin.x;
            boundOverride.right = bounds.max.x - origin.x;
        }

        /// <summary>
        /// Check if all renderers are visible in the current frame.
        /// </summary>
        public bool IsVisible()
        {
            // An empty list counts as visible.
            bool visible = true;
            foreach (Renderer r in renderers)
            {
                visible &= r.isVisible;
                if (!visible)
                    break;
            }
            return visible;
        }

        /// <summary>
        /// Get the computed bounds of the level block.
        /// </summary>
        public Bounds GetBounds(bool force = false)
        {
            if (boundOverride.overRide && !force)
            {
                var origin = transform.position;
                // The override box has zero depth and starts at the origin's y.
                Bounds b = new Bounds();
                b.SetMinMax(
                    new Vector3(origin.x + boundOverride.left, origin.y, origin.z),
                    new Vector3(origin.x + boundOverride.right, origin.y + boundOverride.height, origin.z)
                    );
                return b;
            }

            // With no renderers the block is a zero-size box at its position.
            if (renderers.Count == 0)
                return new Bounds(transform.position, Vector3.zero);

            Bounds total = new Bounds();
            total.min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            total.max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            foreach (Renderer r in renderers)
            {
                // Destroyed or missing renderers are skipped; if all of them are null the inverted
                // extremes are returned.
                if (r == null)
                    continue;
                var bounds = r.bounds;
                total.SetMinMax(Vector3.Min(total.min, bounds.min), Vector3.Max(total.max, bounds.max));
            }

            return total;
        }

        /// <summary>
        /// Draw the override gizmos for the selected gameobject.
        /// </summary>
        void OnDrawGizmosSelected()
        {
            if (!boundOverride.overRide)
            {
                return;
            }

            var origin = transform.position;
            var left = origin;
            var right = origin;
            left.x += boundOverride.left;
            right.x += boundOverride.right;

            var old = Gizmos.color;
            Gizmos.color = Color.yellow;
            var leftTop = left + Vector3.up * boundOverride.height;
            var rightTop = right + Vector3.up * boundOverride.height;
            Gizmos.DrawLine(left, leftTop);
            Gizmos.DrawLine(right, rightTop);
            Gizmos.DrawLine(left, right);
            Gizmos.color = old;
        }
    }

}
