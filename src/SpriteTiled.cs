/*
 * Sends tiling data for a sprite to its material through a property block each time SetShaderData
 * runs. _SizeData holds the inverse of the object's scale plus a pivot-based offset for the
 * partial tile, and _UvData holds the sprite's sub-rectangle in its atlas. The UV rectangle is
 * computed once in Start, while the size data is refreshed every frame in the editor or when
 * constantUpdate is set.
 */
using UnityEngine;

namespace Brinonor.OilHunt2
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(SpriteRenderer))]
    public class SpriteTiled : MonoBehaviour
    {
        [SerializeField]
        protected SpriteRenderer sprite;

        [SerializeField]
        protected bool constantUpdate;

        Vector2 uvMin;
        Vector2 uvMax;

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor, and this fills in
        /// the renderer reference.
        /// </summary>
        void Reset()
        {
            sprite = GetComponent<SpriteRenderer>();
        }

        void Start()
        {
            CalculateUvMinMax();
            SetShaderData();
        }

        void Update()
        {
            if (constantUpdate || Application.isEditor)
            {
                SetShaderData();
            }
        }

        private void CalculateUvMinMax()
        {
            var s = sprite.sprite;
            uvMin = Vector2.zero;
            uvMax = Vector2.one;
            // A packed sprite occupies part of an atlas, so its UV bounds become the min and max
            // over the first four UV entries. In edit mode, or for an unpacked sprite, the full
            // 0..1 range is used.
            if (s.packed && Application.isPlaying)
            {
                uvMin = new Vector2(
                    Mathf.Min(s.uv[0].x, s.uv[1].x, s.uv[2].x, s.uv[3].x),
                    Mathf.Min(s.uv[0].y, s.uv[1].y, s.uv[2].y, s.uv[3].y)
                    );

                uvMax = new Vector2(
                    Mathf.Max(s.uv[0].x, s.uv[1].x, s.uv[2].x, s.uv[3].x),
                    Mathf.Max(s.uv[0].y, s.uv[1].y, s.uv[2].y, s.uv[3].y)
                    );
            }
        }

        [ContextMenu("Update Data")]
        protected void SetShaderData()
        {
            var s = sprite.sprite;

            // Calcualte the sprite pixels per unit relative to world scale
            var bounds = s.bounds;
            // With bounds of 1x1 and a scale of (3, 2), wSize is (3, 2) and the rect size below
            // comes out as (1/3, 1/2).
            var wSize = bounds.size;
            var wScale = transform.localScale;
            wSize.x *= wScale.x;
            wSize.y *= wScale.y;

            // Calculate the remainders of tiling
            var rect = new Rect(0, 0, bounds.size.x / wSize.x, bounds.size.y / wSize.y);

            // Calculate sprite pixel in world space
            var pps = (Vector2) (bounds.size * s.pixelsPerUnit);

            // Calculate UV offsets
            var offset = new Vector2(s.pivot.x / pps.x, s.pivot.y / pps.y);
            offset *= -1;

            // This is the fraction of a tile left over, for example 2.5 % 1 = 0.5. It is then
            // scaled by the negated pivot fraction: for a sprite 100 pixels wide with pivot x of
            // 50, that gives 0.5 * -0.5 = -0.25.
            rect.x = wSize.x % bounds.size.x / bounds.size.x;
            rect.y = wSize.y % bounds.size.y / bounds.size.y;

            rect.x *= offset.x;
            rect.y *= offset.y;
            
            Vector4 sizeData = new Vector4(rect.width, rect.height, rect.x, rect.y);
            Vector4 uvData = new Vector4(uvMin.x, uvMin.y, uvMax.x, uvMax.y);

            var props = new MaterialPropertyBlock();
            // Reads the existing block first so properties already set on the renderer are kept.
            sprite.GetPropertyBlock(props);

            props.SetVector("_SizeData", sizeData);
            props.SetVector("_UvData", uvData);

            sprite.SetPropertyBlock(props);
        }
    }
}
