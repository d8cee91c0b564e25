// Plain stand-in for Unity's UI controls (UnityEngine.UI): Selectable, Button, Slider and InputField
// holding their values and raising their events; interactability honours CanvasGroups.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        [SerializeField] bool m_Interactable = true;

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }

        // Own flag and every CanvasGroup up the chain (until one ignores its parents).
        public virtual bool IsInteractable() => m_Interactable && CanvasGroup.All(transform, g => g.interactable);
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable())
            {
                return;
            }
            m_OnClick.Invoke();
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField] float m_MinValue;
        [SerializeField] float m_MaxValue = 1f;
        [SerializeField] protected float m_Value;
        [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

        public virtual float value { get => m_Value; set => Set(value); }
        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        // Clamps the input; the event is raised only when the stored value changes.
        protected virtual void Set(float input, bool sendCallback = true)
        {
            // Only clamps the value. Unity's Slider also rounds it when wholeNumbers is set and
            // moves its fill and handle rects; this stub has neither.
            float v = Mathf.Clamp(input, Math.Min(m_MinValue, m_MaxValue), Math.Max(m_MinValue, m_MaxValue));
            if (v == m_Value)
            {
                return;
            }
            m_Value = v;
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(v);
            }
        }
    }

    public class InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] protected Text m_TextComponent;
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public string text
        {
            get => m_Text;
            set
            {
                value ??= string.Empty;
                if (m_Text == value)
                {
                    return;
                }
                // Stores the string as given. Unity's InputField first applies its character limit
                // and content validation, so a string that is too long or invalid can come back
                // changed there but not here.
                m_Text = value;
                Show();
                m_OnValueChanged.Invoke(value);
            }
        }

        void Show()
        {
            if (m_TextComponent != null)
            {
                m_TextComponent.text = m_Text;
            }
        }
    }
}
