/*
 * Shows one upgrade item's status and a tooltip listing its relation effects. Each time the object
 * is enabled, UpdateStatus fetches the item for _itemType, registers it as current for that type
 * and refreshes it. It then fills the name, level and progress display and rebuilds the tooltip
 * text. The tip panel opens on pointer enter or UI selection and closes on pointer exit or
 * deselection. OnEnable relies on the localization manager cached in Awake, which Unity calls
 * first on the same object.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Mortal.Core
{
public class UpgradeItemInfoPanel : MonoBehaviour
                                    , IPointerEnterHandler
                                    , IPointerExitHandler
                                    , ISelectHandler
                                    , IDeselectHandler
{
    [SerializeField]
    private UpgradeItemData _data;
    [SerializeField]
    private UpgradeItemType _itemType = UpgradeItemType.毒術;
    [SerializeField]
    private Text _nameText;
    [SerializeField]
    private Text _levelText;
    [SerializeField]
    private Image _levelProgress;
    [SerializeField]
    private Image _pointProgress;
    [SerializeField]
    private Image _iconImage;
    [SerializeField]
    private CommonPanel _tipPanel;
    [SerializeField]
    private Text _tipText;
    private LocalizationManager _localizationManager;

    private void Awake() 
    {
        _localizationManager = LocalizationManager.Instance;
     }
    //==================================================================
    void OnEnable() 
    {
        UpdateStatus();    
    }
    //==================================================================
    public void UpdateStatus()
    {
        // data
        var playerStats = PlayerStatManagerData.Instance;
        _data = playerStats.GetUpgradeItem(_itemType);
        playerStats.SetCurrentUpgradeItem(_itemType, _data.Key);
        _data.UpdateStatus();
        // ui
        _nameText.text = _localizationManager.LocaleResolver.GetString(_data.GetNameKey());
        int current = _data.CurrentLevel;
        int counts = _data.LevelCounts;
        _levelText.text = string.Format("{0} / {1}",current, counts);
        _levelProgress.fillAmount = _data.CurrentLevelProgress;
        _pointProgress.fillAmount = _data.CurrentPointProgress;
        _iconImage.sprite = _data.Icon;

        SetRelationDescInfo();
    }
    //==================================================================
    public void OnPointerEnter(PointerEventData eventData)
    {
        _tipPanel.Show(true);
    }
    //==================================================================
    public void OnPointerExit(PointerEventData eventData)
    {
        _tipPanel.Show(false);
    }
    //==================================================================
    public void OnSelect(BaseEventData eventData)
    {
        _tipPanel.Show(true);
    }
    //==================================================================
    public void OnDeselect(BaseEventData eventData)
    {
        _tipPanel.Show(false);
    }
    //==================================================================
    private void SetRelationDescInfo()
    {
        // The text always starts with the item's name in 【】 brackets. Each non-null, non-empty
        // relation array then adds a localized section header and one line per relation.
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        _tipText.text = "";
        string name = _localizationManager.LocaleResolver.GetString(_data.GetNameKey());
        sb.AppendLine("【" + name + "】");
        if(_data.CombatRelationItem != null && _data.CombatRelationItem.Length > 0){
            List<string> list = new List<string>();
            foreach(var i in _data.CombatRelationItem) {
                // Relations whose CheckValue fails are listed as ？？？, so the count and order of
                // lines still match the array.
                if(i.CheckValue()){
                    string result = GetRelationInfoText(i);
                    list.Add(result);
                }else {
                    list.Add("？？？");
                }
            }
            if(list.Count > 0){
                string combat = _localizationManager.LocaleResolver.GetString("System/Combat");
                sb.AppendLine("[" + combat + "]");
                foreach(var item in list){
                    sb.AppendLine(item);
                }
            }
        }
        // Same layout as the combat section; a null or empty array adds nothing.
        if(_data.BattleRelationItem != null && _data.BattleRelationItem.Length > 0){
            List<string> list = new List<string>();
            foreach(var i in _data.BattleRelationItem) {
                if(i.CheckValue()){
                    string result = GetRelationInfoText(i);
                    list.Add(result);
                }else {
                    list.Add("？？？");
                }
            }
            if(list.Count > 0){
                string battle = _localizationManager.LocaleResolver.GetString("System/Battle");
                sb.AppendLine("[" + battle + "]");
                foreach(var item in list){
                    sb.AppendLine(item);
                }
            }
        }
        if(sb.Length > 0){
            _tipText.text = sb.ToString();
        }else{
            _tipText.text = _localizationManager.LocaleResolver.GetString("System/NA");
        }
    }
    //==================================================================
    private string GetRelationInfoText(UpgradeRelationItem item)
    {
        string locale = _localizationManager.LocaleResolver.GetString(item.GetDescKey());
        object[] values = item.GetValueArray();
        // The localized description's placeholders are filled from GetValueArray, so "{0}" takes
        // the first value. string.Format throws if a placeholder index goes past the end of the
        // array.
        return string.Format(locale, values);
    }
}
}
