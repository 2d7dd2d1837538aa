/*
 * Runs an upgrade screen where the player selects an item and spends stat points plus money on it.
 * Open is a coroutine. It resets the close flag and sets the per-opening spend count from
 * _maxDataConvert. It then waits until the close button is pressed. UpdateCurrentSelectedItem sets
 * the shared _currentSelectedItem, and most other methods read it. The upgrade and next-level
 * buttons run the same guards before StartHandleUpgarde. That coroutine debits points, money and
 * the count at once, then animates a light trail and refreshes the item and panel. The develop and
 * other-panel hooks switch the close hotkey and scroll window input off and back on.
 */
using System.Collections;
using System.Text;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using NaughtyAttributes;
using UnityEngine.InputSystem;

namespace Mortal.Core
{
    public class UpgradePanel : MonoBehaviour 
    {
        [SerializeField] private InputActionAsset _inputActionAsset;

        /// <summary>
        /// Its summary, rounded to an int, sets how many points may be spent per opening and is the
        /// total shown in _maxCountText.
        /// </summary>
        [SerializeField, Label("次數")] private StatConvertCollectionData _maxDataConvert;
        /// <summary>
        /// Point and money stats debited by every upgrade; the guards read their FinalValue.
        /// </summary>
        [SerializeField, Label("鍛造點數")] private GameStat _pointData;
        [SerializeField, Label("銀兩")] private GameStat _moneyData;

        [SerializeField, Label("預設選項")] private Toggle _defaultToggle;

        [Header("面板")]
        [SerializeField] private CommonPanel _commonPanel;
        /// <summary>
        /// Init hides every entry and then shows index 0, so this array needs at least one panel.
        /// </summary>
        [SerializeField, Label("面板")] private CommonPanel[] _panels;
        [SerializeField] private Toggle[] _toggleButtons;

        [SerializeField, Label("詳細面板")] private CommonPanel _detailPanel;
        [SerializeField, Label("開發面板")] private DevelopPanel _developPanel;
        [SerializeField, Label("訊息")] private GameMessagePanel _messagePanel;
        [SerializeField] private ScrollWindowBackground _scrollWindow;

        /// <summary>
        /// Played only when an upgrade raises the level, and only after the light animation ends.
        /// </summary>
        [SerializeField, Label("升級音效")] private SoundData _levelSound;

        [Header("按鈕")]
        [SerializeField, Label("升級按鈕")] private Button _upgradeButton;
        [SerializeField, Label("升級按鈕")] private MenuToggleButton _upgradeMenuToggleButton;
        [SerializeField, Label("下一級按鈕")] private Button _nextLevelButton;
        [SerializeField, Label("下一級按鈕")] private MenuToggleButton _nextLevelMenuToggleButton;
        [SerializeField, Label("開發按鈕")] private Button _developButton;
        [SerializeField, Label("關閉")] private Button _closeButton;
        [SerializeField] private InputButton _inputCloseButton;

        [Header("文字")]
        [SerializeField, Label("名稱")] private Text _nameText;
        [SerializeField, Label("等級")] private Text _levelText;
        [SerializeField, Label("等級進度")] private Image _levelProgress;
        [SerializeField, Label("點數進度")] private Image _pointProgress;
        [SerializeField, Label("點數文字")] private Text _pointText;
        [SerializeField] private Text _layerText;

        [SerializeField, Label("花費銀兩")] private Text _moneyText;
        [SerializeField, Label("圖示")] private Image _iconImage;

        [SerializeField, Label("下一級")] private Text _nextLevelText;
        [SerializeField, Label("決鬥")] private Text _combatDescText;
        [SerializeField, Label("戰役")] private Text _battleDescText;
        [SerializeField, Label("說明")] private Text _descText;
        [SerializeField, Label("最大次數")] private Text _maxCountText;

        /// <summary>
        /// These anchored positions are read at each upgrade and copied onto a light parented under
        /// _detailPanel.
        /// </summary>
        [SerializeField, Label("光點起點")] private RectTransform _lightStart;
        [SerializeField, Label("光點終點")] private RectTransform _lightEnd;
        [Header("光源")]
        [SerializeField, Label("光點速度")] private float _lightDuration = 1f;
        [SerializeField, Label("動畫曲線")] private Ease _lightEase = Ease.Linear;
        [SerializeField, Label("光點Prefab")] private GameObject _lightPointTrailPrefab;

        /// <summary>
        /// Points still spendable in this opening; Open sets it, and each upgrade subtracts the
        /// points it spent.
        /// </summary>
        private int _currentCount;
        /// <summary>
        /// Null means nothing is selected. UpdateButton, UpdateStatus, GetAffordablePoints and
        /// DisplayWarnMessage dereference it without checking, so their callers check first.
        /// </summary>
        private UpgradeItemButton _currentSelectedItem;

        /// <summary>
        /// Polled by Open's WaitUntil; setting it true ends that coroutine and hides the panel.
        /// </summary>
        private bool _pressClose;
        private int _currentToggleIndex;

        private InputAction _navRight_1;
        private InputAction _navLeft_1;

        /// <summary>
        /// Listeners are added once here, so every click reaches its handler for the component's
        /// lifetime.
        /// </summary>
        private void Awake()
        {
            _closeButton.onClick.AddListener(CloseButtonClick);
            _upgradeButton.onClick.AddListener(UpgradeButtonClick);
            _developButton.onClick.AddListener(DevelopButtonClick);
            _nextLevelButton.onClick.AddListener(NextLevelButtonClick);
        }

        /// <summary>
        /// Hands the selected item's data to the develop panel, then shows and refreshes it; the
        /// click does nothing without a selection.
        /// </summary>
        private void DevelopButtonClick()
        {
            if (_currentSelectedItem == null)
            {
                return;
            }

            var localizationManager = LocalizationManager.Instance;
            _developPanel.SetCurrentItem(_currentSelectedItem.Data);
            _developPanel.Show(true);
            _developPanel.UpdatePanel();
        }

        /// <summary>
        /// Repeats the conditions UpdateButton uses to enable this button, so a click is rejected
        /// even if the button is still interactable. The null check comes first because every later
        /// check dereferences the selection.
        /// </summary>
        private void UpgradeButtonClick()
        {
            if (_currentSelectedItem == null)
            {
                return;
            }
            if (_pointData.FinalValue <= 0) //沒有點數時
            {
                return;
            }
            if (_currentCount <= 0) //超過次數時
            {
                return;
            }

            // This is 0 only when money cannot cover one point at CostMoney, which matches
            // UpdateButton's money >= cost test for positive costs.
            int affordable = GetAffordablePoints();
            if (affordable <= 0) //金錢不足
            {
                return;
            }
            if (_currentSelectedItem.Data.IsMaxLevel) //已經滿級
            {
                return;
            }
            HandleUpgradeItem();
        }

        /// <summary>
        /// Same guards as UpgradeButtonClick, but the accepted click spends up to what the next
        /// level needs instead of a single point.
        /// </summary>
        private void NextLevelButtonClick()
        {
            if (_currentSelectedItem == null)
            {
                return;
            }
            if (_pointData.FinalValue <= 0) //沒有點數時
            {
                return;
            }
            if (_currentCount <= 0) //超過次數時
            {
                return;
            }

            int affordable = GetAffordablePoints();
            if (affordable <= 0) //金錢不足
            {
                return;
            }
            if (_currentSelectedItem.Data.IsMaxLevel) //已經滿級
            {
                return;
            }
            HandleUpgradeNextItem();
        }

        /// <summary>
        /// Only sets the flag; Open's WaitUntil notices it on a later frame and hides the panel.
        /// </summary>
        private void CloseButtonClick()
        {
            _pressClose = true;
        }

        /// <summary>
        /// Enables or disables both buttons and both menu toggles together, calling Init after each
        /// SetActive.
        /// </summary>
        private void UpdateButton()
        {
            // A CostMoney of 0 passes the money test whenever money is non-negative.
            if (_pointData.FinalValue > 0 && _moneyData.FinalValue >= _currentSelectedItem.Data.CostMoney && _currentSelectedItem.Data.IsMaxLevel == false && _currentCount > 0)
            {
                _upgradeButton.interactable = true;
                _upgradeMenuToggleButton.SetActive(true);
                _upgradeMenuToggleButton.Init();
                _nextLevelButton.interactable = true;
                _nextLevelMenuToggleButton.SetActive(true);
                _nextLevelMenuToggleButton.Init();
            }
            else
            {
                _upgradeButton.interactable = false;
                _upgradeMenuToggleButton.SetActive(false);
                _upgradeMenuToggleButton.Init();
                _nextLevelButton.interactable = false;
                _nextLevelMenuToggleButton.SetActive(false);
                _nextLevelMenuToggleButton.Init();
            }
        }

        /// <summary>
        /// Returns how many single-point upgrades the current money pays for, using integer
        /// division.
        /// </summary>
        private int GetAffordablePoints()
        {
            int costMoney = _currentSelectedItem.Data.CostMoney;
            if (costMoney <= 0)
            {
                return int.MaxValue; //沒有金錢限制
            }
            // With money 250 and cost 100 this gives 2. Negative money, such as -150, gives -1 and
            // is clamped to 0. A cost of 0 or less returns int.MaxValue, so it never limits
            // Mathf.Min in HandleUpgradeNextItem.
            return Mathf.Max(0, _moneyData.FinalValue / costMoney); //可以升級的點數
        }

        /// <summary>
        /// Spawns the light trail under the detail panel and spends exactly one point.
        /// </summary>
        private void HandleUpgradeItem()
        {
            Vector3 startPos = _lightStart.anchoredPosition;
            Vector3 endPos = _lightEnd.anchoredPosition;
            GameObject lightPoint = GameObject.Instantiate(_lightPointTrailPrefab);
            lightPoint.transform.SetParent(_detailPanel.transform);
            RectTransform lightPointTR = lightPoint.GetComponent<RectTransform>();
            // The position is set after parenting, so it applies in the detail panel's space.
            lightPointTR.anchoredPosition = startPos;
            int point = 1;
            StartCoroutine(StartHandleUpgarde(point, lightPoint, endPos, _lightDuration));
        }

        /// <summary>
        /// Same light setup as HandleUpgradeItem, but it spends as many points as the four limits
        /// allow.
        /// </summary>
        private void HandleUpgradeNextItem()
        {
            Vector3 startPos = _lightStart.anchoredPosition;
            Vector3 endPos = _lightEnd.anchoredPosition;
            GameObject lightPoint = GameObject.Instantiate(_lightPointTrailPrefab);
            lightPoint.transform.SetParent(_detailPanel.transform);
            RectTransform lightPointTR = lightPoint.GetComponent<RectTransform>();
            lightPointTR.anchoredPosition = startPos;

            int point = _currentSelectedItem.Data.GetNextLevelRequirePoints();
            // For example, needing 5 with 3 points, count 10 and 2 affordable gives 2.
            point = Mathf.Min(point, _pointData.FinalValue, _currentCount, GetAffordablePoints());

            StartCoroutine(StartHandleUpgarde(point, lightPoint, endPos, _lightDuration));
        }

        /// <summary>
        /// Everything before the first yield runs as soon as StartCoroutine is called. Stats, money
        /// and count are therefore debited before the light moves, and a click during the animation
        /// already sees the reduced values.
        /// </summary>
        private IEnumerator StartHandleUpgarde(int point, GameObject obj, Vector3 end, float speed)
        {
            //扣點
            int money = _currentSelectedItem.Data.CostMoney;
            // Kept because the selection can change while the tween runs; the final refresh must
            // still update the item that was upgraded.
            UpgradeItemButton item = _currentSelectedItem;

            bool levelup = _currentSelectedItem.Data.Upgrade(point);
            _pointData.AddValue(point * -1, true);
            // Money is cost times points: with cost 100 and 3 points, 300 is deducted.
            _moneyData.AddValue(money * point * -1, true);
            _currentCount -= point;

            if (levelup)
            {
                if (_currentSelectedItem.Data.AlreadyDevelop == false)
                {
                    _currentSelectedItem.Data.SetAlreadyDevelop(true);
                }
                // Reaching max level applies each ItemModify once. Each shows a localized message
                // keyed by its Id, then calls ModifyCount.
                if (_currentSelectedItem.Data.IsMaxLevel == true)
                {
                    if (_currentSelectedItem.Data.ItemModify != null)
                    {
                        foreach (var itemModify in _currentSelectedItem.Data.ItemModify)
                        {
                            string key = "Story/M_Add_Misc_" + itemModify.Id;
                            string text = LocalizationManager.Instance.LocaleResolver.GetString(key);
                            _messagePanel.DisplayMessage(text);
                            itemModify.ModifyCount();
                        }
                    }
                }
            }

            RectTransform rect = obj.GetComponent<RectTransform>();
            // Waits for the light to reach the end position before destroying it and playing the
            // level sound.
            yield return rect.DOAnchorPos(end, _lightDuration).SetEase(_lightEase).WaitForCompletion();
            GameObject.Destroy(obj.gameObject);

            if (levelup)
            {
                SoundManager.Instance.PlaySound(_levelSound.Key);
            }
            // The upgraded item is refreshed first. The panel is refreshed only if something is
            // still selected, which may be a different item by now.
            item.Data.UpdateStatus();
            item.UpdateStatus();
            if (_currentSelectedItem != null)
            {
                UpdateStatus();
                UpdateButton();
            }
        }

        /// <summary>
        /// A null selection hides the detail container without touching any text; otherwise the
        /// text and buttons are refreshed before the container is shown.
        /// </summary>
        public void UpdateCurrentSelectedItem(UpgradeItemButton button)
        {
            _currentSelectedItem = button;
            if (_currentSelectedItem != null)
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
        /// The caller must yield on this to wait for the close. The count is recomputed on every
        /// call, so unspent points never carry over between openings.
        /// </summary>
        public IEnumerator Open()
        {
            _pressClose = false;
            
            // The summary is rounded to the nearest int, so 4.6 becomes 5.
            _currentCount = Mathf.RoundToInt(_maxDataConvert.GetSummary());

            _commonPanel.Show(true);

            yield return new WaitUntil(() => _pressClose == true);
            _commonPanel.Show(false);
        }

        /// <summary>
        /// Turns the default toggle on, hides every panel and shows only the first one.
        /// </summary>
        private void Init()
        {
            _defaultToggle.isOn = true;

            for (int i = 0; i < _panels.Length; ++i)
            {
                _panels[i].Show(false);
            }
            _panels[0].Show(true);
        }

        /// <summary>
        /// Init runs before the scroll window opens, so the first panel is the one visible.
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
        /// Turns off the close hotkey, the scroll window, and the InputButtons on the upgrade and
        /// develop buttons while the develop panel is shown.
        /// </summary>
        public void OnDevelopPanelOpen() 
        {
            ToggleHotKey(false);

            //關閉相關Active
            _scrollWindow.SetActive(false);
            _upgradeButton.GetComponent<InputButton>().SetActive(false);
            _developButton.GetComponent<InputButton>().SetActive(false);
        }

        /// <summary>
        /// Reverses OnDevelopPanelOpen and re-initialises and redraws the selected item, if there
        /// is one.
        /// </summary>
        public void OnDevelopPanelClose()
        {
            ToggleHotKey(true);

            _scrollWindow.SetActive(true);
            if (_currentSelectedItem != null)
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
        /// Like the develop hooks, but leaves the button InputButtons untouched.
        /// </summary>
        public void OnOtherPanelOpen()
        {
            ToggleHotKey(false);
            _scrollWindow.SetActive(false);
        }

        /// <summary>
        /// Restores input and redraws the selection, if there is one, as OnDevelopPanelClose does.
        /// </summary>
        public void OnOtherPanelClose()
        {
            ToggleHotKey(true);
            _scrollWindow.SetActive(true);
            if (_currentSelectedItem != null)
            {
                _currentSelectedItem.Init();
                UpdateStatus();
                UpdateButton();
            }
        }

        /// <summary>
        /// Requires a non-null selection. It fills every detail text, both progress bars, the icon
        /// and the warnings from the item's data.
        /// </summary>
        private void UpdateStatus()
        {
            var localizationManager = LocalizationManager.Instance;

            UpgradeItemData data = _currentSelectedItem.Data;
            _nameText.text = localizationManager.LocaleResolver.GetString(data.GetNameKey());

            int level = data.CurrentLevel;
            int maxLevel = data.LevelCounts;
            // For example, level 3 of 10 shows as "3 / 10".
            _levelText.text = string.Format("{0} / {1}", level, maxLevel);

            if (data.IsMaxLevel == true)
            {
                _pointText.text = "MAX";
            }
            else
            {
                UpgradeItemLevel itemLevel = data.GetCurrentItemLevel();
                // Shows points in the current level against that level's requirement, such as "4 /
                // 12"; at max level it shows "MAX" instead.
                _pointText.text = string.Format("{0} / {1}", data.CurrentPoints, itemLevel.LevelPoints);
            }
            _levelProgress.fillAmount = data.CurrentLevelProgress;
            _pointProgress.fillAmount = data.CurrentPointProgress;

            _iconImage.sprite = data.Icon;
            _moneyText.text = data.CostMoney.ToString();

            DisplayWarnMessage();

            SetRelationDescInfo(_combatDescText, data.CombatRelationItem);
            SetRelationDescInfo(_battleDescText, data.BattleRelationItem);
            _descText.text = localizationManager.LocaleResolver.GetString(data.GetDescKey());

            // Shows the remaining count over a total recomputed from _maxDataConvert, for example
            // "7/10" after spending 3 of 10.
            _maxCountText.text = string.Format("{0}/{1}", _currentCount, Mathf.RoundToInt(_maxDataConvert.GetSummary()));
            
        }

        /// <summary>
        /// Writes one line per relation item. The localized description is used as a format string
        /// filled with the item's values, and items failing CheckValue show "？？？" instead.
        /// </summary>
        private void SetRelationDescInfo(Text textComponent, UpgradeRelationItem[] items)
        {
            var localizationManager = LocalizationManager.Instance;

            StringBuilder stringBuilder = new StringBuilder();
            textComponent.text = "";
            foreach (var item in items)
            {
                if (item.CheckValue() == true)
                {
                    string str = localizationManager.LocaleResolver.GetString(item.GetDescKey());
                    object[] args = item.GetValueArray();
                    string ret = string.Format(str, args);
                    stringBuilder.AppendLine(ret);
                }
                else
                {
                    stringBuilder.AppendLine("？？？");
                }
            }

            // Every item appends a line, so "System/NA" appears only when the array is empty.
            if (stringBuilder.Length > 0)
            {
                textComponent.text = stringBuilder.ToString();
            }
            else
            {
                textComponent.text = localizationManager.LocaleResolver.GetString("System/NA");
            }
        }

        /// <summary>
        /// Collects up to two localized warnings, for no points and for too little money, and hides
        /// _nextLevelText when there are none.
        /// </summary>
        private void DisplayWarnMessage()
        {
            var localizationManager = LocalizationManager.Instance;

            StringBuilder stringBuilder = new StringBuilder();
            if (_pointData.FinalValue <= 0)
            {
                stringBuilder.AppendLine(localizationManager.LocaleResolver.GetString("System/NoPoint"));
            }
            // Same money test as UpdateButton, so this warning appears exactly when money is the
            // reason the buttons are disabled.
            if (_moneyData.FinalValue < _currentSelectedItem.Data.CostMoney)
            {
                stringBuilder.AppendLine(localizationManager.LocaleResolver.GetString("System/NoMoney"));
            }

            if (stringBuilder.Length == 0)
            {
                _nextLevelText.gameObject.SetActive(false);
            }
            else
            {
                _nextLevelText.text = stringBuilder.ToString();
                _nextLevelText.gameObject.SetActive(true);
            }
        }
    }
}
