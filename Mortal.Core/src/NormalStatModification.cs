/*
 * Shows a temporary popup for a change to a game stat: a localized title, a bar filled to the
 * resulting value, rise or fall text, a colored value and an arrow icon. Setup fills everything in
 * and starts a coroutine that fades a CanvasGroup in, waits, fades it out and destroys the object.
 * The CanvasGroup must be on the same GameObject.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Core
{
    public class NormalStatModification : MonoBehaviour, IStatModification
    {
        [SerializeField] private Text _titleText;       //標題
        [SerializeField] private Image _barImage;       //顯示條
        [SerializeField] private Text _signText;        //上升、下降
        [SerializeField] private Text _valueText;       //數值
        [SerializeField] private StatModifyIconController _iconController;
        [SerializeField] private bool _debug;

        [SerializeField, NaughtyAttributes.Label("顯示時間")] private float _displayTime = 5.0f;
        [SerializeField, NaughtyAttributes.Label("上升顏色")] private Color _plusColor = Color.white;
        [SerializeField, NaughtyAttributes.Label("下降顏色")] private Color _minusColor = Color.white;
        private CanvasGroup _canvasGroup;

        private int _addValue;
        private int _currentValue;
        private int _maxValue;

        private void Awake()
        {
            _canvasGroup = GetComponent<CanvasGroup>();
            // Starts invisible, so the popup only appears through the fade in DisplayCoroutine.
            _canvasGroup.alpha = 0;
        }

        private void Update()
        {
            if (_debug)
            {
            }
        }

        public void Setup(GameStat stat, int addValue)
        {
            string key = stat.GetLocaleKey();
            string value = LocalizationManager.Instance.LocaleResolver.GetString(key);
            _titleText.text = value;

            _maxValue = stat.Max;
            _currentValue = stat.FinalValue;
            _addValue = addValue;

            // The result is clamped to the range 0 to Max. For example, FinalValue 80 plus 30 with
            // Max 100 gives 100, a full bar and the text "100". FinalValue 10 minus 25 gives 0.
            int resultStat = Mathf.Clamp(_currentValue + addValue, 0, _maxValue);
            float value2 = (float)resultStat / _maxValue;
            _barImage.fillAmount = value2;

            UpdateSign(addValue);

            UpdateValueText(resultStat, addValue);

            UpdateIcon(addValue);

            //開始計時
            StartCoroutine(DisplayCoroutine());
        }

        /// <summary>
        /// Alpha rises by deltaTime each frame, so each fade takes about one second, and the popup
        /// stays fully visible for _displayTime between the fades.
        /// </summary>
        private IEnumerator DisplayCoroutine()
        {
            while (_canvasGroup.alpha < 1)
            {
                _canvasGroup.alpha += Time.deltaTime;
                yield return null;
            }

            yield return new WaitForSeconds(_displayTime);

            while (_canvasGroup.alpha > 0)
            {
                _canvasGroup.alpha -= Time.deltaTime;
                yield return null;
            }

            Destroy(gameObject);
        }

        private void UpdateSign(int value)
        {
            // Only a positive change counts as a rise, so a change of 0 shows the fall text.
            string signText = value > 0 ? "上升" : "下降";
            _signText.text = signText;
        }

        //將增減值轉為索引值
        private void UpdateIcon(int value)
        {
            // Unity's Mathf.Sign returns 1 for 0, so a zero change gives a positive index.
            int offset = Mathf.RoundToInt(Mathf.Sign(value));
            int newValue = 0;
            int absValue = Mathf.Abs(value);

            // Changes of 1 to 3 map to 1, 4 to 6 map to 2, and more map to 3, with the sign of the
            // change applied. For example, +5 becomes 2 and -8 becomes -3.
            if (absValue <= 3)
            {
                newValue = 1;   //向上或向下
            }
            else if (absValue <= 6)
            {
                newValue = 2;   //雙箭頭
            }
            else
            {
                newValue = 3;   //三個箭頭
            }

            newValue *= offset;

            _iconController.PlayAnimation(newValue);
        }

        private void UpdateValueText(int value, int addValue)
        {
            // Shows the resulting clamped value, not the amount added, colored by the direction of
            // the change.
            _valueText.text = value.ToString();
            _valueText.color = addValue > 0 ? _plusColor : _minusColor;
        }
    }
}
