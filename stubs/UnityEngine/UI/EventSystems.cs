// Plain stand-in for Unity's UnityEngine.EventSystems: UIBehaviour, pointer handler interfaces and
// event data. There is no raycasting; the host's EngineHost.Tap delivers pointer events.
namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public virtual bool IsActive() => isActiveAndEnabled;

        // Called by RectTransform when its size, anchors or pivot change.
        protected internal virtual void OnRectTransformDimensionsChange()
        {
        }
    }

    public class PointerEventData
    {
        public enum InputButton { Left, Right, Middle }

        public InputButton button { get; set; }
    }
}
