/*
 * One stat row of the bonus screen. It previews a point change against a default value and writes
 * the change to the stat only when ModifyExecute commits it. AddPoint and MinusPoint each spend
 * one point from _fateStat and shift _currentAdd by _addPoint; ResetToDefault refunds the spent
 * points and writes the default back. UpdateReviewData redraws the text, colour and bar from
 * default plus the pending change. UpdateButton gates input on the stat's range and on the fate
 * pool.
 */
using OBB.Framework;
using OBB.Framework.ScriptableEvent;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Mortal.Core
{
    public class FateBonusProperty : MonoBehaviour, IFateBonusValue, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField]
        private GameObject _selectObject;
        [SerializeField]
        private GameStat _fateStat;
        [SerializeField]
        private GameStat _stat;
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
        private Button _minusButton;
        [SerializeField]
        private bool _disableMinus;
        [SerializeField]
        private GameEvent _modifyEvent;

        [SerializeField]
        private int _addPoint = 1;
        [SerializeField]
        private Color _modifyColor = Color.white;

        /// <summary>
        /// Points taken from _fateStat since the last commit or reset; ResetToDefault adds them
        /// back.
        /// </summary>
        private int _usedFatePoint;
        /// <summary>
        /// Pending change in stat units, a multiple of _addPoint; it goes negative after more minus
        /// steps than plus steps.
        /// </summary>
        private int _currentAdd;

        /// <summary>
        /// The stat's value at Setup or at the last commit, the baseline for the preview and the
        /// button limits.
        /// </summary>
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

        private void Start()
        {
            _minusButton.gameObject.SetActive(!_disableMinus);
        }

        public void Setup(GameStat stat)
        {
            // The text colour is captured before any preview so it can be restored when the value
            // returns to default.
            _defaultColor = _valueText.color;
            _stat = stat;
            _default = stat.FinalValue;
            _nameText.text = LocalizationManager.Instance.LocaleResolver.GetString(_stat.GetLocaleKey());
            _addValueText.text = _addPoint.ToString();
            ResetToDefault();
        }

        public void ModifyExecute()
        {
            if (_currentAdd != 0)
            {
                // The change is capped so the default plus the change never exceeds Max. Example:
                // default 90, Max 100 and _currentAdd 15 give a range of 10, so 10 is added. A
                // negative _currentAdd such as -3 passes through unchanged.
                int range = _stat.Max - _default;
                int modify = Mathf.Min(_currentAdd, range);
                _stat.AddValue(modify, true);
            }
            // Spent points are not refunded on commit; they stay spent.
            _usedFatePoint = 0;
            _currentAdd = 0;
            _valueText.text = _stat.FinalValue.ToString();
            _valueText.color = _defaultColor;
            _default = _stat.FinalValue;
            UpdateReviewData();
        }

        public void ResetToDefault()
        {
            // Adds back the count of points spent, so points spent on both plus and minus steps
            // are returned.
            _fateStat.AddValue(_usedFatePoint, true);
            _usedFatePoint = 0;
            _currentAdd = 0;

            _stat.SetValue(_default);
            UpdateReviewData();
        }

        public void AddPoint()
        {
            // Checks the button's enabled flag instead of recomputing limits, so UpdateButton must
            // have run since the last change.
            if (!_addButton.enabled) return;

            _usedFatePoint++;
            _fateStat.AddValue(-1, true);
            _currentAdd += _addPoint;
            UpdateReviewData();
            _modifyEvent.Raise();
        }

        public void MinusPoint()
        {
            if (_disableMinus) return;
            if (!_minusButton.enabled) return;

            // Lowering also costs one fate point, the same as raising.
            _usedFatePoint++;
            _fateStat.AddValue(-1, true);
            _currentAdd -= _addPoint;
            UpdateReviewData();
            _modifyEvent.Raise();
        }

        private void UpdateReviewData()
        {
            int value = _default + _currentAdd;
            // Only the displayed value is clamped to the range 0 to Max; _currentAdd itself is not
            // clamped.
            value = Mathf.Clamp(value, 0, _stat.Max);

            // Types not listed leave the text as it was. The two level-based cases show a
            // localized level name picked by GameStatUtils instead of the number.
            switch (_stat.PropertyType)
            {
                case GameStatPropertyType.一般:
                case GameStatPropertyType.無:
                    _valueText.text = value.ToString();
                    break;
                case GameStatPropertyType.陰陽:
                case GameStatPropertyType.善惡:
                    int max = _stat.Max;
                    int level = GameStatUtils.GetGameStatLevel(value, max, _stat.LevelLength);
                    string displayText = _stat.LevelText[level];
                    _valueText.text = LocalizationManager.Instance.LocaleResolver.GetString("StatLevel/" + displayText);
                    break;
            }

            if (value != _default)
            {
                _valueText.color = _modifyColor;
            }
            else
            {
                _valueText.color = _defaultColor;
            }

            UpdateBarDisplay(value, _stat.Max);
            UpdateButton();
        }

        private void UpdateBarDisplay(int value, int max)
        {
            // Multiplying by 1.0f forces float division: 30 of 100 gives 0.3 rather than integer
            // 0.
            float bar = value * 1.0f / max;
            _barImage.fillAmount = bar;
        }

        /// <summary>
        /// Add is disabled at or above Max, and minus is disabled when one more step would go below 0. When the fate pool
        /// is 0, both are disabled whatever the value is.
        /// </summary>
        public void UpdateButton()
        {
            // Example with _addPoint 1 and Max 100: a default of 0 with no change gives 0 - 1 < 0,
            // so minus is off and add is on. A total of 100 turns add off and minus on.
            int tempValue = _default + _currentAdd;
            if (tempValue >= _stat.Max)
            {
                _addButton.enabled = false;
                if (!_disableMinus)
                {
                    _minusButton.enabled = true;
                }
            }
            else if (tempValue - _addPoint < 0)
            {
                _addButton.enabled = true;
                if (!_disableMinus)
                {
                    _minusButton.enabled = false;
                }
            }
            else
            {
                _addButton.enabled = true;
                if (!_disableMinus)
                {
                    _minusButton.enabled = true;
                }
            }

            // Runs last so an empty pool overrides the range checks above, for both buttons.
            if (_fateStat.FinalValue == 0)
            {
                _addButton.enabled = false;
                _minusButton.enabled = false;
            }
        }

        public void OnSelect(BaseEventData eventData)
        {
            // Selection and pointer hover share one highlight, and leaving by either route hides
            // it.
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
