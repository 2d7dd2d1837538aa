/*
 * Runs the develop screen for one upgrade item. UpdatePanel fills the header with the current
 * item's name, icon and level, rebuilds the list of its evolution candidates as toggle rows, and
 * sets the develop button. SetDetailItem records the chosen candidate and fills the detail panel
 * with its description, condition rows and refund amounts. Developing refunds the money and points
 * spent on the item of that type, resets it, makes the candidate the current upgrade item, raises
 * the develop event and redraws the panel. SetCurrentItem must come before UpdatePanel, since
 * UpdateList reads _currentItem without a null check.
 */
using System.Collections.Generic;

using NaughtyAttributes;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using OBB.Framework.ScriptableEvent;

namespace Mortal.Core
{
public class DevelopPanel : MonoBehaviour
{
    [SerializeField]
    [Label("觸發事件")]
    private GameEvent _itemDevelopEvent;
    [SerializeField]
    [Label("主面板")]
    private CommonPanel _commonPanel;
    [SerializeField]
    [Label("清單容器")]
    private Transform _listContainer;
    [SerializeField]
    [Label("項目Prefab")]
    private GameObject _itemPrefab;
    [SerializeField]
    [Label("按鈕群組")]
    private ToggleGroup _toggleGroup;
    [SerializeField]
    [Label("關閉按鈕")]
    private Button _closeButton;
    [SerializeField]
    [Label("銀兩")]
    private GameStat _moneyStat;
    [SerializeField]
    [Label("開發點數")]
    private GameStat _upgradePointStat;
    [SerializeField]
    [Label("升級音效")]
    private SoundData _levelSound;
    [SerializeField]
    [Label("名稱")]
    [Header("目前項目")]
    private Text _currentName;
    [SerializeField]
    [Label("等級")]
    private Text _currentLevel;
    [SerializeField]
    [Label("圖示")]
    private Image _currentIcon;
    [SerializeField]
    [Header("詳細面板")]
    [Label("面板")]
    private CommonPanel _detailPanel;
    [SerializeField]
    [Label("按鈕")]
    private Button _developButton;
    [SerializeField]
    [Label("開發按鈕")]
    private LongClickButton _devButton;
    [SerializeField]
    [Label("條件不足文字")]
    private GameObject _disableText;
    [SerializeField]
    [Label("按鈕")]
    private MenuToggleButton _developMenuButton;
    [SerializeField]
    [Label("名稱")]
    private Text _detailNameText;
    [SerializeField]
    [Label("圖示")]
    private Image _detailIcon;
    [SerializeField]
    [Label("描述")]
    private Transform _descContainer;
    [SerializeField]
    [Label("描述文字Prefab")]
    private GameObject _descTextPrefab;
    [SerializeField]
    [Label("條件")]
    private Transform _conditionContainer;
    [SerializeField]
    [Label("條件文字Prefab")]
    private GameObject _conditionTextPrefab;
    [SerializeField]
    [Label("歸還點數")]
    private Text _refundPointText;
    [SerializeField]
    [Label("歸還銀兩")]
    private Text _refundMoneyText;
    /// <summary>
    /// Candidate chosen in the list. It is set only by SetDetailItem with a non-null item and is
    /// kept when the detail panel is closed, so DevelopCurrentItem still acts on the last choice.
    /// </summary>
    private UpgradeDevelopItem _currentDevelopItem;
    /// <summary>
    /// Item whose evolution candidates are listed and whose level the condition checks compare
    /// with. DevelopCurrentItem replaces it with the developed candidate.
    /// </summary>
    private UpgradeItemData _currentItem;
    //==================================================================
    private void Awake() 
    {
        _developButton.onClick.AddListener(DevelopButtonClick);
        _closeButton.onClick.AddListener(CloseButtonClick);
    }
    //==================================================================
    private void DevelopButtonClick()
    {
        DevelopCurrentItem();
    }
    //==================================================================
    public void DevelopCurrentItem()
    {
        // Nothing happens until a candidate has been chosen through SetDetailItem.
        if(_currentDevelopItem != null){
            // Hides the long-click develop button; UpdateDetail shows it again only when a later
            // chosen candidate passes CanDevelop.
            _devButton.SetActive(false);
            var stats = PlayerStatManagerData.Instance;
            UpgradeItemType itemType = _currentDevelopItem.NextItem.ItemType;
            // The refund comes from the item stored for the candidate's type in the player stats,
            // not from _currentItem. It is read before ResetDevelop, so it reflects the state
            // before the reset.
            UpgradeItemData item = stats.GetUpgradeItem(itemType);
            int returnMoney = item.GetTotalReturnCostMoney();
            int returnPoint = item.GetTotalReturnCostPoints();
            _moneyStat.AddValue(returnMoney, false);
            _upgradePointStat.AddValue(returnPoint, false);
            item.ResetDevelop();
            // play sound
            SoundManager.Instance.PlaySound(_levelSound.Key);
            // Registers the candidate's key as the current upgrade item for its type, the same
            // call UpgradeItemButton and UpgradeItemInfoPanel make with the key of the item they
            // fetch.
            stats.SetCurrentUpgradeItem(itemType, _currentDevelopItem.NextItem.Key);
            _itemDevelopEvent.Raise();
            // _currentItem is switched before UpdatePanel, so the header and the list show the
            // developed item's level and its own candidates.
            SetCurrentItem(_currentDevelopItem.NextItem);
            _currentItem.Init();
            // List rows read NextItem.AlreadyDevelop to show their already-developed marker, and
            // this flag is set after Init.
            if(!_currentItem.AlreadyDevelop){
                _currentItem.SetAlreadyDevelop(true);
            }
            UpdatePanel();
            // Closes the detail panel; _currentDevelopItem still refers to the candidate just
            // developed.
            _detailPanel.Show(false);
        }
    }
    //==================================================================
    private void CloseButtonClick()
    {
        _commonPanel.Show(false);
    }
    //==================================================================
    private void UpdateCurrentSelectItem()
    {
        // Does nothing until SetCurrentItem has given a value. Example: CurrentLevel 3 shows
        // "Lv3".
        if(_currentItem != null){
            _currentName.text = LocalizationManager.Instance.LocaleResolver.GetString(_currentItem.GetNameKey());
            _currentIcon.sprite = _currentItem.Icon;
            int currentLevel = _currentItem.CurrentLevel;
            _currentLevel.text = string.Format("Lv{0}", currentLevel);
        }
    }
    //==================================================================
    public void SetCurrentItem(UpgradeItemData item)
    {
        _currentItem = item;
    }
    //==================================================================
    public void SetDetailItem(UpgradeDevelopItem item)
    {
        // A null item only hides the detail panel and keeps the previous _currentDevelopItem,
        // matching the null that DevelopItemPanel raises when its toggle turns off.
        if(item == null){
            _detailPanel.Show(false);
        }else{
            _currentDevelopItem = item;
            _detailPanel.Show(true);
            UpdateDetail();
            UpdateButton();
        }
    }
    //==================================================================
    private void UpdateDetail()
    {
        var statsData = PlayerStatManagerData.Instance;
        LocalizationManager l = LocalizationManager.Instance;
        // Old description rows are destroyed before a new one is added; Destroy is deferred to the
        // end of the frame, so the old rows remain until then.
        ClearChild(_descContainer);
        _detailIcon.sprite = _currentDevelopItem.NextItem.Icon;
        bool check = _currentDevelopItem.CheckConditions();
        // A candidate whose conditions fail is shown with a black icon and the "Develop/Unknown"
        // text in place of its name and description. It gets no condition rows, and the refund
        // texts keep whatever they showed before.
        if(check){
            // unlcok
            _detailIcon.color = new Color(1,1,1,1);
            _detailNameText.text = l.LocaleResolver.GetString(_currentDevelopItem.NextItem.GetNameKey());
            string desc = l.LocaleResolver.GetString(_currentDevelopItem.NextItem.GetDescKey());
            Instantiate(_descTextPrefab, _descContainer, false).GetComponent<Text>().text = desc;
        }else{
            string unknown = l.LocaleResolver.GetString("Develop/Unknown");
            _detailIcon.color = new Color(0,0,0,1); 
            _detailNameText.text = unknown;
            Instantiate(_descTextPrefab, _descContainer, false).GetComponent<Text>().text = unknown;
        }
        ClearChild(_conditionContainer);
        if(check){
            // 項目等級
            string p = string.Format(l.LocaleResolver.GetString("DevelopCondition/ItemLevel"), _currentDevelopItem.RequiredLevel);
            // Each row is ticked on its own. Example: required level 5 with a current level of 4
            // gives an unticked row.
            Instantiate(_conditionTextPrefab, _conditionContainer, false).GetComponent<DevelopItemConditionText>().Setup(p, _currentDevelopItem.RequiredLevel <= _currentItem.CurrentLevel);
            // 門派規模
            GameStat sectLvStat = statsData.Stats.Get(GameStatType.門派規模);
            string s = string.Format(l.LocaleResolver.GetString("DevelopCondition/FactionLevel"), _currentDevelopItem.NextItem.RequiredSectLevel);
            // The sect requirement compares the candidate's RequiredSectLevel with the FinalValue
            // of the 門派規模 stat.
            Instantiate(_conditionTextPrefab, _conditionContainer, false).GetComponent<DevelopItemConditionText>().Setup(s, _currentDevelopItem.NextItem.RequiredSectLevel <= sectLvStat.FinalValue);

            UpgradeItemType itemType = _currentDevelopItem.NextItem.ItemType;
            UpgradeItemData item = statsData.GetUpgradeItem(itemType);
            GameStatType pointType = _upgradePointStat.StatType;
            int returnMoney = item.GetTotalReturnCostMoney();
            int returnPoint = item.GetTotalReturnCostPoints();
            // The point label depends on the stat assigned as _upgradePointStat: 鍛造 uses the
            // forge-point text, and any other type uses the alchemy-point text.
            if(pointType == GameStatType.鍛造){
                string forgePointLocale = l.LocaleResolver.GetString("DevelopRefund/ForgePoint");
                _refundPointText.text = string.Format(forgePointLocale, returnPoint);
            }else{
                string alchemyPointLocale = l.LocaleResolver.GetString("DevelopRefund/AlchemyPoint");
                _refundPointText.text = string.Format(alchemyPointLocale, returnPoint);
            }
            string finalMoneyLocale = l.LocaleResolver.GetString("DevelopRefund/Money");
            _refundMoneyText.text = string.Format(finalMoneyLocale, returnMoney);
        }

        // The button and the disabled text are set even when the conditions fail; in that case
        // CanDevelop is false and the text is shown.
        bool canDevelop = CanDevelop();
        _devButton.SetActive(canDevelop);
        _disableText.SetActive(!canDevelop);
        if(canDevelop){
            _devButton.ActiveHoverObject();
        }
    }
    //==================================================================
    private void UpdateButton()
    {
        // Before any candidate is chosen, _developButton keeps its previous state.
        if(_currentDevelopItem != null){
            bool check = CanDevelop();
            _developButton.interactable = check;
            _developMenuButton.SetActive(check);
            _developMenuButton.Init();
        }
    }
    //==================================================================
    private bool CanDevelop()
    {
        // Requires three things: CheckConditions passes, the required level is not above the
        // current item's level, and the required sect level is not above the 門派規模 stat. Example:
        // required 5, current 5, sect requirement 2, stat 3 gives true. Because && short-circuits,
        // _currentItem is read only after CheckConditions passes.
        if(_currentDevelopItem != null){
            GameStat sectLvStat = PlayerStatManagerData.Instance.Stats.Get(GameStatType.門派規模);
            int capLevel = _currentDevelopItem.RequiredLevel;
            return _currentDevelopItem.CheckConditions() && (capLevel <= _currentItem.CurrentLevel) && (_currentDevelopItem.NextItem.RequiredSectLevel <= sectLvStat.FinalValue);
        }else{
            return false;
        }
    }
    //==================================================================
    public void Show(bool show)
    {
        // Opening or closing the panel always hides the detail panel, so it starts with no
        // candidate detail shown.
        _commonPanel.Show(show);
        _detailPanel.Show(false);
    }
    //==================================================================
    private List<Toggle> _list = new List<Toggle>();
    /// <summary>
    /// Starts a new toggle list instead of emptying the old one; the old toggles are destroyed
    /// together with their rows.
    /// </summary>
    private void ClearList()
    {
        _list = new List<Toggle>();
        ClearChild(_listContainer);
    }
    //==================================================================
    private void ClearChild(Transform transform)
    {
        // Since Destroy is deferred, the loop can walk the children without the set changing under
        // it.
        foreach(Transform child in transform){
            Destroy(child.gameObject);
        }
    }
    //==================================================================
    public void UpdatePanel()
    {
        // Order: the header first, then the list rebuild, then the button state, which uses the
        // kept _currentDevelopItem.
        UpdateCurrentSelectItem();
        UpdateList();
        UpdateButton();
    }
    //==================================================================
    private void UpdateList()
    {
        ClearList();
        var evolution = _currentItem.GetCurrentEvolutionItems();
        foreach(var item in evolution){
            AddItem(item);
        }
        // Select only gives the first row UI selection focus; it does not turn the toggle on.
        if(_list.Count > 0){
            _list[0].Select();
        }
    }
    //==================================================================
    private void AddItem(UpgradeDevelopItem item)
    {
        // Each row joins the shared toggle group, so at most one candidate row is on at a time.
        GameObject go = Instantiate(_itemPrefab,_listContainer.transform,false);
        Toggle toggle = go.GetComponent<Toggle>();
        toggle.group = _toggleGroup;
        DevelopItemPanel itemPanel = go.GetComponent<DevelopItemPanel>();
        itemPanel.Setup(item);
        _list.Add(toggle);
    }
}
}
