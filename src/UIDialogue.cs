/*
 * Places a speech bubble and tail over a canvas point given in viewport coordinates. Setup records
 * the bubble's horizontal offsets and tail height; SetDialogue measures the text at canvas width
 * minus 200 and stores the canvas size that SetPosition scales with, so SetDialogue must run
 * first.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Brinonor.OilHunt2 {
  public class UIDialogue : UIPanel
  {
    [SerializeField]protected Canvas canvas;
    [SerializeField]protected TextMeshProUGUI labelDialogue;
    [SerializeField]protected RectTransform tBubble;
    [SerializeField]protected RectTransform tTail;
    [SerializeField]protected RectTransform tTailShadow;
    [SerializeField]protected Vector2 shadowOffset;
    [SerializeField]protected float labelYOffset = 80;
    [SerializeField]protected float labelYMin = 80;
    Vector2 xOffsets;
    Vector2 canvasSize;
    float tailHeight;
    float textHeight;
    public GameObject GO { get; protected set; }
    public string Text { get { return labelDialogue.text; } }
    protected override void Setup() {
      GO = gameObject;
      xOffsets = new Vector2(tBubble.offsetMin.x, tBubble.offsetMax.x);
      tailHeight = tTail.sizeDelta.y;
      base.Setup();
    }
    public void SetDialogue(string text, Vector2 viewportPos) {
      canvasSize = canvas.GetComponent<RectTransform>().sizeDelta;
      Vector2 targetSize = labelDialogue.GetPreferredValues(text, canvasSize.x - 200, 0);

      textHeight = targetSize.y;
      labelDialogue.text = text;

      SetPosition(viewportPos);
    }
    public void SetPosition(Vector2 viewportPos) {
      viewportPos.x *= canvasSize.x;
      viewportPos.y *= canvasSize.y;
      tTail.anchoredPosition = viewportPos;
      tTailShadow.anchoredPosition = viewportPos + shadowOffset;

      // Bubble bottom sits a tail height plus labelYMin above the tail, and its top adds text
      // height plus labelYOffset; e.g. tail y 300, tail 40, min 80, text 120, offset 80 gives 420
      // to 620.
      var minpos = new Vector2(xOffsets.x, viewportPos.y + tailHeight + labelYMin);
      var maxpos = new Vector2(xOffsets.y, minpos.y + textHeight + labelYOffset);
      tBubble.offsetMin = minpos;
      tBubble.offsetMax = maxpos;
    }
  }
}
