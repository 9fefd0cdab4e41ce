// Stand-in for Unity's UI (UnityEngine.UI: Graphic, Text, Image, Selectable, Button, Toggle, Scrollbar, ScrollRect,
// GridLayoutGroup, Shadow, Outline; CanvasGroup; UnityEngine.Events' UnityEvent): nothing is drawn or laid out.
// Graphics keep their text, colour, sprite and fill; selectables take select/submit/move events from the EventSystem
// (Button invokes onClick, Toggle flips isOn, a move goes to the selectable its navigation names).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) { calls.Add(call); }
        public void RemoveListener(UnityAction call) { calls.Remove(call); }
        public void RemoveAllListeners() { calls.Clear(); }
        public void Invoke() { foreach (UnityAction c in calls.ToArray()) c(); }
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { calls.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { calls.Remove(call); }
        public void RemoveAllListeners() { calls.Clear(); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> c in calls.ToArray()) c(arg0); }
    }
}

namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        // The fade only changes the drawn alpha: nothing is drawn here.
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { }
    }

    public class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        string t = "";
        public string text { get { return t; } set { t = value ?? ""; } }
        public Font font;
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode;
        public Selectable selectOnUp, selectOnDown, selectOnLeft, selectOnRight;
        public static Navigation defaultNavigation { get { return new Navigation { mode = Mode.Automatic }; } }
    }

    public class Selectable : UIBehaviour, IMoveHandler, ISelectHandler, IDeselectHandler
    {
        static readonly List<Selectable> all = new List<Selectable>();
        public bool interactable = true;
        public Navigation navigation = Navigation.defaultNavigation;

        protected virtual void OnEnable() { all.Add(this); }
        protected virtual void OnDisable() { all.Remove(this); }

        /// <summary>
        /// Only the interactable field is read here, whereas Unity's Selectable also returns false
        /// when a parent CanvasGroup disallows interaction, so a CanvasGroup never blocks submits
        /// or navigation in this stub.
        /// </summary>
        public virtual bool IsInteractable() { return interactable; }
        // Selection only changes how a selectable is drawn.
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }

        public virtual void OnMove(AxisEventData eventData)
        {
            Selectable next = null;
            switch (eventData.moveDir)
            {
                case MoveDirection.Up: next = Find(navigation.selectOnUp, Vector3.up, Navigation.Mode.Vertical); break;
                case MoveDirection.Down: next = Find(navigation.selectOnDown, Vector3.down, Navigation.Mode.Vertical); break;
                case MoveDirection.Left: next = Find(navigation.selectOnLeft, Vector3.left, Navigation.Mode.Horizontal); break;
                case MoveDirection.Right: next = Find(navigation.selectOnRight, Vector3.right, Navigation.Mode.Horizontal); break;
            }
            if (next != null && next.IsActive())
            {
                eventData.selectedObject = next.gameObject;
                eventData.Use();
            }
        }

        Selectable Find(Selectable explicitTarget, Vector3 dir, Navigation.Mode axis)
        {
            if (navigation.mode == Navigation.Mode.Explicit) return explicitTarget;
            if (navigation.mode != Navigation.Mode.Automatic && navigation.mode != axis) return null;
            // The nearest interactable selectable ahead (by positions), scored as Unity's: dot / distance².
            dir = transform.rotation * dir;
            Vector3 pos = transform.position;
            float best = float.NegativeInfinity;
            Selectable found = null;
            foreach (Selectable s in all)
            {
                if (s == this || s == null || !s.IsInteractable() || s.navigation.mode == Navigation.Mode.None) continue;
                Vector3 v = s.transform.position - pos;
                float dot = Vector3.Dot(dir, v);
                if (dot <= 0) continue;
                float score = dot / v.sqrMagnitude;
                if (score > best) { best = score; found = s; }
            }
            return found;
        }
    }

    public class Button : Selectable, ISubmitHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        public virtual void OnSubmit(BaseEventData eventData) { if (IsActive() && IsInteractable()) onClick.Invoke(); }
    }

    public class Toggle : Selectable, ISubmitHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        bool on;
        public bool isOn { get { return on; } set { if (on == value) return; on = value; onValueChanged.Invoke(on); } }
        public virtual void OnSubmit(BaseEventData eventData) { if (IsActive() && IsInteractable()) isOn = !isOn; }
    }

    public class Scrollbar : Selectable
    {
        float v;
        /// <summary>
        /// The value is clamped to 0..1, but no change event is raised here, unlike Unity's
        /// Scrollbar, which invokes its onValueChanged event when the value changes.
        /// </summary>
        public float value { get { return v; } set { v = Mathf.Clamp01(value); } }
    }

    // No layout is done: the scroll position is kept (0 bottom, 1 top) and shown by the vertical scrollbar.
    public class ScrollRect : UIBehaviour
    {
        public RectTransform content, viewport;
        public Scrollbar verticalScrollbar;
        float vertical = 1f;
        public float verticalNormalizedPosition
        {
            get { return vertical; }
            set { vertical = Mathf.Clamp01(value); if (verticalScrollbar != null) verticalScrollbar.value = vertical; }
        }
    }

    public abstract class LayoutGroup : UIBehaviour { }

    public class GridLayoutGroup : LayoutGroup { }

    public class Shadow : UIBehaviour
    {
        public Color effectColor = new Color(0f, 0f, 0f, 0.5f);
    }

    public class Outline : Shadow { }
}
