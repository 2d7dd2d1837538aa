/*
 * Runs the credits screen as a coroutine that the caller yields on. Open shows the common panel,
 * fades the canvas group in, waits, and then waits for the UI/Cancel action or for
 * SetPerformedAction(true) before it fades out and hides again. _performedAction is shared by the
 * coroutine, the input callback and the public setter. Awake must run before Open, because it
 * resolves the cancel action.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.InputSystem;

namespace Mortal.Core
{
    public class CreditPanel : MonoBehaviour
    {
        private const string _cancelActionPath = "UI/Cancel";
        [SerializeField] private float _canvasDuration = 1f;
        [SerializeField] private float _waitDuration = 2f;

        [SerializeField] private CommonPanel _commonPanel;
        [SerializeField] private Animator _container;
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private InputActionAsset _inputActionAsset;
        
        private InputAction _cancelAction;
        private bool _performedAction;

        private void Awake() {
            _cancelAction = _inputActionAsset.FindAction(_cancelActionPath);
            
            // The panel starts out neither blocking raycasts nor taking input, so while it is
            // hidden clicks pass through to whatever lies beneath it.
            _canvasGroup.blocksRaycasts = false;
            _canvasGroup.interactable = false;
        }

        public IEnumerator Open() {
            _commonPanel.Show(true);

            // Any earlier SetPerformedAction(true) is cleared here, so only a request made during
            // this run can end it.
            _performedAction = false;
            
            _canvasGroup.blocksRaycasts = true;
            _canvasGroup.interactable = true;
            yield return _canvasGroup.DOFade(1f, _canvasDuration).WaitForCompletion();

            yield return new WaitForSeconds(_waitDuration);
            
            // The handler is attached only after the fade-in and the wait, so Cancel presses
            // before then are ignored. A SetPerformedAction(true) made during that time still ends
            // the wait at once.
            _cancelAction.performed += PerformedAction;

            yield return new WaitUntil(() => _performedAction);
            
            // Detached straight away so that later Cancel presses don't touch the flag while the
            // panel is closed.
            _cancelAction.performed -= PerformedAction;

            yield return _canvasGroup.DOFade(0f, _canvasDuration).WaitForCompletion();

            _commonPanel.Show(false);

            _canvasGroup.blocksRaycasts = false;
            _canvasGroup.interactable = false;
        }

        public void SetPerformedAction(bool value) {
            _performedAction = value;
        }

        private void PerformedAction(InputAction.CallbackContext obj) {
            _performedAction = true;
        }
    }
}
