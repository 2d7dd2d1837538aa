/*
 * Base for one adjustable fate-bonus row. It captures a baseline at Init, holds a pending change
 * (_currentAdd) and the fate points spent on it (_usedFatePoint), and draws those points from the
 * shared _fateStat pool on each step. The points are refunded by ResetToDefault. ModifyExecute
 * commits the pending change through the subclass's ApplyValue and makes the result the new
 * baseline. Subclasses supply the range, the current value and how to write it back, and must call
 * Init after binding their stat.
 */
using NaughtyAttributes;
using OBB.Framework.ScriptableEvent;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Mortal.Core
{
    public abstract class FateBonusItem : MonoBehaviour, IFateBonusValue, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField]
        private GameObject _selectObject;

        [SerializeField]
        private GameStat _fateStat;

        [SerializeField]
        private Text _nameText;

        [SerializeField]
        private Text _valueText;

        [SerializeField]
        private Text _addValueText;

        [SerializeField]
        private Image _barImage;

        [SerializeField]
        [Label("每步數值")]
        private int _addPoint = 1;

        [SerializeField]
        [Label("加減規則")]
        private FateBonusRule _rule;

        [SerializeField]
        [MinValue(0)]
        [Label("每步花費天命")]
        private int _fateCost = 1;

        [SerializeField]
        private Button _addButton;
        
        [SerializeField]
        private Button _minusButton;

        [SerializeField]
        private Color _modifyColor = Color.white;

        [SerializeField]
        private GameEvent _modifyEvent;

        /// <summary>
        /// _usedFatePoint is the fate already taken from _fateStat for the pending change.
        /// _currentAdd is that change relative to _default.
        /// </summary>
        private int _usedFatePoint;
        private int _currentAdd;

        private int _default;
        private Color _defaultColor;

        /// <summary>
        /// True while a change is pending or points are still spent but not committed.
        /// </summary>
        public bool IsModified => _currentAdd != 0 || _usedFatePoint != 0;

        protected abstract int Min { get; }
        protected abstract int Max { get; }
        protected abstract int CurrentValue { get; }
        protected Text NameText => _nameText;

        protected virtual string GetValueText(int value)
        {
            return value.ToString();
        }

        protected abstract void ApplyValue(int value, int delta);

        private void Awake()
        {
            _selectObject.SetActive(false);
        }

        private void OnDisable()
        {
            _selectObject.SetActive(false);
        }

        protected void Init()
        {
            _defaultColor = _valueText.color;
            _addValueText.text = _addPoint.ToString();
            _default = CurrentValue;

            _usedFatePoint = 0;
            _currentAdd = 0;
            UpdateReviewData();
        }

        /// <summary>
        /// After committing, spent points are not refunded. They stay taken from _fateStat, and the
        /// new current value becomes the baseline.
        /// </summary>
        public void ModifyExecute()
        {
            if(_currentAdd != 0)
            {
                ApplyValue(_default + _currentAdd, _currentAdd);
            }

            _usedFatePoint = 0;
            _currentAdd = 0;
            _default = CurrentValue;
            UpdateReviewData();
        }

        public void ResetToDefault()
        {
            // Returns every point this row spent to the shared pool, then drops the pending
            // change.
            _fateStat.AddValue(_usedFatePoint, true);
            _usedFatePoint = 0;
            _currentAdd = 0;
            UpdateReviewData();
        }

        public void AddPoint()
        {
            Step(1);
        }

        public void MinusPoint()
        {
            Step(-1);
        }

        public void UpdateButton()
        {
            // Toggles the Button component's enabled flag. The minus button is optional.
            _addButton.enabled = CanStep(1, out _, out _);
            if (_minusButton != null)
            {
                _minusButton.enabled = CanStep(-1, out _, out _);
            }
        }

        private void Step(int direction)
        {
            if(!CanStep(direction, out int currentAdd, out int usedFatePoint))
            {
                return;
            }

            // Moves the difference between the old and new cost between the pool and this row. A
            // higher cost takes points from the pool, and a lower cost gives them back.
            _fateStat.AddValue(_usedFatePoint - usedFatePoint, true);

            _usedFatePoint = usedFatePoint;
            _currentAdd = currentAdd;

            UpdateReviewData();
            _modifyEvent.Raise();
        }

        /// <summary>
        /// Computes the candidate change and its total cost without applying anything. Under
        /// PayEveryStep the value cannot drop below the baseline, and every accepted step adds
        /// _fateCost. Otherwise the cost is the number of steps away from the baseline, rounded up.
        /// For example, with _addPoint 5, _default 10 and Max 12, a plus step clamps to 12, giving
        /// currentAdd 2, ceil(2/5) = 1 step, and a cost of 1 × _fateCost.
        /// </summary>
        private bool CanStep(int direction, out int currentAdd, out int usedFatePoint)
        {
            int baseMin = _rule == FateBonusRule.PayEveryStep ? Mathf.Max(Min, _default) : Min;
            int nextValue = Mathf.Clamp(_default + _currentAdd + direction * _addPoint, baseMin, Max);
            currentAdd = nextValue - _default;
            if(_rule == FateBonusRule.PayEveryStep)
            {
                usedFatePoint = _usedFatePoint + _fateCost;
            }
            else
            {
                int totalSteps = Mathf.CeilToInt(Mathf.Abs(currentAdd) / (float)_addPoint);
                usedFatePoint = totalSteps * _fateCost;
            }

            // Rejects a step when clamping left the value unchanged, or when it moved the opposite
            // way from the requested direction.
            if(currentAdd == _currentAdd || (currentAdd - _currentAdd) * direction < 0)
            {
                return false;
            }

            // Only the extra cost must fit within the pool. A step that lowers the cost always
            // passes.
            return usedFatePoint - _usedFatePoint <= _fateStat.FinalValue;
        }

        private void UpdateReviewData()
        {
            int currentValue = Mathf.Clamp(_default + _currentAdd, Min, Max);
            _valueText.text = GetValueText(currentValue);
            _valueText.color = (currentValue != _default) ? _modifyColor : _defaultColor;
            // Fill is the value divided by Max. For example, 30 out of 100 gives 0.3.
            _barImage.fillAmount = currentValue * 1f / Max;
            UpdateButton();
        }

        public void OnSelect(BaseEventData eventData)
        {
            _selectObject.SetActive(true);
        }

        public void OnDeselect(BaseEventData eventData)
        {
            _selectObject.SetActive(false);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _selectObject.SetActive(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _selectObject.SetActive(false);
        }
    }
}
