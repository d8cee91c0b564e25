/*
 * Lays out a vertical pipe from three sprites: the bottom at the root, a mid section stretched to
 * fill, and the top placed above it, so the total length matches Height. Because it also runs in
 * edit mode, the layout follows the inspector outside play. Setup caches the sprite sizes and must
 * succeed before any layout; SetHeight retries it. ExpandHeight grows the pipe toward a limit.
 * SetHoleSettings enables a hole sprite, which HoleUpdate stretches between a floor line and the
 * pipe's root while firing OnFloorHit once when the pipe comes within floorClearance of that
 * floor. The pipe also tweens an oil level value and fades all its sprites.
 */
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;

namespace Brinonor.OilHunt2
{
    [ExecuteInEditMode]
    public class OilPipe : MonoBehaviour
    {
        [SerializeField] protected SpriteRenderer spriteTop;
        [SerializeField] protected SpriteRenderer spriteMid;
        [SerializeField] protected SpriteRenderer spriteBottom;
        [SerializeField] protected SpriteRenderer spriteHole;

        /// <summary>
        /// Distance above holeFloor at which the pipe counts as having reached the floor.
        /// </summary>
        [SerializeField] protected float floorClearance;

        protected Transform strawT_Mid;
        protected Transform strawT_Top;
        protected Transform strawT_Bottom;
        protected Transform strawT_Hole;
        protected Transform strawT;

        protected Vector3 sizeMid;
        protected Vector3 sizeTop;
        protected Vector3 sizeBottom;
        protected Vector3 sizeHole;

        [Space]
        [SerializeField] protected float strawHeight = 1f;
        public float Height { get { return strawHeight; } set { SetHeight(value); } }

        /// <summary>
        /// Only stored here; nothing in this class reads OilCeiling or OilFloor.
        /// </summary>
        public float OilCeiling { get; set; }
        public float OilFloor { get; set; }
        /// <summary>
        /// Written only through the tween in AnimateOilHeight.
        /// </summary>
        public float OilHeight { get; protected set; }
        public Tween OilHeightAnim { get; protected set; }

        public UnityEvent OnFloorHit;

        [Header("Debug")]
        [SerializeField] protected OilCaveData debugCave;

        public SpriteRenderer HoleSprite { get { return spriteHole; } }

        /// <summary>
        /// World y of the floor line set by SetHoleSettings; the hole sprite is placed at this
        /// height.
        /// </summary>
        private float holeFloor;
        /// <summary>
        /// Latch that lets OnFloorHit fire once per SetHoleSettings call.
        /// </summary>
        private bool hitFloor;

        [ContextMenu("Check Pipe")]
        private void CheckPipe()
        {
            if (debugCave == null)
            {
                Debug.Log("No debug cave to check");
                return;
            }

            var fudge = GetFudgeVector(GameSettings.Instance.caves.pipeFudgeFactor);
            bool pipeInCave = debugCave.PositionInCave(transform.position, fudge);
            Debug.LogFormat("Pipe in cave: {0}", pipeInCave);
        }

        private void Start()
        {
            // Layout runs only when Setup finds the top, mid and bottom sprites.
            if (Setup()) HeightUpdate();
        }

        /// <summary>
        /// Caches transforms and sprite sizes and stacks mid on top of bottom. Returns false when
        /// top, mid or bottom is unassigned, and callers then skip the layout. SetHeight runs it
        /// until it succeeds.
        /// </summary>
        private bool Setup()
        {
            if (spriteTop == null || spriteBottom == null || spriteMid == null) return false;

            strawT = transform;
            strawT_Mid = spriteMid.transform;
            strawT_Top = spriteTop.transform;
            strawT_Bottom = spriteBottom.transform;
            strawT_Hole = spriteHole.transform;

            sizeMid = spriteMid.sprite.bounds.size;
            sizeTop = spriteTop.sprite.bounds.size;
            sizeBottom = spriteBottom.sprite.bounds.size;
            sizeHole = spriteHole.sprite.bounds.size;

            // Mid sits right on top of the bottom sprite and stays there; only the top moves in
            // SetHeight.
            strawT_Mid.localPosition = new Vector3(0, sizeBottom.y, 0);
            strawT_Hole.gameObject.SetActive(false);
            // The hole starts inactive and zero-high until SetHoleSettings and HoleUpdate give it
            // a size.
            spriteHole.size = new Vector2(sizeHole.x, 0);

            return true;
        }

        public Vector3 GetFudgeVector(float fudgeY)
        {
            // Before Setup has cached sizes, sizeBottom is still zero, so the width is read from
            // the sprite itself; for example, a bottom 2 units wide gives a fudgeX of 1.
            float fudgeX = sizeBottom.Equals(Vector3.zero) ? spriteBottom.sprite.bounds.size.x : sizeBottom.x;
            fudgeX *= 0.5f;

            return new Vector3(fudgeX, fudgeY);
        }

        public bool ExpandHeight(float speed, float maxHeight)
        {
            // Speed is in units per second. Example: strawHeight 3, speed 2, deltaTime 0.5 and
            // maxHeight 3.5 give 4, which is clamped to 3.5, so the call returns false.
            float heightMod = Time.deltaTime * speed;
            float newHeight = strawHeight + heightMod;
            newHeight = Mathf.Min(newHeight, maxHeight);
            Height = newHeight;
            // True while the pipe can still grow, false once it has reached maxHeight.
            return newHeight < maxHeight;
        }

        public void SetHoleSettings(float floorY)
        {
            // Shows the hole and re-arms the floor latch for a new floor line.
            strawT_Hole.gameObject.SetActive(true);
            holeFloor = floorY;
            hitFloor = false;
        }

        private void SetHeight(float height)
        {
            // The value is stored even if Setup fails, so a later successful layout uses it.
            strawHeight = height;
            if (strawT == null && !Setup()) return;

            // Example: height 5, top 1 and bottom 0.5 give a mid of 3.5 and put the top at y 4.
            float midScale = height - sizeTop.y - sizeBottom.y;
            strawT_Top.localPosition = new Vector3(0, sizeBottom.y + midScale, 0);

            Vector2 scale = new Vector2(sizeMid.x, midScale);
            // The stretch is carried by the mid sprite's drawn size, not by its transform scale.
            spriteMid.size = scale;
        }

        public Tween AnimateOilHeight(float oilLevel, float duration, AnimationCurve easeCurve)
        {
            // Tweens the OilHeight property from its current value; OnComplete clears
            // OilHeightAnim when the tween finishes.
            OilHeightAnim = DOTween.To(() => OilHeight, value => OilHeight = value, oilLevel, duration)
                .SetEase(easeCurve).SetAutoKill(true).OnComplete(() => OilHeightAnim = null);
            return OilHeightAnim;
        }

        public Sequence AnimateAlpha(float alpha, float duration, bool destroy = false)
        {
            // All four fades start at time 0 and run in parallel.
            Sequence seq = DOTween.Sequence()
                .Insert(0, spriteBottom.DOFade(alpha, duration))
                .Insert(0, spriteMid.DOFade(alpha, duration))
                .Insert(0, spriteTop.DOFade(alpha, duration))
                .Insert(0, spriteHole.DOFade(alpha, duration));
            if (destroy) seq.OnComplete(() => Destroy(gameObject));
            seq.Play();
            return seq;
        }

        public void HoleUpdate()
        {
            if (strawT_Hole == null) return;

            // The hole keeps the pipe's x and z and sits at the floor line.
            Vector3 holePos = strawT.position;
            holePos.y = holeFloor;
            // Example: a floor at -2 and the pipe at -5 give a height of 3; when the pipe is above
            // the floor, the negative result is replaced by zero on the next line.
            Vector2 holeScale = new Vector2(sizeHole.x, holeFloor - strawT.position.y);

            if (strawT.position.y > holeFloor) holeScale.y = 0;

            // The event fires only on the first call that finds the pipe within reach of the
            // floor.
            if (!hitFloor)
            {
                if (strawT.position.y <= holeFloor + floorClearance)
                {
                    hitFloor = true;
                    OnFloorHit.Invoke();
                }
            }

            strawT_Hole.position = holePos;
            spriteHole.size = holeScale;
        }

        private void Update()
        {
            // In the editor outside play mode, the layout is rebuilt on every Update so it follows
            // inspector edits.
            if (!Application.isPlaying) HeightUpdate();
        }

        [ContextMenu("Height Update")]
        private void HeightUpdate()
        {
            SetHeight(strawHeight);
        }
    }
}
