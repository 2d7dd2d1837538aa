// Stands in for UnityEngine.InputSystem.PlayerInput (the current control scheme and its change/device-lost events; the
// player never changes device here) and UnityEngine.InputSystem.UI.InputSystemUIInputModule (its move action moves the
// EventSystem selection).
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem
{
    public class PlayerInput : MonoBehaviour
    {
        public string currentControlScheme { get; }

        public event Action<PlayerInput> onControlsChanged;
        public event Action<PlayerInput> onDeviceLost;
    }
}

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : BaseInputModule
    {
        InputActionReference moveReference;

        public InputActionReference move
        {
            get { return moveReference; }
            set
            {
                if (isActiveAndEnabled) Hook(moveReference, false);
                moveReference = value;
                if (isActiveAndEnabled) Hook(moveReference, true);
            }
        }
        public InputActionReference submit { get; }

        void Hook(InputActionReference reference, bool on)
        {
            InputAction action = reference == null ? null : reference.action;
            if (action == null) return;
            if (on)
            {
                action.performed += OnMove;
                action.Enable();
            }
            else action.performed -= OnMove;
        }

        protected virtual void OnEnable() => Hook(moveReference, true);
        protected virtual void OnDisable() => Hook(moveReference, false);

        void OnMove(InputAction.CallbackContext context)
        {
            EventSystem eventSystem = GetComponent<EventSystem>();
            Vector2 vector = context.ReadValue<Vector2>();
            if (eventSystem == null || vector == Vector2.zero) return;
            MoveDirection direction = Mathf.Abs(vector.x) > Mathf.Abs(vector.y)
                ? (vector.x > 0f ? MoveDirection.Right : MoveDirection.Left)
                : (vector.y > 0f ? MoveDirection.Up : MoveDirection.Down);
            var data = new AxisEventData(eventSystem) { moveDir = direction };
            ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.moveHandler);
        }
    }
}
