// Stands in for UnityEngine.InputSystem.PlayerInput (the current control scheme and its change/device-lost events; the
// player never changes device here) and UnityEngine.InputSystem.UI.InputSystemUIInputModule (its move action moves the
// EventSystem selection, its submit action sends Submit to the selected object).
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem
{
    public class PlayerInput : MonoBehaviour
    {
        /// <summary>
        /// Always null in this stub, since nothing sets it; Unity gives the name of the active
        /// control scheme.
        /// </summary>
        public string currentControlScheme { get; }

        /// <summary>
        /// Neither event is ever raised in this stub; Unity raises them when the control scheme
        /// changes or a paired device is lost.
        /// </summary>
        public event Action<PlayerInput> onControlsChanged;
        public event Action<PlayerInput> onDeviceLost;
    }
}

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : BaseInputModule
    {
        InputActionReference moveReference, submitReference;

        public InputActionReference move
        {
            get { return moveReference; }
            set
            {
                if (isActiveAndEnabled) Hook(moveReference, OnMove, false);
                moveReference = value;
                if (isActiveAndEnabled) Hook(moveReference, OnMove, true);
            }
        }
        public InputActionReference submit
        {
            get { return submitReference; }
            set
            {
                if (isActiveAndEnabled) Hook(submitReference, OnSubmit, false);
                submitReference = value;
                if (isActiveAndEnabled) Hook(submitReference, OnSubmit, true);
            }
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

        void OnMove(InputAction.CallbackContext context)
        {
            EventSystem eventSystem = GetComponent<EventSystem>();
            Vector2 vector = context.ReadValue<Vector2>();
            if (eventSystem == null || vector == Vector2.zero) return;
            // Each performed move sends one move event toward the dominant axis, with no dead zone
            // or repeat while held.
            MoveDirection direction = Mathf.Abs(vector.x) > Mathf.Abs(vector.y)
                ? (vector.x > 0f ? MoveDirection.Right : MoveDirection.Left)
                : (vector.y > 0f ? MoveDirection.Up : MoveDirection.Down);
            var data = new AxisEventData(eventSystem) { moveDir = direction };
            ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.moveHandler);
        }

        void OnSubmit(InputAction.CallbackContext context)
        {
            EventSystem eventSystem = GetComponent<EventSystem>();
            if (eventSystem != null) ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, new BaseEventData(eventSystem), ExecuteEvents.submitHandler);
        }
    }
}
