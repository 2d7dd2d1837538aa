// Stands in for UnityEngine.InputSystem.PlayerInput (the current control scheme and its change/device-lost events) and
// UnityEngine.InputSystem.UI.InputSystemUIInputModule (its move action moves the EventSystem selection, its submit action
// sends OnSubmit to the selected GameObject).
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem
{
    public class PlayerInput : MonoBehaviour
    {
        public string currentControlScheme { get; private set; }

        public event Action<PlayerInput> onControlsChanged;
        public event Action<PlayerInput> onDeviceLost;

        // Switching to another scheme raises onControlsChanged, as when the player picks up another device.
        public bool SwitchCurrentControlScheme(string controlScheme)
        {
            if (currentControlScheme == controlScheme) return true;
            currentControlScheme = controlScheme;
            onControlsChanged?.Invoke(this);
            return true;
        }
    }
}

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : BaseInputModule
    {
        InputActionReference moveReference, submitReference;

        public InputActionReference move { get { return moveReference; } set { Swap(ref moveReference, value, OnMove); } }
        public InputActionReference submit { get { return submitReference; } set { Swap(ref submitReference, value, OnSubmit); } }

        void Swap(ref InputActionReference field, InputActionReference value, Action<InputAction.CallbackContext> handler)
        {
            if (isActiveAndEnabled) Hook(field, handler, false);
            field = value;
            if (isActiveAndEnabled) Hook(field, handler, true);
        }

        static void Hook(InputActionReference reference, Action<InputAction.CallbackContext> handler, bool on)
        {
            InputAction action = reference == null ? null : reference.action;
            if (action == null) return;
            if (on)
            {
                action.performed += handler;
                action.Enable();
            }
            else action.performed -= handler;
        }

        protected virtual void OnEnable()
        {
            Hook(moveReference, OnMove, true);
            Hook(submitReference, OnSubmit, true);
        }

        protected virtual void OnDisable()
        {
            Hook(moveReference, OnMove, false);
            Hook(submitReference, OnSubmit, false);
        }

        EventSystem system => GetComponent<EventSystem>();

        void OnMove(InputAction.CallbackContext context)
        {
            EventSystem eventSystem = system;
            Vector2 vector = context.ReadValue<Vector2>();
            if (eventSystem == null || vector == Vector2.zero) return;
            MoveDirection direction = Mathf.Abs(vector.x) > Mathf.Abs(vector.y)
                ? (vector.x > 0f ? MoveDirection.Right : MoveDirection.Left)
                : (vector.y > 0f ? MoveDirection.Up : MoveDirection.Down);
            var data = new AxisEventData(eventSystem) { moveDir = direction };
            ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.moveHandler);
        }

        void OnSubmit(InputAction.CallbackContext context)
        {
            EventSystem eventSystem = system;
            if (eventSystem != null)
                ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, new BaseEventData(eventSystem), ExecuteEvents.submitHandler);
        }
    }
}
