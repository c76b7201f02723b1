// Stand-in for the Unity engine (part 7: UnityEngine.EventSystems): UIBehaviour, EventSystem, BaseEventData,
// PointerEventData, RaycastResult and the pointer, drag and drop handler interfaces. The pointer itself is
// played by Engine (SetObjectsUnderPointer, PointerClick, DragAndDrop, ...).
// Written for this project from the callers in src/; not Unity's code.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> enabledSystems = new List<EventSystem>();

        // The first enabled EventSystem.
        public static EventSystem current
        {
            get => enabledSystems.Count > 0 ? enabledSystems[0] : null;
            // Any system given is put first, even one that is not enabled, and null is ignored.
            // Unity's setter only moves an already enabled system to the front and logs an error
            // for one it does not know.
            set { if (value is null) return; enabledSystems.Remove(value); enabledSystems.Insert(0, value); }
        }

        protected virtual void OnEnable() { if (!enabledSystems.Contains(this)) enabledSystems.Add(this); }
        protected virtual void OnDisable() => enabledSystems.Remove(this);

        // What is under the pointer, topmost first: the objects given to Engine.SetObjectsUnderPointer that are active.
        public void RaycastAll(PointerEventData eventDataPointer, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            int i = 0;
            foreach (GameObject go in Runtime.pointerObjects)
                if (Object.Alive(go) && go.activeInHierarchy)
                    raycastResults.Add(new RaycastResult { gameObject = go, index = i++, screenPosition = eventDataPointer.position });
        }

        internal static void ResetState() => enabledSystems.Clear();
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { currentEventSystem = eventSystem; }
        public EventSystem currentEventSystem { get; }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position { get; set; }
        public InputButton button { get; set; }
        public int clickCount { get; set; }
        public bool dragging { get; set; }
        public bool eligibleForClick { get; set; }
        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
    }

    public struct RaycastResult
    {
        GameObject go;
        public GameObject gameObject { get => go; set => go = value; }
        public int index;
        public Vector2 screenPosition;
        /// <summary>
        /// Only the object reference is checked, so a destroyed object still counts as valid. No
        /// raycaster module is involved. Unity's isValid also needs a module and an object that has
        /// not been destroyed.
        /// </summary>
        public bool isValid => go is not null;
    }

    // How Unity's EventSystem hands an event to a GameObject: every active, enabled component of it that
    // implements the handler interface (Execute), or the nearest such object from it upwards (ExecuteHierarchy).
    internal static class Dispatch
    {
        static List<T> Handlers<T>(GameObject go) where T : class
        {
            var list = new List<T>();
            if (!Object.Alive(go) || !go.activeInHierarchy) return list;
            foreach (Component c in go.components.ToArray())
                if (c is T h && (c is not Behaviour b || b.isActiveAndEnabled)) list.Add(h);
            return list;
        }

        internal static bool Execute<T>(GameObject go, Action<T> call) where T : class
        {
            List<T> handlers = Handlers<T>(go);
            foreach (T h in handlers)
                try { call(h); } catch (Exception ex) { Runtime.Record(ex); }
            return handlers.Count > 0;
        }

        internal static GameObject HandlerOf<T>(GameObject go) where T : class
        {
            for (Transform t = Object.Alive(go) ? go.transform : null; t is not null; t = t.parent)
                if (Handlers<T>(t.gameObject).Count > 0) return t.gameObject;
            return null;
        }

        internal static GameObject ExecuteHierarchy<T>(GameObject go, Action<T> call) where T : class
        {
            GameObject target = HandlerOf<T>(go);
            if (target is not null) Execute(target, call);
            return target;
        }
    }
}
