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
    private static readonly Stack<UIBackButton> stack = new Stack<UIBackButton>();
    Button target;
    [SerializeField] protected UnityEvent action;

    // Use this for initialization
    void Start () {
      target = GetComponent<Button>();
    }

    private void OnEnable()
    {
      stack.Push(this);
    }

    private void OnDisable()
    {
      // Pops whatever is on top, so buttons are expected to disable in reverse order of enabling.
      stack.Pop();
    }
    protected void Execute() {
      if(action != null) action.Invoke();
      if(target != null) target.onClick.Invoke();
    }
    // Update is called once per frame
    void Update () {
      // Only the top of the stack runs, so one key press triggers a single button.
      if(Input.GetKeyDown(KeyCode.Escape) && stack.Count > 0 && stack.Peek() == this) Execute();
    }
  }
}
