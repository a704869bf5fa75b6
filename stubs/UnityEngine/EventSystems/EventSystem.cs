// Stand-in for the Unity engine's event system (UnityEngine.EventSystems). RaycastAll lists the
// active graphics with raycastTarget whose world rect holds the point, topmost first, none under a
// CanvasGroup that blocks no raycasts. The host sends pointer input at a screen point: a click is
// down, up and click; a hold is down, frames, up; a drag is down, begin drag, drag and end drag.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    public class BaseEventData
    {
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem)
        {
        }

        public Vector2 position;

        /// <summary>
        /// The object that gets the drag events; clearing it in OnBeginDrag stops them.
        /// </summary>
        public GameObject pointerDrag;

        internal GameObject pointerPress;
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, e) => h.OnPointerClick((PointerEventData)e);
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, e) => h.OnPointerDown((PointerEventData)e);
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, e) => h.OnPointerUp((PointerEventData)e);
        internal static EventFunction<IBeginDragHandler> beginDragHandler { get; } = (h, e) => h.OnBeginDrag((PointerEventData)e);
        internal static EventFunction<IDragHandler> dragHandler { get; } = (h, e) => h.OnDrag((PointerEventData)e);
        internal static EventFunction<IEndDragHandler> endDragHandler { get; } = (h, e) => h.OnEndDrag((PointerEventData)e);

        /// <summary>
        /// Runs the handlers on target itself, not on its parents; an exception is kept.
        /// </summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            var handlers = Handlers<T>(target).ToList();

            foreach (var handler in handlers)
            {
                try
                {
                    functor(handler, eventData);
                }
                catch (Exception exception)
                {
                    EngineLoop.Keep(exception);
                }
            }

            return handlers.Count > 0;
        }

        /// <summary>
        /// The first object from root up through its parents that has a T handler.
        /// </summary>
        internal static GameObject GetEventHandler<T>(GameObject root)
        {
            for (var t = root?.transform; t != null; t = t.parent)
            {
                if (Handlers<T>(t.gameObject).Any())
                {
                    return t.gameObject;
                }
            }
            return null;
        }

        static IEnumerable<T> Handlers<T>(GameObject target)
        {
            if (target == null || !target.activeInHierarchy)
            {
                return Enumerable.Empty<T>();
            }
            return target.components.Where(c => !(c is Behaviour b) || b.enabled).OfType<T>();
        }
    }

    public class EventSystem : Behaviour
    {
        public static EventSystem current => FindObjectOfType<EventSystem>();

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            raycastResults.AddRange(Hits(EngineLoop.Roots(), eventData.position).Reverse().Select(g => new RaycastResult { gameObject = g }));
        }

        static IEnumerable<GameObject> Hits(IEnumerable<GameObject> objects, Vector2 point)
        {
            foreach (var gameObject in objects.Where(o => o.activeInHierarchy))
            {
                var group = gameObject.GetComponent<CanvasGroup>();
                if (group != null && !group.blocksRaycasts)
                {
                    continue;
                }

                if (gameObject.components.OfType<Graphic>().Any(g => g.enabled && g.raycastTarget && g.rectTransform.worldRect.Contains(point)))
                {
                    yield return gameObject;
                }

                foreach (var hit in Hits(gameObject.transform.children.Select(c => c.gameObject).ToList(), point))
                {
                    yield return hit;
                }
            }
        }

        // == Host input == \\

        /// <summary>
        /// Host: a tap at a screen point: down, up and click.
        /// </summary>
        public void Click(Vector2 position) => Release(Press(position), true);

        /// <summary>
        /// Host: down, frames for the given seconds, up; no click.
        /// </summary>
        public void Hold(Vector2 position, float seconds)
        {
            var eventData = Press(position);
            EngineLoop.Run(seconds);
            Release(eventData, false);
        }

        /// <summary>
        /// Host: down at from, begin drag, drag and end drag at to; no click.
        /// </summary>
        public void Drag(Vector2 from, Vector2 to)
        {
            var eventData = Press(from);

            if (eventData.pointerDrag == null)
            {
                return;
            }

            ExecuteEvents.Execute(eventData.pointerDrag, eventData, ExecuteEvents.beginDragHandler);
            eventData.position = to;
            Input.mousePosition = to;

            if (eventData.pointerDrag != null)
            {
                ExecuteEvents.Execute(eventData.pointerDrag, eventData, ExecuteEvents.dragHandler);
                ExecuteEvents.Execute(eventData.pointerDrag, eventData, ExecuteEvents.endDragHandler);
            }
        }

        GameObject HitAt(Vector2 position)
        {
            var results = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = position }, results);
            return results.Select(r => r.gameObject).FirstOrDefault();
        }

        PointerEventData Press(Vector2 position)
        {
            EngineLoop.Install();
            Input.mousePosition = position;
            var eventData = new PointerEventData(this) { position = position };
            var hit = HitAt(position);
            var downHandler = ExecuteEvents.GetEventHandler<IPointerDownHandler>(hit);

            if (downHandler != null)
            {
                ExecuteEvents.Execute(downHandler, eventData, ExecuteEvents.pointerDownHandler);
            }

            eventData.pointerPress = downHandler ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(hit);
            eventData.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(hit);
            return eventData;
        }

        void Release(PointerEventData eventData, bool click)
        {
            EngineLoop.Install();
            Input.mousePosition = eventData.position;
            ExecuteEvents.Execute(eventData.pointerPress, eventData, ExecuteEvents.pointerUpHandler);

            if (click && eventData.pointerPress != null && ExecuteEvents.GetEventHandler<IPointerClickHandler>(HitAt(eventData.position)) == eventData.pointerPress)
            {
                ExecuteEvents.Execute(eventData.pointerPress, eventData, ExecuteEvents.pointerClickHandler);
            }
        }
    }
}
