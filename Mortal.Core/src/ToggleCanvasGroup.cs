/*
 * Shows or hides the whole canvas group each time F11 is released, and exposes the result as
 * Display.
 */
using UnityEngine;

namespace Mortal.Core
{
    [RequireComponent(typeof(CanvasGroup))]
    public class ToggleCanvasGroup : MonoBehaviour
    {
        public bool Display { get; private set; }

        private CanvasGroup _canvasGroup;

        private void Awake()
        {
            _canvasGroup = GetComponent<CanvasGroup>();

            Display = true;
        }
        private void Update()
        {
            var input = UnityEngine.InputSystem.Keyboard.current.f11Key.wasReleasedThisFrame;

            if (input)
            {
                // Any alpha other than exactly 1, such as 0.4, switches to 1, so each press lands
                // fully shown or fully hidden.
                _canvasGroup.alpha = (_canvasGroup.alpha == 1) ? 0 : 1;
                Display = _canvasGroup.alpha == 1; 
            }
        }
    }

}
