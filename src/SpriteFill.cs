using UnityEngine;

namespace Brinonor.OilHunt2
{
    /// <summary>
    /// A sprite drawn filled from the bottom up to FillAmount, through its shader's _Fill value.
    /// </summary>
    public class SpriteFill : MonoBehaviour
    {
        [SerializeField]
        protected SpriteRenderer sprite;
        [SerializeField]
        [Range(0f, 1f)]
        protected float fillAmount = 1f;

        public float FillAmount
        {
            get
            {
                return fillAmount;
            }
            set
            {
                fillAmount = Mathf.Clamp01(value);
                var props = new MaterialPropertyBlock();
                sprite.GetPropertyBlock(props);
                props.SetFloat("_Fill", fillAmount);
                sprite.SetPropertyBlock(props);
            }
        }

        void Start()
        {
            FillAmount = fillAmount;
        }
    }
}
