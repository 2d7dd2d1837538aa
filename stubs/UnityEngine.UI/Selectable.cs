// Stands in for UnityEngine.UI.Selectable, Navigation, Button, Toggle and ToggleGroup: interactable state (with the
// parent CanvasGroups), selection through the EventSystem, move navigation, Button.onClick on click/submit, Toggle
// state kept one-on in a ToggleGroup.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

        public Mode mode { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }

        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }

    public class Selectable : UIBehaviour, IMoveHandler
    {
        public bool interactable { get; set; } = true;
        public Navigation navigation { get; set; } = Navigation.defaultNavigation;

        // Not interactable when switched off or when a CanvasGroup on it or above it is not interactable.
        public virtual bool IsInteractable()
        {
            if (!interactable) return false;
            // Every CanvasGroup above counts in this stub, while Unity stops at a group with
            // ignoreParentGroups set.
            foreach (CanvasGroup group in GetComponentsInParent<CanvasGroup>(true))
                if (!group.interactable) return false;
            return true;
        }

        public virtual void Select()
        {
            EventSystem system = EventSystem.current;
            if (system == null || system.alreadySelecting) return;
            system.SetSelectedGameObject(gameObject);
        }

        public virtual void OnMove(AxisEventData eventData)
        {
            Selectable next = null;
            switch (eventData.moveDir)
            {
                case MoveDirection.Up: next = Find(Navigation.Mode.Vertical, navigation.selectOnUp, Vector3.up); break;
                case MoveDirection.Down: next = Find(Navigation.Mode.Vertical, navigation.selectOnDown, Vector3.down); break;
                case MoveDirection.Left: next = Find(Navigation.Mode.Horizontal, navigation.selectOnLeft, Vector3.left); break;
                case MoveDirection.Right: next = Find(Navigation.Mode.Horizontal, navigation.selectOnRight, Vector3.right); break;
            }
            if (next != null && next.IsActive()) eventData.selectedObject = next.gameObject;
        }

        // Explicit navigation takes the set neighbour; automatic navigation takes the nearest interactable selectable
        // lying in that direction.
        Selectable Find(Navigation.Mode axis, Selectable explicitTarget, Vector3 direction)
        {
            Navigation.Mode mode = navigation.mode;
            if (mode == Navigation.Mode.Explicit) return explicitTarget;
            if ((mode & axis) == 0) return null;
            Vector3 origin = transform.position;
            Selectable best = null;
            float bestScore = 0f;
            foreach (Selectable other in FindObjectsOfType<Selectable>())
            {
                if (other == this || !other.IsInteractable() || other.navigation.mode == Navigation.Mode.None) continue;
                Vector3 offset = other.transform.position - origin;
                float along = Vector3.Dot(direction, offset);
                if (along <= 0f) continue;
                float score = along / offset.sqrMagnitude;
                if (score > bestScore) { bestScore = score; best = other; }
            }
            return best;
        }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

        void Press()
        {
            if (IsActive() && IsInteractable()) onClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) Press();
        }

        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();
        bool on;
        ToggleGroup toggleGroup;

        // A toggle takes part in its group while it is enabled.
        public ToggleGroup group
        {
            get { return toggleGroup; }
            set
            {
                Leave();
                toggleGroup = value;
                if (isActiveAndEnabled) Join();
            }
        }

        public bool isOn { get { return on; } set { Set(value, true); } }

        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        protected virtual void OnEnable() => Join();
        protected virtual void OnDisable() => Leave();

        void Join()
        {
            if (toggleGroup == null || toggleGroup.toggles.Contains(this)) return;
            toggleGroup.toggles.Add(this);
            if (on) toggleGroup.TurnOthersOff(this, true);
        }

        void Leave()
        {
            if (toggleGroup != null) toggleGroup.toggles.Remove(this);
        }

        void Set(bool value, bool notify)
        {
            if (on == value) return;
            bool grouped = toggleGroup != null && toggleGroup.toggles.Contains(this);
            // The last toggle on in a group that does not allow switching off stays on.
            if (!value && grouped && !toggleGroup.allowSwitchOff && !toggleGroup.AnyOtherOn(this)) return;
            on = value;
            if (value && grouped) toggleGroup.TurnOthersOff(this, notify);
            if (notify) onValueChanged.Invoke(value);
        }

        void Flip()
        {
            if (IsActive() && IsInteractable()) isOn = !isOn;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) Flip();
        }

        public virtual void OnSubmit(BaseEventData eventData) => Flip();
    }

    public class ToggleGroup : UIBehaviour
    {
        internal readonly List<Toggle> toggles = new List<Toggle>();

        public bool allowSwitchOff { get; set; }

        internal bool AnyOtherOn(Toggle toggle) => toggles.Exists(t => t != toggle && t.isOn);

        internal void TurnOthersOff(Toggle toggle, bool notify)
        {
            foreach (Toggle other in toggles.ToArray())
                if (other != toggle)
                {
                    if (notify) other.isOn = false;
                    else other.SetIsOnWithoutNotify(false);
                }
        }
    }
}
