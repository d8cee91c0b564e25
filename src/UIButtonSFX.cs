/*
 * Plays the set MasterAudio sound group on each click of the Button on the same object; with no
 * Button it does nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DarkTonic.MasterAudio;

namespace Brinonor.OilHunt2 {
  public class UIButtonSFX : MonoBehaviour
  {
    // Use this for initialization
    void Start () {
      var button = GetComponent<Button>();
      if(button == null) return;
      button.onClick.AddListener(HandleOnClick);
    }
    private void HandleOnClick() {
      MasterAudio.PlaySound(sound);
    }
    [SerializeField]protected string sound = "UI_Button";
  }
}
