/*
 * Displays one upgrade item as a toggle button. On Awake, Init fetches the item for _itemType from
 * PlayerStatManagerData and registers its key as the current upgrade item for that type. It then
 * has the item refresh its status and writes the name, the level count, both progress bars and the
 * icon. The toggle raises the selection event with this button when turned on and with null when
 * turned off.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;

using OBB.Framework.ScriptableEvent;

namespace Mortal.Core
{
public class UpgradeItemButton : MonoBehaviour
{
    [SerializeField]
    private UpgradeItemData _data;
    [SerializeField]
    private UpgradeItemType _itemType = UpgradeItemType.毒術;
    [SerializeField]
    private UpgradeItemButtonEvent _onSelectedEvent;
    [SerializeField]
    private Text _nameText;
    [SerializeField]
    private Text _levelText;
    [SerializeField]
    private Image _levelProgress;
    [SerializeField]
    private Image _pointProgress;
    [SerializeField]
    private Text _layerText;
    [SerializeField]
    private Image _iconImage;
    public UpgradeItemData Data{get{return _data;}}
    //==================================================================
    private void Awake() 
    {
        Init();
    }
    //==================================================================
    public void Init()
    {
        UpdateItemData();
        // The data refreshes its own status before UpdateStatus reads level and progress values
        // from it.
        _data.UpdateStatus();
        UpdateStatus();
    }
    //==================================================================
    private void UpdateItemData()
    {
        var playerStats = PlayerStatManagerData.Instance;
        _data = playerStats.GetUpgradeItem(_itemType);
        playerStats.SetCurrentUpgradeItem(_itemType, _data.Key);
    }
    //==================================================================
    public void UpdateStatus()
    {
        _nameText.text = LocalizationManager.Instance.LocaleResolver.GetString(_data.GetNameKey());
        int current = _data.CurrentLevel;
        int counts = _data.LevelCounts;
        _levelText.text = string.Format("{0} / {1}",current, counts);
        _levelProgress.fillAmount = _data.CurrentLevelProgress;
        _pointProgress.fillAmount = _data.CurrentPointProgress;
        _iconImage.sprite = _data.Icon;
    }
    //==================================================================
    // Toggle Event
    public void OnItemSelecteed(bool value)
    {
        if(value){
            _onSelectedEvent.Raise(this);
        }else{
            _onSelectedEvent.Raise(null);
        }
    }

}
}
