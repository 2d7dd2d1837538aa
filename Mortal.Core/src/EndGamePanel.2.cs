/*
 * Plays an ending screen for a key. It looks the ending up in the library, records it if
 * _saveLibrary is set, and saves universe data. It then fades in the panel, title and description,
 * and waits for Submit or Click. With _saveLibrary set, it next opens the save-legend panel, where
 * the player writes the ending into a numbered slot, and finally fades out. The public handlers
 * are called from the slot UI while Open is suspended. _currentEndKey and _confirmSaveSlot carry
 * state from Open and the click handlers to the confirm step.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.InputSystem;

namespace Mortal.Core
{
    public class EndGamePanel : MonoBehaviour
    {
        private const string _submitActionPath = "UI/Submit";
        private const string _clickActionPath = "UI/Click";
        [SerializeField] private float _canvasDuration = 1f;
        [SerializeField] private float _waitDuration = 2f;

        [SerializeField] private Text _titleText;
        [SerializeField] private Text _descText;
        [SerializeField] private Image _picImage;
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private bool _saveLibrary;

        [SerializeField] private CommonPanel _saveLegendPanel;
        [SerializeField] private CommonPanel _confirmSavePanel;
        [SerializeField] private GameObject _detailObj;
        [SerializeField] private Image _detailImage;
        [SerializeField] private Text _detailNameText;
        [SerializeField] private Text _detailTimeText;
        [SerializeField] private SaveLegendSlotPanel[] _saveSlots;
        [SerializeField] private Button _confirmSubmitButton;
        [SerializeField] private InputButton _closeSaveLegendButton;
        [SerializeField] private InputActionAsset _inputActionAsset;

        private InputAction _submitAction;
        private InputAction _clickAction;
        private bool _performedAction;
        private bool _cancelSaveLegend;
        private string _currentEndKey;
        private int _confirmSaveSlot;

        private void Awake() {
            _submitAction = _inputActionAsset.FindAction(_submitActionPath);
            _clickAction = _inputActionAsset.FindAction(_clickActionPath);

            _canvasGroup.blocksRaycasts = false;
            _canvasGroup.interactable = false;
        }

        public IEnumerator Open(string key) {
            _currentEndKey = key;
            _performedAction = false;

            _titleText.text = "";
            _descText.text = "";
            // A zero-length fade sets alpha to 0 at once, so the texts can fade in later from
            // invisible.
            _titleText.DOFade(0f, 0f);
            _descText.DOFade(0f, 0f);

            var data = LibrarySystem.Instance.EndGame.Get(key);
            // For an unknown key the panel still opens, with empty texts and the previously
            // assigned sprite, and nothing is recorded or saved.
            if(data != null) {
                _picImage.sprite = data.Picture;

                if(_saveLibrary) {
                    data.Add();
                }

                var titleString = LocalizationManager.Instance.LocaleResolver.GetString(data.GetTitleKey());
                _titleText.text = titleString;
                var descString = LocalizationManager.Instance.LocaleResolver.GetString(data.GetDescKey());
                _descText.text = descString;

                SaveSystem.Instance.SaveUniverseData();
            }

            _canvasGroup.blocksRaycasts = true;
            _canvasGroup.interactable = true;
            yield return _canvasGroup.DOFade(1f, _canvasDuration).WaitForCompletion();

            // With the default durations the sequence is 1 s panel fade, 0.5 s pause, 2 s title, 2
            // s description and 2 s wait, so input is accepted only after 7.5 s.
            yield return new WaitForSeconds(.5f);
            yield return _titleText.DOFade(1f, 2f).WaitForCompletion();
            yield return _descText.DOFade(1f, 2f).WaitForCompletion();

            yield return new WaitForSeconds(_waitDuration);

            // Both actions share one handler, so either Submit or Click ends the wait. They are
            // attached only now, so earlier presses can't skip the sequence.
            _submitAction.performed += PerformedAction;
            _clickAction.performed += PerformedAction;

            yield return new WaitUntil(() => _performedAction);

            _submitAction.performed -= PerformedAction;
            _clickAction.performed -= PerformedAction;

            if(_saveLibrary) {
                _cancelSaveLegend = false;
                _saveLegendPanel.Show(true);

                // The coroutine stays here while the slot handlers run, until
                // PressCancelSaveLegend sets the flag.
                yield return new WaitUntil(() => _cancelSaveLegend);

                _saveLegendPanel.Show(false);

                yield return new WaitForSeconds(_waitDuration);
            }


            yield return _canvasGroup.DOFade(0f, _canvasDuration).WaitForCompletion();

            _canvasGroup.blocksRaycasts = false;
            _canvasGroup.interactable = false;
        }

        private void PerformedAction(InputAction.CallbackContext obj) {
            _performedAction = true;
        }

        private void UpdateSaveLegendSlotPanel(int slot) {
            // Slots are numbered from 1, so slot 1 maps to _saveSlots[0]. Slot 0 or a slot above
            // the array length would be out of range.
            _saveSlots[slot - 1].Setup();
        }

        public void PressCancelSaveLegend() {
            _cancelSaveLegend = true;
        }

        /// <summary>
        /// Saves straight into the slot, with no confirmation, and refreshes that slot's display.
        /// </summary>
        public void OnSaveLegendHandler(int slot) {
            SaveSystem.Instance.SaveLegendData(slot, _currentEndKey);
            UpdateSaveLegendSlotPanel(slot);
        }

        /// <summary>
        /// Remembers the slot, so that OnConfirmSubmitClick writes to it once the player confirms
        /// in the confirm panel.
        /// </summary>
        public void OnConfirmSaveHandler(int slot) {
            _confirmSaveSlot = slot;
            _confirmSavePanel.Show(true);
        }

        public void OnHoverHandler(int slot) {
            // 0 means no slot is hovered. In that case, and when a slot has no save or an unknown
            // ending key, the detail view is hidden.
            if(slot == 0) {
                _detailObj.SetActive(false);
                return;
            }

            var saveData = SaveSystem.Instance.GetLegendSaveData(slot);
            if(saveData == null) {
                _detailObj.SetActive(false);
                return;
            }

            var data = LibrarySystem.Instance.EndGame.Get(saveData.EndKey);
            if(data == null) {
                _detailObj.SetActive(false);
                return;
            }

            _detailImage.sprite = data.Picture;
            // TimeTick is read as DateTime ticks. In the custom format, '/' is replaced by the
            // current culture's date separator.
            var dateTime = new DateTime(saveData.TimeTick);
            _detailTimeText.text = dateTime.ToString("yyyy/MM/dd HH:mm");
            _detailNameText.text = LocalizationManager.Instance.LocaleResolver.GetString(data.GetTitleKey());

            _detailObj.SetActive(true);
        }

        public void OnSaveLegendPanelOpen() {
            _saveSlots[0].SelectButton();
        }

        public void OnConfirmPanelOpen() {
            _confirmSubmitButton.Select();
            // The close button is hidden while confirmation is pending, and OnConfirmPanelClose
            // restores it and returns selection to the first slot.
            _closeSaveLegendButton.SetActive(false);
        }

        public void OnConfirmPanelClose() {
            _saveSlots[0].SelectButton();
            _closeSaveLegendButton.SetActive(true);
        }

        public void OnConfirmSubmitClick() {
            SaveSystem.Instance.SaveLegendData(_confirmSaveSlot, _currentEndKey);
            UpdateSaveLegendSlotPanel(_confirmSaveSlot);
            _confirmSavePanel.Show(false);
        }
    }
}
