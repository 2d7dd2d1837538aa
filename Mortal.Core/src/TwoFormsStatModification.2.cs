/*
 * Pops up a temporary notice for a stat change. Setup, which needs Awake to have fetched the
 * CanvasGroup, fills the title, bar and needle with the value after the change. It also sets the
 * sign word, level text and colour, and plays an icon animation scaled by the size of the change.
 * Finally it starts a coroutine that fades in, holds, fades out and destroys the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Core
{
    public class TwoFormsStatModification : MonoBehaviour, IStatModification
    {
        [SerializeField, NaughtyAttributes.Label("顯示時間")] private float _displayTime = 5f;
        [SerializeField] private Text _titleText;
        [SerializeField] private Image _barImage;
        [SerializeField] private Slider _niddleSlider;
        [SerializeField] private Text _signText;
        [SerializeField] private Text _valueText;
        [SerializeField, NaughtyAttributes.Label("上升顏色")] private Color _plusColor = Color.white;
        [SerializeField, NaughtyAttributes.Label("下降顏色")] private Color _minusColor = Color.white;
        [SerializeField] private StatModifyIconController _iconController;
        [SerializeField] private bool _debug;

        private CanvasGroup _canvasGroup;
        private int _addValue;
        private int _currentValue;
        private int _maxValue;

        private void Awake()
        {
            _canvasGroup = GetComponent<CanvasGroup>();
            // GetComponent needs a CanvasGroup on the same object, and the notice stays hidden
            // until DisplayCoroutine fades it in.
            _canvasGroup.alpha = 0; 
        }
        private void Update()
        {
        }

        public void Setup(GameStat stat, int addValue)
        {
            string nameKey = stat.GetLocaleKey();
            string locale = LocalizationManager.Instance.LocaleResolver.GetString(nameKey);
            _titleText.text = locale;
            _maxValue = stat.Max;
            _currentValue = stat.FinalValue;
            _addValue = addValue;
            // Uses the unclamped sum: current 40, change 10 and max 100 give 0.5. Out-of-range
            // results are limited by the fill amount's and slider's own ranges.
            float pct = (_currentValue + addValue) * 1f / _maxValue;
            _barImage.fillAmount = pct;
            _niddleSlider.value = pct;
            UpdateSign(addValue);
            UpdateValueText(stat, addValue);
            UpdateIcon(addValue);

            StartCoroutine(DisplayCoroutine());
        }

        private IEnumerator DisplayCoroutine()
        {
            // Alpha grows by deltaTime each frame, so the fade-in and fade-out each take about one
            // second, with _displayTime seconds in between.
            while(_canvasGroup.alpha < 1)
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
            // Zero counts as a fall here, since any value not above 0 gets the second label.
            var text = (value > 0) ? "上升" : "下降";
            _signText.text = text;
        }
        private void UpdateIcon(int value)
        {
            // Mathf.Sign returns 1 for zero, so a change of 0 passes 1 to PlayAnimation. Tiers are
            // 1 for up to 3, 2 for up to 6, and 3 beyond that, carrying the sign. For example, -5
            // gives -2 and 8 gives 3.
            var index = Mathf.RoundToInt(Mathf.Sign(value));
            var comparer = 0;
            var abs = Mathf.Abs(value);

            if (abs <= 3)
            {
                comparer = 1; 
            }
            else if (abs <= 6)
            {
                comparer = 2;
            }
            else
            {
                comparer = 3;
            }

            comparer *= index;
            _iconController.PlayAnimation(comparer);
        }

        private void UpdateValueText(GameStat stat, int addValue)
        {
            // The level comes from the value after the change, clamped to 0..Max, so FinalValue 95
            // plus 10 with Max 100 is rated at 100.
            int level = GameStatUtils.GetGameStatLevel(Mathf.Clamp(stat.FinalValue + addValue, 0, stat.Max), stat.Max, stat.LevelLength);
            var key = $"StatLevel/{stat.LevelText[level]}";
            var locale = LocalizationManager.Instance.LocaleResolver.GetString(key); 

            _valueText.text = locale;
            _valueText.color = (addValue > 0) ? _plusColor : _minusColor;
        }
    }

}
