/*
 * Plays the ending screen as one coroutine. Open looks up the ending record, optionally adds it to
 * the library, fills in localized text, fades the canvas and the texts in, then waits for a submit
 * or click. When _saveLibrary is set, it next shows the save-legend panel until
 * PressCancelSaveLegend is called, and finally fades out. The remaining public handlers drive that
 * panel. Slots are 1-based, and each save writes the ending key stored by the current Open call.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Mortal.Core
{
    public class EndGamePanel : MonoBehaviour
    {
        /// <summary>
        /// _canvasDuration is the fade time of the whole canvas group, used both in and out.
        /// _waitDuration is the pause after the description appears and again after the save-legend
        /// panel closes.
        /// </summary>
        [SerializeField]
        private float _canvasDuration = 1f;
        [SerializeField]
        private float _waitDuration = 2f;
        [SerializeField]
        private Text _titleText;
        [SerializeField]
        private Text _descText;
        [SerializeField]
        private Image _picImage;
        [SerializeField]
        private CanvasGroup _canvasGroup;

        /// <summary>
        /// When true, Open adds the ending to the library and offers the save-legend step before
        /// fading out.
        /// </summary>
        [SerializeField]
        private bool _saveLibrary;

        [SerializeField]
        private CommonPanel _saveLegendPanel;

        [SerializeField]
        private CommonPanel _confirmSavePanel;

        [SerializeField]
        private GameObject _detailObj;

        [SerializeField]
        private Image _detailImage;
        
        [SerializeField]
        private Text _detailNameText;

        [SerializeField]
        private Text _detailTimeText;

        /// <summary>
        /// These are indexed by slot - 1, so slot 1 is _saveSlots[0].
        /// </summary>
        [SerializeField]
        private SaveLegendSlotPanel[] _saveSlots;

        [SerializeField]
        private Button _confirmSubmitButton;

        [SerializeField]
        private InputButton _closeSaveLegendButton;

        [SerializeField]
        private InputActionAsset _inputActionAsset;

        private const string _submitActionPath = "UI/Submit";
        private const string _clickActionPath = "UI/Click";

        private InputAction _submitAction;
        private InputAction _clickAction;

        /// <summary>
        /// These are set by the input callback and by PressCancelSaveLegend, and polled by the
        /// WaitUntil steps in Open. Open resets each one before waiting on it.
        /// </summary>
        private bool _performedAction;
        private bool _cancelSaveLegend;

        /// <summary>
        /// _currentEndKey is set by Open and read by both save paths. _confirmSaveSlot carries the
        /// chosen slot from OnConfirmSaveHandler to OnConfirmSubmitClick.
        /// </summary>
        private string _currentEndKey;
        private int _confirmSaveSlot;

        private void Awake()
        {
            _submitAction = _inputActionAsset.FindAction(_submitActionPath);
            _clickAction = _inputActionAsset.FindAction(_clickActionPath);

            // The panel starts out ignoring pointer and navigation input until Open makes it
            // interactive.
            _canvasGroup.blocksRaycasts = false;
            _canvasGroup.interactable = false;
        }

        public IEnumerator Open(string key)
        {
            _currentEndKey = key;
            _performedAction = false;
            
            _titleText.text = "";
            _descText.text = "";
            // A zero-length fade sets the alpha to 0 at once, so each text can fade in on its own
            // later in the sequence.
            _titleText.DOFade(0f, 0f);
            _descText.DOFade(0f, 0f);

            var endRecord = LibrarySystem.Instance.EndGame.Get(key);
            
            // With no record for the key, nothing is added or saved and both texts stay empty. The
            // picture keeps whatever sprite it already had, but the rest of the sequence still
            // plays.
            if(endRecord != null)
            {
                _picImage.sprite = endRecord.Picture;
                
                if(_saveLibrary)
                {
                    endRecord.Add();
                }

                string titleText = LocalizationManager.Instance.LocaleResolver.GetString(endRecord.GetTitleKey());
                _titleText.text = titleText;
                
                string descText = LocalizationManager.Instance.LocaleResolver.GetString(endRecord.GetDescKey());
                _descText.text = descText;

                // Persists universe data right after the possible library addition, before any of
                // the animation runs.
                SaveSystem.Instance.SaveUniverseData();
            }

            _canvasGroup.blocksRaycasts = true;
            _canvasGroup.interactable = true;
            
            yield return _canvasGroup.DOFade(1f, _canvasDuration).WaitForCompletion();

            yield return new WaitForSeconds(0.5f);
            
            yield return _titleText.DOFade(1f, 2f).WaitForCompletion();

            yield return _descText.DOFade(1f, 2f).WaitForCompletion();
            
            yield return new WaitForSeconds(_waitDuration);
            
            // Subscribes only after the reveal and wait are done, so presses during the fades
            // cannot end the screen early. Either action sets the flag.
            _submitAction.performed += PerformedAction;
            _clickAction.performed += PerformedAction;

            yield return new WaitUntil(() => _performedAction);
            
            // Unsubscribing here keeps later presses from touching the flag while the save-legend
            // step or the next ending runs.
            _submitAction.performed -= PerformedAction;
            _clickAction.performed -= PerformedAction;

            if(_saveLibrary)
            {
                _cancelSaveLegend = false;
                _saveLegendPanel.Show(true);

                // Stays on this step until PressCancelSaveLegend sets the flag. Saving to a slot
                // does not end it.
                yield return new WaitUntil(() => _cancelSaveLegend);
                _saveLegendPanel.Show(false);
                yield return new WaitForSeconds(_waitDuration);
            }
            
            yield return _canvasGroup.DOFade(0f, _canvasDuration).WaitForCompletion();
            
            _canvasGroup.blocksRaycasts = false;
            _canvasGroup.interactable = false;
        }

        private void PerformedAction(InputAction.CallbackContext obj)
        {
            _performedAction = true;
        }
        
        /// <summary>
        /// Refreshes one slot's display after a save. For example, slot 2 calls Setup on
        /// _saveSlots[1].
        /// </summary>
        private void UpdateSaveLegendSlotPanel(int slot)
        {
            _saveSlots[slot - 1].Setup();
        }

        public void PressCancelSaveLegend()
        {
            _cancelSaveLegend = true;
        }

        /// <summary>
        /// Saves the current ending into the slot immediately, with no confirmation prompt.
        /// </summary>
        public void OnSaveLegendHandler(int slot)
        {
            SaveSystem.Instance.SaveLegendData(slot, _currentEndKey);
            UpdateSaveLegendSlotPanel(slot);
        }

        /// <summary>
        /// Remembers the slot and opens the confirm panel. Nothing is written until
        /// OnConfirmSubmitClick runs.
        /// </summary>
        public void OnConfirmSaveHandler(int slot)
        {
            _confirmSaveSlot = slot;
            _confirmSavePanel.Show(true);
        }

        /// <summary>
        /// Slot 0 means no slot, so the detail view is hidden. It is also hidden when the slot has
        /// no save or its ending key has no record.
        /// </summary>
        public void OnHoverHandler(int slot)
        {
            if(slot == 0)
            {
                _detailObj.SetActive(false);
                return;
            }

            var legendData = SaveSystem.Instance.GetLegendSaveData(slot);
            if(legendData == null)
            {
                _detailObj.SetActive(false);
                return;
            }

            var record = LibrarySystem.Instance.EndGame.Get(legendData.EndKey);
            if(record == null)
            {
                _detailObj.SetActive(false);
                return;
            }

            _detailImage.sprite = record.Picture;

            // TimeTick is read as DateTime ticks and shown to the minute, for example 2024/05/01
            // 13:07.
            var time = new DateTime(legendData.TimeTick);
            _detailTimeText.text = time.ToString("yyyy/MM/dd HH:mm");

            _detailNameText.text = LocalizationManager.Instance.LocaleResolver.GetString(record.GetTitleKey());

            _detailObj.SetActive(true);
        }

        public void OnSaveLegendPanelOpen()
        {
            _saveSlots[0].SelectButton();
        }

        public void OnConfirmPanelOpen()
        {
            _confirmSubmitButton.Select();

            // The close button is hidden while the confirm panel is up, so the legend panel cannot
            // be dismissed mid-confirmation. OnConfirmPanelClose shows it again.
            _closeSaveLegendButton.SetActive(false);
        }

        public void OnConfirmPanelClose()
        {
            _saveSlots[0].SelectButton();
            
            _closeSaveLegendButton.SetActive(true);
        }

        public void OnConfirmSubmitClick()
        {
            // Uses the slot remembered by OnConfirmSaveHandler and the ending key from Open.
            SaveSystem.Instance.SaveLegendData(_confirmSaveSlot, _currentEndKey);
            UpdateSaveLegendSlotPanel(_confirmSaveSlot);
            
            _confirmSavePanel.Show(false);
        }
    }
}
