using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// Raises its own UnityEvents, then passes the same pointer event to the next object under the
/// pointer. This keeps this object from swallowing clicks meant for what lies beneath it.
/// </summary>
public class UIEventListener : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
{
    public UnityEvent OnPointerClickEvent = new UnityEvent();
    public UnityEvent OnPointerUpEvent = new UnityEvent();
    public UnityEvent OnPointerDownEvent = new UnityEvent();

    private GameObject nextTarget;
    
    public void OnPointerClick(PointerEventData eventData)
    {
        OnPointerClickEvent?.Invoke();
        PropagateEvent(eventData, ExecuteEvents.pointerClickHandler);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        OnPointerDownEvent?.Invoke();
        PropagateEvent(eventData, ExecuteEvents.pointerDownHandler);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        OnPointerUpEvent?.Invoke();
        PropagateEvent(eventData, ExecuteEvents.pointerUpHandler);
    }

    private void FindNextEventTarget(PointerEventData eventData)
    {
        var raycastResults = new System.Collections.Generic.List<RaycastResult>();
        EventSystem.current.RaycastAll(eventData, raycastResults);
        // RaycastAll returns hits sorted nearest first, so this picks the hit just below this
        // object, or the topmost hit when this object is no longer hit. It is null when nothing
        // else is under the pointer.
        nextTarget = raycastResults.Skip(raycastResults.FindIndex(r => r.gameObject == gameObject) + 1).Select(r => r.gameObject).FirstOrDefault();
    }

    private void PropagateEvent<T>(PointerEventData eventData, ExecuteEvents.EventFunction<T> eventFunction) where T : IEventSystemHandler
    {
        // The raycast is redone for every event because the pointer may have moved between down
        // and up.
        FindNextEventTarget(eventData);
        if(nextTarget == null)
            return;
        ExecuteEvents.Execute(nextTarget, eventData, eventFunction);
    }
}
