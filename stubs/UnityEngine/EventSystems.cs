// Stand-in for Unity's UnityEngine.EventSystems: the EventSystem's selection (deselect/select delivered to the
// handlers on the objects), its input module run each frame, the event data, the handler interfaces and ExecuteEvents.
// No pointer or raycasting: the game's UI is driven by a controller only.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public interface IEventSystemHandler { }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface ICancelHandler : IEventSystemHandler { void OnCancel(BaseEventData eventData); }
    public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }

    public enum MoveDirection { Left, Up, Right, Down, None }

    public class BaseEventData
    {
        readonly EventSystem system;
        public BaseEventData(EventSystem eventSystem) { system = eventSystem; }
        public bool used { get; private set; }
        public void Use() { used = true; }
        public BaseInputModule currentInputModule { get { return system == null ? null : system.currentInputModule; } }
        public GameObject selectedObject
        {
            get { return system == null ? null : system.currentSelectedGameObject; }
            set { if (system != null) system.SetSelectedGameObject(value, this); }
        }
    }

    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 moveVector;
        public MoveDirection moveDir;
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<ISelectHandler> selectHandler { get { return (h, d) => h.OnSelect(d); } }
        public static EventFunction<IDeselectHandler> deselectHandler { get { return (h, d) => h.OnDeselect(d); } }
        public static EventFunction<ISubmitHandler> submitHandler { get { return (h, d) => h.OnSubmit(d); } }
        public static EventFunction<ICancelHandler> cancelHandler { get { return (h, d) => h.OnCancel(d); } }
        public static EventFunction<IMoveHandler> moveHandler { get { return (h, d) => h.OnMove((AxisEventData)d); } }

        // Calls the handler on each active, enabled component of the target that has it; true if any had it.
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null || !target.activeInHierarchy) return false;
            bool any = false;
            foreach (Component c in target.GetComponents<Component>())
            {
                if (!(c is T) || c == null || (c is Behaviour && !((Behaviour)c).isActiveAndEnabled)) continue;
                any = true;
                try { functor((T)(object)c, eventData); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return any;
        }
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        public EventSystem eventSystem { get { return GetComponent<EventSystem>(); } }
        public abstract void Process();
        public virtual void ActivateModule() { }
        public virtual void DeactivateModule() { }
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        public static EventSystem current
        {
            get { return systems.Count > 0 ? systems[0] : null; }
            set { systems.Remove(value); systems.Insert(0, value); }
        }

        public GameObject firstSelectedGameObject;
        public bool sendNavigationEvents = true;
        GameObject selected;
        BaseInputModule module;
        public bool alreadySelecting { get; private set; }
        public GameObject currentSelectedGameObject { get { return selected; } }
        public BaseInputModule currentInputModule { get { return module; } }

        protected virtual void OnEnable() { systems.Add(this); }
        protected virtual void OnDisable()
        {
            if (module != null) { module.DeactivateModule(); module = null; }
            systems.Remove(this);
        }

        public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, new BaseEventData(this)); }
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (alreadySelecting) { Debug.LogError("Attempting to select " + selected + " while already selecting an object."); return; }
            alreadySelecting = true;
            try
            {
                if (selected == this.selected) return;
                ExecuteEvents.Execute(this.selected, pointer, ExecuteEvents.deselectHandler);
                this.selected = selected;
                ExecuteEvents.Execute(selected, pointer, ExecuteEvents.selectHandler);
            }
            finally { alreadySelecting = false; }
        }

        // Each frame the first enabled input module on this object (activated when it becomes the one) does its work.
        protected virtual void Update()
        {
            if (current != this) return;
            BaseInputModule m = null;
            // The first module whose IsActive is true is taken. Unity's EventSystem also asks each
            // module IsModuleSupported and ShouldActivateModule, and ticks every module with
            // UpdateModule each frame. This stub does none of that.
            foreach (BaseInputModule b in GetComponents<BaseInputModule>()) if (b.IsActive()) { m = b; break; }
            if (m != module)
            {
                if (module != null) module.DeactivateModule();
                module = m;
                if (m != null) m.ActivateModule();
            }
            if (module != null) module.Process();
        }
    }
}
