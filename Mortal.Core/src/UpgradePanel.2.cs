/*
 * Runs the upgrade screen. Open loads the per-opening allowance into _currentCount, shows the
 * panel, and yields until the close button sets _pressClose. Selecting an item through
 * UpdateCurrentSelectedItem fills the detail panel with UpdateStatus and sets the upgrade button
 * with UpdateButton. Each accepted upgrade spends one point from _pointData, the item's CostMoney
 * from _moneyData and one from _currentCount, then plays a light and trail animation before
 * refreshing. The develop and other-panel hooks turn off the close hotkey and the scroll window
 * while another panel is in front, and refresh the selection when that panel closes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using NaughtyAttributes;
using UnityEngine.InputSystem;
using DG.Tweening;
using System.Text;

namespace Mortal.Core
{
    public class UpgradePanel : MonoBehaviour
    {
        [SerializeField]
        private InputActionAsset _inputActionAsset;

        /// <summary>
        /// GetSummary of this collection, rounded to an integer, sets how many upgrades each
        /// opening allows, and it is shown as the maximum in _maxCountText.
        /// </summary>
        [SerializeField,
            Label("次數")]
        private StatConvertCollectionData _maxDataConvert;

        /// <summary>
        /// An upgrade needs FinalValue above zero and subtracts exactly one.
        /// </summary>
        [SerializeField,
            Label("鍛造點數")]
        private GameStat _pointData;

        /// <summary>
        /// Must hold at least the selected item's CostMoney, and that amount is subtracted for each
        /// upgrade.
        /// </summary>
        [SerializeField,
            Label("銀兩")]
        private GameStat _moneyData;

        [SerializeField,
            Label("預設選項")]
        private Toggle _defaultToggle;

        [SerializeField,
            Header("面板")]
        private CommonPanel _commonPanel;

        /// <summary>
        /// Init hides every entry and then shows the first, so this array needs at least one
        /// element.
        /// </summary>
        [SerializeField,
            Label("面板")]
        private CommonPanel[] _panels;

        [SerializeField]
        private Toggle[] _toggleButtons;

        /// <summary>
        /// Shows the selected item's details and becomes the parent of each flying light trail.
        /// </summary>
        [SerializeField,
            Label("詳細面板")]
        private CommonPanel _detailPanel;

        [SerializeField,
            Label("開發面板")]
        private DevelopPanel _developPanel;

        [SerializeField,
            Label("訊息")]
        private GameMessagePanel _messagePanel;

        [SerializeField]
        private ScrollWindowBackground _scrollWindow;

        [SerializeField,
            Label("升級音效")]
        private SoundData _levelSound;

        [SerializeField, Header("按鈕"),
            Label("升級按鈕")]
        private Button _upgradeButton;
        
        [SerializeField,
            Label("升級按鈕")]
        private MenuToggleButton _upgradeMenuToggleButton;

        [SerializeField,
            Label("開發按鈕")]
        private Button _developButton;

        [SerializeField,
            Label("關閉")]
        private Button _closeButton;
        
        [SerializeField]
        private InputButton _inputCloseButton;

        [SerializeField, Header("文字"),
            Label("名稱")]
        private Text _nameText;

        [SerializeField,
            Label("等級")]
        private Text _levelText;

        [SerializeField,
            Label("等級進度")]
        private Image _levelProgress;

        [SerializeField,
            Label("點數進度")]
        private Image _pointProgress;

        [SerializeField,
            Label("點數文字")]    
        private Text _pointText;

        [SerializeField]
        private Text _layerText;

        [SerializeField,
            Label("花費銀兩")]
        private Text _moneyText;

        [SerializeField,
            Label("圖示")]    
        private Image _iconImage;

        [SerializeField,
            Label("下一級")]
        private Text _nextLevelText;

        [SerializeField,
            Label("決鬥")]
        private Text _combatDescText;

        [SerializeField,
            Label("戰役")]
        private Text _battleDescText;

        [SerializeField,
            Label("說明")]    
        private Text _descText;

        [SerializeField,
            Label("最大次數")]
        private Text _maxCountText;

        [SerializeField,
            Label("光點起點")]
        private RectTransform _lightStart;

        [SerializeField,
            Label("光點終點")]
        private RectTransform _lightEnd;

        /// <summary>
        /// The number of seconds the trail tween takes to travel from _lightStart to _lightEnd.
        /// </summary>
        [SerializeField, Header("光源"),
            Label("光點速度")]
        private float _lightDuration = 1.0f;

        [SerializeField,
            Label("動畫曲線")]
        private Ease _lightEase = Ease.Linear;

        [SerializeField,
            Label("光點Prefab")]
        private GameObject _lightPointTrailPrefab;

        [SerializeField,
            Label("字光源")]
        private LightController _textLightController;

        [SerializeField,
            Label("經驗光源")]
        private LightController _pointsLightController;

        /// <summary>
        /// Upgrades left in this opening: Open sets it, each upgrade lowers it by one, and the
        /// button stays off once it reaches zero.
        /// </summary>
        private int _currentCount;
        /// <summary>
        /// Null when nothing is selected. UpdateStatus, UpdateButton and DisplayWarnMessage read
        /// its Data without checking for null, so every caller tests it first.
        /// </summary>
        private UpgradeItemButton _currentSelectedItem;
        /// <summary>
        /// The close button sets this, and the WaitUntil in Open polls it.
        /// </summary>
        private bool _pressClose;
        private int _currentToggleIndex;

        private InputAction _navRight_1;
        private InputAction _navLeft_1;

        /// <summary>
        /// Only the close, upgrade and develop buttons get listeners here; the selection arrives
        /// from outside through UpdateCurrentSelectedItem.
        /// </summary>
        private void Awake()
        {
            _closeButton.onClick.AddListener(CloseButtonClick);
            _upgradeButton.onClick.AddListener(UpgradeButtonClick);
            _developButton.onClick.AddListener(DevelopButtonClick);
        }

        /// <summary>
        /// Passes the selected item's data to the develop panel before showing it and asking it to
        /// refresh; with no selection it does nothing.
        /// </summary>
        private void DevelopButtonClick()
        {
            if(_currentSelectedItem != null)
            {
                var localeManager = LocalizationManager.Instance;
                _developPanel.SetCurrentItem(_currentSelectedItem.Data);
                _developPanel.Show(true);
                _developPanel.UpdatePanel();
            }
        }

        private void UpgradeButtonClick()
        {
            // Silver is checked here as well as in UpdateButton, which decides when the button is
            // interactable.
            if(_currentSelectedItem != null
                && _pointData.FinalValue > 0
                && _moneyData.FinalValue >= _currentSelectedItem.Data.CostMoney
                && _currentCount > 0 
                && !_currentSelectedItem.Data.IsMaxLevel)
            {
                // The checks above read values that any still-running earlier upgrade has already
                // reduced, since deductions happen before the animation, so quick repeated clicks
                // cannot spend past the points, silver or allowance.
                HandleUpgradeItem();
            }
        }

        private void CloseButtonClick()
        {
            _pressClose = true;
        }

        /// <summary>
        /// Needs a selection. Both branches call Init on the menu toggle after SetActive, so its
        /// state is rebuilt either way. Example: 2 points, 150 silver and a CostMoney of 200 leave
        /// the button off.
        /// </summary>
        private void UpdateButton()
        {
            if(_pointData.FinalValue > 0 
                && _moneyData.FinalValue >= _currentSelectedItem.Data.CostMoney 
                && !_currentSelectedItem.Data.IsMaxLevel
                && _currentCount > 0)
            {
                _upgradeButton.interactable = true;
                _upgradeMenuToggleButton.SetActive(true);
                _upgradeMenuToggleButton.Init();
            }
            else
            {
                _upgradeButton.interactable = false;
                _upgradeMenuToggleButton.SetActive(false);
                _upgradeMenuToggleButton.Init();
            }
        }

        /// <summary>
        /// Creates the trail at _lightStart inside the detail panel and leaves all spending and
        /// animation to the coroutine.
        /// </summary>
        private void HandleUpgradeItem()
        {
            var start = _lightStart.anchoredPosition;
            var end = _lightEnd.anchoredPosition;

            var obj = Instantiate(_lightPointTrailPrefab);
            // SetParent keeps the world position by default, so anchoredPosition is set after
            // parenting to place the trail in the detail panel's space.
            obj.transform.SetParent(_detailPanel.transform);
            var rectTransform = obj.GetComponent<RectTransform>();
            rectTransform.anchoredPosition = start;

            StartCoroutine(StartHandleUpgarde(obj, end, _lightDuration));
        }

        /// <summary>
        /// The cost and the item are captured before the first yield, so the refresh at the end
        /// targets the upgraded item even if the selection changes during the animation. Example: 3
        /// points, 500 silver, a cost of 200 and an allowance of 2 become 2, 300 and 1 after one
        /// run.
        /// </summary>
        private IEnumerator StartHandleUpgarde(GameObject obj, Vector3 end, float speed)
        {
            // One step: it is both the amount passed to Upgrade and the points and allowance
            // spent.
            int point = 1;
            int cost = _currentSelectedItem.Data.CostMoney;
            var item = _currentSelectedItem;

            //升級
            var levelup = _currentSelectedItem.Data.Upgrade(point);
            //扣除點數
            _pointData.AddValue(point * -1, true);
            //扣除金錢
            _moneyData.AddValue(cost * -1, true);
            //剩餘次數
            _currentCount = _currentCount - point;

            //若升等
            if(levelup)
            {
                //若尚未發展過則設定已發展(為了NEW Icon)
                if(!_currentSelectedItem.Data.AlreadyDevelop)
                {
                    _currentSelectedItem.Data.SetAlreadyDevelop(true);
                }

                // When a level-up reaches max level, each ItemModify entry shows a localized
                // message keyed by its Id, for example Story/M_Add_Misc_3 for Id 3, and then runs
                // ModifyCount; a null ItemModify skips this.
                if(_currentSelectedItem.Data.IsMaxLevel && _currentSelectedItem.Data.ItemModify != null)
                {
                    foreach(var modify in _currentSelectedItem.Data.ItemModify)
                    {
                        var key = $"Story/M_Add_Misc_{modify.Id}";
                        var message = LocalizationManager.Instance.LocaleResolver.GetString(key);
                        _messagePanel.DisplayMessage(message);
                        modify.ModifyCount();
                    }
                }
            }

            //字發光
            yield return _textLightController.StartLight();

            //飛光點
            var trailRectTransform = obj.GetComponent<RectTransform>();
            // WaitForCompletion resumes the coroutine only after the tween ends, so the trail is
            // destroyed at its end point.
            yield return trailRectTransform.DOAnchorPos(end, _lightDuration).SetEase(_lightEase).WaitForCompletion();

            Destroy(obj.gameObject);

            //Play level sound
            if(levelup)
            {
                // The level sound plays only on a level-up and only after the trail has arrived.
                SoundManager.Instance.PlaySound(_levelSound.Key);
            }

            //更新訊息
            item.Data.UpdateStatus();
            //更新內容
            item.UpdateStatus();
            // The captured item is refreshed even if it has been deselected, but the panel and
            // button are redrawn only while something is selected, because UpdateStatus and
            // UpdateButton need a selection.
            if(_currentSelectedItem != null)
            {
                //更新介面
                UpdateStatus();
                //更新按鈕
                UpdateButton();
            }

            //經驗條發光
            yield return _pointsLightController.StartLight();
        }

        /// <summary>
        /// A null button hides the detail panel; otherwise the panel is filled and the button state
        /// set before it is shown.
        /// </summary>
        public void UpdateCurrentSelectedItem(UpgradeItemButton button)
        {
            _currentSelectedItem = button;
            if(_currentSelectedItem != null)
            {
                UpdateStatus();
                UpdateButton();
                ShowContainer(true);
            }
            else
            {
                ShowContainer(false);
            }
        }

        public void ShowContainer(bool show)
        {
            _detailPanel.Show(show);
        }

        /// <summary>
        /// Run this as a coroutine; it ends only after the close button is pressed. _pressClose is
        /// cleared first so an earlier close does not end it at once. Mathf.RoundToInt rounds
        /// halves to even, so a summary of 2.5 allows 2 upgrades.
        /// </summary>
        public IEnumerator Open()
        {
            _pressClose = false;
            //points max count
            _currentCount = Mathf.RoundToInt(_maxDataConvert.GetSummary());

            _commonPanel.Show(true);

            yield return new WaitUntil(() => _pressClose);

            _commonPanel.Show(false);
        }

        /// <summary>
        /// Turns on the default toggle, hides each panel and shows _panels[0]; an empty array
        /// throws here.
        /// </summary>
        private void Init()
        {
            _defaultToggle.isOn = true;
            foreach(var panel in _panels)
            {
                panel.Show(false);
            }

            _panels[0].Show(true);
        }

        /// <summary>
        /// The tabs are reset before the scroll window's Open coroutine starts.
        /// </summary>
        public void OnPanelOpen()
        {
            Init();
            StartCoroutine(_scrollWindow.Open());
        }

        public void DevelopItemHandle()
        {
            
        }

        /// <summary>
        /// Each of the two buttons must carry an InputButton component, since GetComponent returns
        /// null otherwise and the SetActive calls would throw.
        /// </summary>
        public void OnDevelopPanelOpen()
        {
            ToggleHotKey(false);

            _scrollWindow.SetActive(false);

            _upgradeButton.GetComponent<InputButton>().SetActive(false);

            _developButton.GetComponent<InputButton>().SetActive(false);
        }

        /// <summary>
        /// Undoes OnDevelopPanelOpen, then re-inits the selected item and redraws the details and
        /// button so they show any change made through the develop panel.
        /// </summary>
        public void OnDevelopPanelClose()
        {
            ToggleHotKey(true);

            _scrollWindow.SetActive(true);
            
            if(_currentSelectedItem != null)
            {
                _currentSelectedItem.Init();
                UpdateStatus();
                UpdateButton();
            }

            _upgradeButton.GetComponent<InputButton>().SetActive(true);

            _developButton.GetComponent<InputButton>().SetActive(true);
        }

        public void ToggleHotKey(bool active)
        {
            _inputCloseButton.SetActive(active);
        }

        /// <summary>
        /// Works like the develop hooks but leaves the InputButtons on the upgrade and develop
        /// buttons active.
        /// </summary>
        public void OnOtherPanelOpen()
        {
            ToggleHotKey(false);

            _scrollWindow.SetActive(false);
        }

        public void OnOtherPanelClose()
        {
            ToggleHotKey(true);

            _scrollWindow.SetActive(true);

            if(_currentSelectedItem != null)
            {
                _currentSelectedItem.Init();
                UpdateStatus();
                UpdateButton();
            }
        }

        #region SetUIStatuses
        /// <summary>
        /// Fills every detail field from the selected item's data. The allowance line recomputes
        /// the rounded summary each time, for example showing 1/2 after one upgrade.
        /// </summary>
        private void UpdateStatus()
        {
            var localeManager = Mortal.Core.LocalizationManager.Instance;            
            var data = _currentSelectedItem.Data;

            //名稱
            _nameText.text = localeManager.LocaleResolver.GetString(data.GetNameKey());

            //角色等級            
            var current = data.CurrentLevel;
            var total = data.LevelCounts;
            _levelText.text = $"{current} / {total}";

            //等級點數(武器、毒物、武功等)
            if(data.IsMaxLevel)
            {
                _pointText.text = $"MAX";
            }
            else
            {
                var level = data.GetCurrentItemLevel();
                // Example: 30 points toward a 100-point level shows "30 / 100". At max level this
                // branch is skipped and the current level's data is not read.
                _pointText.text = $"{data.CurrentPoints} / {level.LevelPoints}";
            }

            //等級進度
            _levelProgress.fillAmount = data.CurrentLevelProgress;

            //點數進度
            _pointProgress.fillAmount = data.CurrentPointProgress;

            //圖示
            _iconImage.sprite = data.Icon;

            //金錢
            _moneyText.text = data.CostMoney.ToString();

            //警告訊息
            DisplayWarnMessage();

            //決鬥關係
            SetRelationDescInfo(_combatDescText, data.CombatRelationItem);

            //戰役關係
            SetRelationDescInfo(_battleDescText, data.BattleRelationItem);

            //說明
            _descText.text = localeManager.LocaleResolver.GetString(data.GetDescKey());

            //最大次數
            _maxCountText.text = $"{_currentCount}/{Mathf.RoundToInt(_maxDataConvert.GetSummary())}";
        }

        /// <summary>
        /// Each relation item adds one line: its localized text formatted with GetValueArray when
        /// CheckValue passes, or ？？？ when it does not, so hidden entries still take a line. An
        /// empty array shows System/NA.
        /// </summary>
        private void SetRelationDescInfo(Text textComponent, UpgradeRelationItem[] items)
        {
            var localeManager = LocalizationManager.Instance;
            var desc = new StringBuilder();
            textComponent.text = "";

            foreach(var item in items)
            {
                //檢查是否能顯示
                if(item.CheckValue())
                {
                    var str = localeManager.LocaleResolver.GetString(item.GetDescKey());
                    var arr = item.GetValueArray();
                    // string.Format throws FormatException when the text refers to more arguments
                    // than the array holds.
                    var text = string.Format(str, arr);
                    desc.AppendLine(text);
                }
                else
                {
                    desc.AppendLine("？？？");
                }
            }

            if(desc.Length > 0)
            {
                textComponent.text = desc.ToString();
            }
            else
            {
                textComponent.text = localeManager.LocaleResolver.GetString("System/NA");
            }
        }

        /// <summary>
        /// Only missing points and missing silver produce lines here. An exhausted allowance or max
        /// level turns the button off in UpdateButton without any warning, and with neither warning
        /// _nextLevelText is hidden.
        /// </summary>
        private void DisplayWarnMessage()
        {
            var localeManager = LocalizationManager.Instance;
            var desc = new StringBuilder();

            if(_pointData.FinalValue <= 0)
            {
                desc.AppendLine(localeManager.LocaleResolver.GetString("System/NoPoint"));
            }
            if(_moneyData.FinalValue < _currentSelectedItem.Data.CostMoney)
            {
                desc.AppendLine(localeManager.LocaleResolver.GetString("System/NoMoney"));
            }

            if(desc.Length == 0)
            {
                _nextLevelText.gameObject.SetActive(false);
            }
            else
            {
                _nextLevelText.text = desc.ToString();
                _nextLevelText.gameObject.SetActive(true);
            }
        }

        #endregion
        
    }
}
