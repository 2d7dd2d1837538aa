/*
 * Shows one stat change as a popup that removes itself. Setup reads the stat's Max and FinalValue
 * and moves the bar and needle to the level after the change. It writes the rising or falling
 * label and the named level reached, in the matching colour, and plays an icon animation scaled by
 * the size of the change. It then starts the coroutine that fades the popup in, holds it for
 * _displayTime seconds, fades it out and destroys the object. Awake must set the alpha to 0 before
 * Setup so the fade-in starts from invisible.
 */
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;

using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

namespace Mortal.Core
{

public class TwoFormsStatModification : MonoBehaviour
                                        , IStatModification
{
    [SerializeField]
    [Label("顯示時間")]
    private float _displayTime = 5.0f;
    [SerializeField]
    private Text _titleText;
    [SerializeField]
    private Image _barImage;
    [SerializeField]
    private Slider _niddleSlider;
    [SerializeField]
    private Text _signText;
    [SerializeField]
    private Text _valueText;
    [SerializeField]
    [Label("上升顏色")]
    private Color _plusColor = Color.white;
    [SerializeField]
    [Label("下降顏色")]
    private Color _minusColor = Color.white;
    [SerializeField]
    private StatModifyIconController _iconController;
    [SerializeField]
    private bool _debug;
    /// <summary>
    /// Alpha is driven only by DisplayCoroutine and starts at 0 from Awake.
    /// </summary>
    private CanvasGroup _canvasGroup;
    private int _addValue;
    private int _currentValue;
    private int _maxValue;
    //==================================================================
    private void Awake() 
    {
        _canvasGroup = GetComponent<CanvasGroup>();
        _canvasGroup.alpha = 0;
    }
    //==================================================================
    private void Update()
    {
    }
    //==================================================================
    public void Setup(GameStat stat, int addValue)
    {
        string titleKey = stat.GetLocaleKey();
        string titleText = LocalizationManager.Instance.LocaleResolver.GetString(titleKey);
        _titleText.text = titleText;
        _maxValue = stat.Max;
        _currentValue = stat.FinalValue;
        _addValue = addValue;
        // Example: FinalValue 40, addValue 10, Max 100 gives 0.5 for both the bar and the needle.
        // The ratio is not clamped here, but Image.fillAmount and Slider clamp it to their ranges.
        float targetPercentage = ((_currentValue + addValue) * 1.0f) / _maxValue;
        _barImage.fillAmount = targetPercentage;
        _niddleSlider.value = targetPercentage;
        UpdateSign(addValue);
        UpdateValueText(stat, addValue);
        UpdateIcon(addValue);
        StartCoroutine(DisplayCoroutine());
    }
    //==================================================================
    private IEnumerator DisplayCoroutine()
    {
        // show
        while(_canvasGroup.alpha < 1.0f){
            // Alpha rises with elapsed time, so each fade takes about one second regardless of
            // frame rate.
            _canvasGroup.alpha += Time.deltaTime;
            yield return null;
        }
        yield return new WaitForSeconds(_displayTime);
        while(_canvasGroup.alpha > 0.0f){
            _canvasGroup.alpha -= Time.deltaTime;
            yield return null;
        }
        // The popup removes its own GameObject when the fade-out ends.
        Destroy(this.gameObject);
    }
    //==================================================================
    private void UpdateSign(int value)
    {
        // Any value not above zero, including zero, shows 下降.
        string signText = value > 0? "上升" : "下降";
        _signText.text = signText;
    }
    //==================================================================
    private void UpdateIcon(int value)
    {
        // Size bands: a magnitude up to 3 gives 1, up to 6 gives 2, and above that gives 3, then
        // the sign is applied. Examples: -5 gives -2 and 8 gives 3. Mathf.Sign returns 1 for 0, so
        // zero plays 1.
        int sign = Mathf.RoundToInt(Mathf.Sign(value));
        int direction = 0;
        int absValue = Mathf.Abs(value);
        if(absValue <= 3){direction = 1;}
        else if(absValue <= 6){direction = 2;}
        else{direction = 3;}
        direction = direction * sign;
        _iconController.PlayAnimation(direction);
    }
    //==================================================================
    private void UpdateValueText(GameStat stat, int addValue)
    {
        // The level index uses the value after the change, clamped to [0, Max]. Example: 95 + 10
        // with Max 100 uses 100. The index picks the LevelText entry that forms the "StatLevel/"
        // key.
        int index = GameStatUtils.GetGameStatLevel(Mathf.Clamp(stat.FinalValue + addValue, 0, stat.Max), stat.Max, stat.LevelLength);
        string locale = "StatLevel/"+stat.LevelText[index];
        string valueText = LocalizationManager.Instance.LocaleResolver.GetString(locale);
        _valueText.text = valueText;
        // Zero also uses the falling colour.
        _valueText.color = addValue > 0 ? _plusColor : _minusColor;
    }
}

}
