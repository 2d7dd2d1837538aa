/*
 * Runs the credits screen as a coroutine. Open shows the panel, fades its CanvasGroup in and waits
 * a fixed time. It then waits until _performedAction is set by the cancel input or by
 * SetPerformedAction, and finally fades out and hides. The cancel handler is attached only for
 * that last wait and removed afterwards.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Mortal.Core
{
    public class CreditPanel : MonoBehaviour
    {
        private const string _cancelActionPath = "UI/Cancel";

        [SerializeField]
        private CommonPanel _commonPanel;
        [SerializeField] 
        private Animator _container;
        [SerializeField] 
        private CanvasGroup _canvasGroup;

        [SerializeField] 
        private float _canvasDuration = 1f;
        [SerializeField] 
        private float _waitDuration = 2f;
        [SerializeField]
        private InputActionAsset _inputActionAsset;

        private InputAction _cancelAction;
        private bool _performedAction;

        private void Awake()
        {
            // "UI/Cancel" is the map/action path looked up in the assigned InputActionAsset.
            // Raycasts and interaction stay off until Open runs.
            _cancelAction = _inputActionAsset.FindAction(_cancelActionPath);
            _canvasGroup.blocksRaycasts = false;
            _canvasGroup.interactable = false;
        }

        public IEnumerator Open()
        {
            _commonPanel.Show(true);
            // Reset so a flag left from an earlier run does not skip the wait. A
            // SetPerformedAction(true) call during the fade or delay still ends the later wait at
            // once.
            _performedAction = false;
            _canvasGroup.blocksRaycasts = true;
            _canvasGroup.interactable = true;
            yield return _canvasGroup.DOFade(1, _canvasDuration).WaitForCompletion();

            //等待
            yield return new WaitForSeconds(_waitDuration);

            // With the default 1 s fade and 2 s wait, cancel is listened for only about 3 s after
            // Open starts.
            _cancelAction.performed += PerformedAction;
            //播放完畢或按取消鍵離開
            yield return new WaitUntil(() => _performedAction);
            _cancelAction.performed -= PerformedAction;

            yield return _canvasGroup.DOFade(0, _canvasDuration).WaitForCompletion();
            _commonPanel.Show(false);
            _canvasGroup.blocksRaycasts = false;
            _canvasGroup.interactable = false;
        }

        public void SetPerformedAction(bool value)
        {
            _performedAction = value;
        }

        private void PerformedAction(InputAction.CallbackContext obj)
        {
            _performedAction = true;
        }
    }
}
