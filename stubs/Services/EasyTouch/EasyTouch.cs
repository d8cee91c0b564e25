// Plain stand-in for EasyTouch (HedgehogTeam.EasyTouch), the touch gesture input: its static
// gesture events are raised by the host through TouchHost, not read from the device.
using UnityEngine;

namespace HedgehogTeam.EasyTouch
{
    public class Gesture
    {
        public Vector2 position;
        public GameObject pickedUIElement;
    }

    public class EasyTouch
    {
        public delegate void TouchStartHandler(Gesture gesture);
        public delegate void UIElementTouchUpHandler(Gesture gesture);

        public static event TouchStartHandler On_TouchStart;
        public static event UIElementTouchUpHandler On_UIElementTouchUp;

        static EasyTouch()
        {
            EngineHost.ResetHook += () =>
            {
                On_TouchStart = null;
                On_UIElementTouchUp = null;
            };
        }

        internal static void RaiseTouchStart(Gesture gesture) => On_TouchStart?.Invoke(gesture);

        internal static void RaiseUIElementTouchUp(Gesture gesture) => On_UIElementTouchUp?.Invoke(gesture);
    }

    // Host side of the EasyTouch stand-in (not part of the real library): raises the gesture
    // events for a finger going down at a screen position, or lifted over a UI element.
    public static class TouchHost
    {
        public static void TouchStart(Vector2 screenPosition)
        {
            EasyTouch.RaiseTouchStart(new Gesture { position = screenPosition });
        }

        public static void UIElementTouchUp(GameObject element)
        {
            EasyTouch.RaiseUIElementTouchUp(new Gesture
            {
                pickedUIElement = element,
                position = element != null ? (Vector2)element.transform.position : Vector2.zero
            });
        }
    }
}
