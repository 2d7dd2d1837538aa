/*
 * Shows and changes one binding of an input action. The action is found by path in Awake, and the
 * binding at _bindingIndex is shown as display text each time the object is enabled. Rebind starts
 * an interactive rebinding and shows an overlay until it completes or is cancelled. ResetBind
 * drops the overrides and refreshes the text.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Layouts;

namespace Mortal.Core
{
    public class KeyboradBindingItem : MonoBehaviour
    {
        private InputActionRebindingExtensions.RebindingOperation _rebindingOperation;
        [SerializeField]
        private string _path;
        [SerializeField]
        private int _bindingIndex;
        [SerializeField]
        private Text _bindText;
        [SerializeField]
        private GameObject _overlayObject;
        [SerializeField]
        private InputActionAsset _inputActionAsset;
        private InputAction _inputAction;

        private void Awake()
        {
            _inputAction = _inputActionAsset.FindAction(_path);
            _overlayObject.SetActive(false);
        }

        private void OnEnable()
        {
            UpdateData();
        }

        public void UpdateData()
        {
            var display = _inputAction.GetBindingDisplayString(_bindingIndex, InputBinding.DisplayStringOptions.DontIncludeInteractions);
            _bindText.text = display;
        }

        public void Rebind()
        {
            // Interactive rebinding requires the action to be disabled; both callbacks enable it
            // again.
            _inputAction.Disable();
            _overlayObject.SetActive(true);

            // Mouse controls are ignored and Escape cancels. After a first match, the operation
            // waits 0.1 s for a better candidate before completing.
            _rebindingOperation = _inputAction.PerformInteractiveRebinding(_bindingIndex)
                .WithControlsExcluding("Mouse")
                .WithCancelingThrough("<Keyboard>/escape")
                .OnMatchWaitForAnother(0.1f)
                .OnComplete(op =>
                {
                    Debug.Log($"Rebound '{op.action}' to '{op.selectedControl}'");
                    ClearRebindingOperation();
                    _inputAction.Enable();
                    UpdateData();
                    _overlayObject.SetActive(false);
                })
                .OnCancel(op =>
                {
                    // On cancel the binding is unchanged, so the text is not refreshed.
                    ClearRebindingOperation();
                    _inputAction.Enable();
                    _overlayObject.SetActive(false);
                });
            _rebindingOperation.Start();
        }

        public void ResetBind()
        {
            // Removes the overrides of every binding on this action, not only the one at
            // _bindingIndex.
            _inputAction.RemoveAllBindingOverrides();
            UpdateData();
        }

        void ClearRebindingOperation()
        {
            // The operation holds native resources, so it is disposed once it has finished or been
            // cancelled.
            _rebindingOperation.Dispose();
        }
    }
}
