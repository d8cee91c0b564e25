// Working replacement for UniRx: UniRx.Triggers pointer down/up observables, fed by a trigger
// component that the UI tap dispatch calls through IPointerDownHandler/IPointerUpHandler.
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UniRx.Triggers
{
    /// <summary>
    /// Relays pointer down and up events from one added component to lazily created subjects and
    /// completes them when the component is destroyed. A null component or object gets an already
    /// completed observable.
    /// </summary>
    public class ObservablePointerTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        Subject<PointerEventData> down;
        Subject<PointerEventData> up;

        void IPointerDownHandler.OnPointerDown(PointerEventData eventData) => down?.OnNext(eventData);

        void IPointerUpHandler.OnPointerUp(PointerEventData eventData) => up?.OnNext(eventData);

        internal IObservable<PointerEventData> Down => down ??= new Subject<PointerEventData>();

        internal IObservable<PointerEventData> Up => up ??= new Subject<PointerEventData>();

        void OnDestroy()
        {
            down?.OnCompleted();
            up?.OnCompleted();
        }
    }

    public static class ObservableTriggerExtensions
    {
        public static IObservable<PointerEventData> OnPointerDownAsObservable(this Component component) =>
            Trigger(component)?.Down ?? Completed();

        public static IObservable<PointerEventData> OnPointerUpAsObservable(this Component component) =>
            Trigger(component)?.Up ?? Completed();

        static ObservablePointerTrigger Trigger(Component component)
        {
            if (component == null || component.gameObject == null)
            {
                return null;
            }
            var trigger = component.GetComponent<ObservablePointerTrigger>();
            return trigger != null ? trigger : component.gameObject.AddComponent<ObservablePointerTrigger>();
        }

        static IObservable<PointerEventData> Completed()
        {
            var subject = new Subject<PointerEventData>();
            subject.OnCompleted();
            return subject;
        }
    }
}
