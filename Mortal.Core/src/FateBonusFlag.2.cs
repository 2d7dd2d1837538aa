/*
 * One row of a fate-point spending screen, tied to a FlagData. Each AddPoint spends one fate point
 * from _fateStat and previews _addPoint more on the flag. ModifyExecute commits the preview,
 * capped at _max, and ResetToDefault refunds the spent points and restores the committed value.
 * _default holds the committed state, and _currentAdd and _usedFatePoint hold the pending change.
 * Setup must be called before the other methods, because it captures the flag and the text's
 * default color.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Mortal.Core;
using OBB.Framework.ScriptableEvent;
using UnityEngine.EventSystems;

namespace Mortal.Core
{
    public class FateBonusFlag : MonoBehaviour, IFateBonusValue, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private GameObject _selectObject;
        [SerializeField] private GameStat _fateStat;
        [SerializeField] private FlagData _stat;
        [SerializeField] private Text _nameText;
        [SerializeField] private Text _valueText;
        [SerializeField] private Text _addValueText;
        [SerializeField] private Image _barImage;
        [SerializeField] private Button _addButton;
        [SerializeField] private int _addPoint = 1;
        [SerializeField] private int _max = 10;
        [SerializeField] private Color _modifyColor = Color.white;

        [SerializeField] private GameEvent _modifyEvent;

        private int _usedFatePoint;
        private int _currentAdd;
        private int _default;
        private Color _defaultColor;

        private void Awake() {
            _selectObject.SetActive(false);
        }

        private void OnDisable() {
            _selectObject.SetActive(false);
        }

        public void Setup(FlagData stat) {
            // The base text color is captured before any preview recolors it. Setup then calls
            // ResetToDefault, which on a fresh row refunds nothing because _usedFatePoint is 0.
            _defaultColor = _valueText.color;
            _stat = stat;
            _default = stat.State;
            
            var nameKey = "Flag/Name/" + _stat.name;
            _nameText.text = LocalizationManager.Instance.LocaleResolver.GetString(nameKey);
            _addValueText.text = _addPoint.ToString();
            
            ResetToDefault();
        }

        public void ModifyExecute() {
            if(_currentAdd > 0) {
                // Default 8 with _addPoint 1 and two adds gives min(10, 10) = 10. A larger step is
                // cut off at _max.
                int value = Mathf.Min(_default + _currentAdd, _max);
                _stat.State = value;
            }
            
            // Spent points stay spent after a commit, and the committed value becomes the new
            // default for later previews.
            _usedFatePoint = 0;
            _currentAdd = 0;
            _valueText.text = _stat.State.ToString();
            _valueText.color = _defaultColor;

            _default = _stat.State;

            UpdateReviewData();
        }

        public void ResetToDefault() {
            // Returns the pending points to the fate pool before clearing the counters. The order
            // matters, because the refund reads _usedFatePoint.
            _fateStat.AddValue(_usedFatePoint, true);
            _usedFatePoint = 0;
            _currentAdd = 0;
            _stat.State = _default;
            UpdateReviewData();
        }
        
        public void AddPoint() {
            // UpdateButton's enabled flag is the gate, so a call at the cap or with no fate points
            // left does nothing.
            if(_addButton.enabled == false) { return; }

            _usedFatePoint++;
            _fateStat.AddValue(-1, true);
            _currentAdd += _addPoint;
            UpdateReviewData();
            // Raised after each spend so that listeners can react to the lower fate-point pool.
            _modifyEvent.Raise();
        }
        
        public void MinusPoint() {
        }

        private void UpdateReviewData() {
            var value = _default + _currentAdd;
            // The clamp keeps both the displayed number and the bar within 0 to _max.
            value = Mathf.Clamp(value, 0, _max);
            _valueText.text = value.ToString();

            if(value != _default) {
                _valueText.color = _modifyColor;
            }
            else {
                _valueText.color = _defaultColor;
            }

            UpdateBarDisplay(value, _max);
            UpdateButton();
        }
        
        private void UpdateBarDisplay(int value, int max) {
            // Multiplying by 1f forces float division. 7 of 10 gives 0.7, where plain integer
            // division would give 0.
            var percentage = value * 1f / max;
            _barImage.fillAmount = percentage;
        }
        
        public void UpdateButton() {
            if(_default + _currentAdd >= _max) {
                _addButton.enabled = false;
            }
            else {
                _addButton.enabled = true;
            }
            
            // Checked last, so an empty fate-point pool disables the button even when the flag is
            // below the cap.
            if(_fateStat.FinalValue == 0) {
                _addButton.enabled = false;
            }
        }

        public void OnSelect(BaseEventData eventData) {
            _selectObject.SetActive(true);
        }

        public void OnDeselect(BaseEventData eventData) {
            _selectObject.SetActive(false);
        }

        public void OnPointerEnter(PointerEventData eventData) {
            _selectObject.SetActive(true);
        }

        public void OnPointerExit(PointerEventData eventData) {
            _selectObject.SetActive(false);
        }
    }
}
