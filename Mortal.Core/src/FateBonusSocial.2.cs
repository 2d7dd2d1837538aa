/*
 * A social relationship row of the bonus screen that can only be raised. Each AddPoint spends one
 * point from _fateStat and adds _addPoint to the pending change; MinusPoint does nothing. The
 * pending value is previewed against the serialized _max, committed by ModifyExecute and refunded
 * by ResetToDefault. This mirrors the property rows, but uses a fixed upper bound instead of a
 * stat maximum.
 */
using OBB.Framework;
using OBB.Framework.Extensions;
using OBB.Framework.ScriptableEvent;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Mortal.Core
{
    public class FateBonusSocial : MonoBehaviour, IFateBonusValue, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField]
        private GameObject _selectObject;
        [SerializeField]
        private GameStat _fateStat;
        [SerializeField]
        private RelationshipStat _stat;
        [SerializeField]
        private Image _icon;
        [SerializeField]
        private Text _nameText;
        [SerializeField]
        private Text _valueText;
        [SerializeField]
        private Text _addValueText;
        [SerializeField]
        private Image _barImage;
        [SerializeField]
        private Button _addButton;
        [SerializeField]
        private int _addPoint = 1;
        /// <summary>
        /// Upper bound for the preview, the bar, the add button and the committed value; it is set
        /// in the inspector, not read from the stat.
        /// </summary>
        [SerializeField]
        private int _max = 100;
        [SerializeField]
        private Color _modifyColor = Color.white;
        [SerializeField]
        private GameEvent _modifyEvent;

        private int _usedFatePoint;
        private int _currentAdd;

        private int _default;
        private Color _defaultColor;

        private void Awake()
        {
            _selectObject.SetActive(false);
        }

        private void OnDisable()
        {
            _selectObject.SetActive(false);
        }

        public void Setup(RelationshipStat stat)
        {
            _defaultColor = _valueText.color;
            _icon.sprite = stat.Icon;
            _stat = stat;
            // Uses the stat's Value as the baseline. The name is localized from a "Character/" key
            // built from the relationship type.
            _default = stat.Value;
            string string_key = "Character/" + _stat.Type.GetStringValue();
            _nameText.text = LocalizationManager.Instance.LocaleResolver.GetString(string_key);
            _addValueText.text = _addPoint.ToString();
            ResetToDefault();
        }

        public void ModifyExecute()
        {
            // Commits only a positive change, and writes the capped total instead of adding to the
            // stat. Example: default 95, _currentAdd 10 and _max 100 write 100.
            if (_currentAdd > 0)
            {
                int modify = Mathf.Min(_default + _currentAdd, _max);
                _stat.SetValue(modify);
            }
            _usedFatePoint = 0;
            _currentAdd = 0;
            _valueText.text = _stat.Value.ToString();
            _valueText.color = _defaultColor;
            _default = _stat.Value;
            UpdateReviewData();
        }

        public void ResetToDefault()
        {
            // Refunds every spent point and writes the default back to the stat.
            _fateStat.AddValue(_usedFatePoint, true);
            _usedFatePoint = 0;
            _currentAdd = 0;
            _stat.SetValue(_default);
            UpdateReviewData();
        }

        public void AddPoint()
        {
            if (!_addButton.enabled) return;

            _usedFatePoint++;
            _fateStat.AddValue(-1, true);
            _currentAdd += _addPoint;
            UpdateReviewData();
            _modifyEvent.Raise();
        }

        /// <summary>
        /// Empty, so minus input on a social row changes nothing and spends no point.
        /// </summary>
        public void MinusPoint()
        {

        }

        private void UpdateReviewData()
        {
            int value = _default + _currentAdd;
            // Clamped for display only; _currentAdd is left as it is.
            value = Mathf.Clamp(value, 0, _max);

            _valueText.text = value.ToString();

            if (value != _default)
            {
                _valueText.color = _modifyColor;
            }
            else
            {
                _valueText.color = _defaultColor;
            }

            UpdateBarDisplay(value, _max);
            UpdateButton();
        }

        private void UpdateBarDisplay(int value, int max)
        {
            float bar = value * 1.0f / max;
            _barImage.fillAmount = bar;
        }

        /// <summary>
        /// Add is off at or above _max, and also whenever the fate pool is 0. There is no minus
        /// button to manage.
        /// </summary>
        public void UpdateButton()
        {
            if (_default + _currentAdd >= _max)
            {
                _addButton.enabled = false;
            }
            else
            {
                _addButton.enabled = true;
            }

            if (_fateStat.FinalValue == 0)
            {
                _addButton.enabled = false;
            }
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
