using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;


namespace Brinonor.OilHunt2 {
  public class UIBackButton : MonoBehaviour {
    /// <summary>
    /// Shared across all back buttons; the most recently enabled one is on top and alone reacts to
    /// Escape.
    /// </summary>
    private static readonly List<UIBackButton> stack = new List<UIBackButton>();
    private static int handledFrame = -1;
    Button target;
    [SerializeField] protected UnityEvent action;

    // Use this for initialization
    void Start () {
      target = GetComponent<Button>();
    }

    private void OnEnable()
    {
      stack.Add(this);
    }

    private void OnDisable()
    {
      stack.Remove(this);
    }
    protected void Execute() {
      if(action != null) action.Invoke();
      if(target != null) target.onClick.Invoke();
    }
    // Update is called once per frame
    void Update () {
      // Only the top of the stack runs, and only once a frame, so one key press triggers a single
      // button.
      if(Input.GetKeyDown(KeyCode.Escape) && stack.Count > 0 && stack[stack.Count - 1] == this && handledFrame != Time.frameCount) {
        handledFrame = Time.frameCount;
        Execute();
      }
    }
  }
}
