/*
 * Drives the martial arts training window. On open it builds one entry for each book that is
 * marked martial and has a CurrentCount above zero, and sorts the entries into five category
 * lists. Selecting an entry fills a detail panel with level, point progress, stat bonuses,
 * next-level changes and learn conditions. Open is a coroutine that shows the panel and waits
 * until the close button sets _close, so its caller resumes only after the window closes. Learning
 * spends training points and, in mode 0, a per-open count taken from _maxDataConvert. Each learn
 * plays a light-trail tween and then refreshes the detail view and the learn buttons.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DG.Tweening;
using Fungus;
using NaughtyAttributes;
using OBB.Framework.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Core
{
    /// <summary>
    /// 武學視窗
    /// </summary>
    public class MartialPanel : MonoBehaviour
    {
        /// <summary>
        /// Its summary, rounded to the nearest int, sets how many points may be spent per open in
        /// mode 0 and is the denominator of the count text. For example, a summary of 4.6 gives 5.
        /// </summary>
        [SerializeField]
        [Label("次數")]
        private StatConvertCollectionData _maxDataConvert;
        [SerializeField]
        private GameObject _itemPrefab;
        /// <summary>
        /// Pool that learning spends from; both learn buttons require its FinalValue to be above
        /// zero.
        /// </summary>
        [SerializeField]
        private GameStat _martialPoint;//為修練點數
        [SerializeField]
        private Toggle _defaultButton;
        /// <summary>
        /// Init hides every entry and then shows index 0, so this array needs at least one element.
        /// </summary>
        [SerializeField]
        private CommonPanel[] _panels;
        [SerializeField]
        private CommonPanel _commonPanel;
        [SerializeField]
        [Label("關閉按鈕")]
        private Button _closeButton;
        [SerializeField]
        private InputButton _inputCloseButton;
        [SerializeField]
        [Label("訊息")]
        private GameMessagePanel _messagePanel;
        [SerializeField]
        [Label("數值")]
        private StatModifyMessagePanel _statMessagePanel;
        [SerializeField]
        private ScrollWindowBackground _scrollWindow;
        [SerializeField]
        [Label("升級音效")]
        private SoundData _levelSound;
        [Header("詳細面板")]
        [SerializeField]
        [Label("面板")]
        private CommonPanel _detailPanel;
        [SerializeField]
        [Label("圖示")]
        private Image _iconImage;
        [SerializeField]
        [Label("目前修練點數")]
        private Text _currentPointText;
        [SerializeField]
        [Label("修練按鈕")]
        private Button _learnButton;
        [SerializeField]
        [Label("修練按鈕")]
        private MenuToggleButton _learnMenuButton;
        [SerializeField]
        [Label("名稱")]
        private Text _nameText;
        [SerializeField]
        [Label("等級")]
        private Text _levelText;
        [SerializeField]
        [Label("等級進度條")]
        private Image _levelBar;
        [SerializeField]
        [Label("點數進度條")]
        private Image _pointBar;
        [SerializeField]
        [Label("點數文字")]
        private Text _pointText;
        /// <summary>
        /// Text slots filled in order: first each visible relation stat of the book, then each
        /// distinct level-up stat preview. UpdateStatRelation indexes it directly, so it must have
        /// a slot for every line shown.
        /// </summary>
        [SerializeField]
        [Label("數值加成關聯")]
        private TextPanel[] _statRelation;
        [SerializeField]
        [Label("下一級面板")]
        private GameObject _nextLevelPanel;
        [SerializeField]
        [Label("下一級內容")]
        private Text _nextLevelText;
        [SerializeField]
        [Label("修練條件面板")]
        private GameObject _conditionPanel;
        [SerializeField]
        [Label("修練條件")]
        private Text _conditionText;
        [SerializeField]
        [Label("描述文字")]
        private Text _descText;
        [SerializeField]
        [Label("最大次數")]
        private Text _maxCountText;
        [SerializeField]
        [Label("下一級")]
        private Button _learnNextButton;
        [SerializeField]
        [Label("下一級")]
        private MenuToggleButton _learnNextMenuButton;
        [Header("武學面板")]
        [SerializeField]
        private MartialListPanel _panelSword;
        [SerializeField]
        private MartialListPanel _panelFist;
        [SerializeField]
        private MartialListPanel _panelInternal;
        [SerializeField]
        private MartialListPanel _panelWeapon;
        [SerializeField]
        private MartialListPanel _panelEtc;
        [Header("光源")]
        [SerializeField]
        [Label("光點速度")]
        private float _lightDuration = 1.0f;
        [SerializeField]
        [Label("動畫曲線")]
        private Ease _lightEase = Ease.Linear;
        [SerializeField]
        [Label("光點起點")]
        private RectTransform _lightStart;
        [SerializeField]
        [Label("光點終點")]
        private RectTransform _lightEnd;
        [SerializeField]
        [Label("光點Prefab")]
        private GameObject _lightPointTrailPrefab;
        /// <summary>
        /// Points still spendable in this open; reset by Open and lowered by every learn. Only mode
        /// 0 checks it.
        /// </summary>
        private int _currentCount = 0;
        //1為表演，0為正常
        private int _mode = 0;
        //選中的項目
        private MartialItemPanel _currentItem = null;

        //是否關閉面板
        private bool _close = false;

        /// <summary>
        /// Inspector button that starts Open in the default mode 0.
        /// </summary>
        [Button("測試開啟")]
        private void TestOpen()
        {
            StartCoroutine(Open());
        }

        /// <summary>
        /// Listeners are added once here; the close button only raises a flag that Open is polling.
        /// </summary>
        private void Awake()
        {
            _learnButton.onClick.AddListener(LearnButtonClick);
            _closeButton.onClick.AddListener(CloseButtonClick);
            _learnNextButton.onClick.AddListener(LearnNextButtonClick);
        }

        /// <summary>
        /// Rebuilds the book lists and point text and turns on the default toggle. All panels are
        /// hidden before index 0 is shown, so exactly that one stays visible.
        /// </summary>
        private void Init()
        {
            InitList();
            UpdateMartialPointInfo();
            _defaultButton.isOn = true;

            //關閉所有面板
            foreach (var item in _panels)
            {
                item.Show(false);
            }
            _panels[0].Show(true);
        }

        /// <summary>
        /// 打開面板
        /// </summary>
        /// <param name="mode">0為正常點數模式；1為表演模式</param>
        /// <returns></returns>
        public IEnumerator Open(int mode = 0)
        {
            // Cleared first, or a true left over from the previous close would end the wait below
            // at once.
            _close = false;
            _mode = mode;
            // The budget is read at each Open, so points spent in an earlier session do not carry
            // over.
            _currentCount = Mathf.RoundToInt(_maxDataConvert.GetSummary());
            _commonPanel.Show(true);
            // Holds the caller here until CloseButtonClick sets _close.
            yield return new WaitUntil(() => _close == true);
            _commonPanel.Show(false);
        }
        private void CloseButtonClick()
        {
            _close = true;
        }
        /// <summary>
        /// The null check must come first: CanUseLearnButton reads _currentItem.Book without its
        /// own check. Both learn buttons share this guard.
        /// </summary>
        private void LearnButtonClick()
        {
            if (_currentItem != null && CanUseLearnButton())
            {
                HandleLearnItem();
            }
        }
        private void LearnNextButtonClick()
        {
            if (_currentItem != null && CanUseLearnButton())
            {
                HandleLearnNextItem();
            }
        }

        /// <summary>
        /// Rebuilds lists and labels through Init, then starts the scroll window's opening
        /// coroutine.
        /// </summary>
        public void OnPanelOpen()
        {
            Init();
            StartCoroutine(_scrollWindow.Open());
        }

        /// <summary>
        /// Picks the message by the runtime type of the stat. A GameStat goes to the stat panel
        /// with Value. A talent gets its name key, GetValue, Value and a max-level flag. Anything
        /// else shows its localized name followed by Value signed by the "+#;-#" format, so 3 shows
        /// as "+3" and -2 as "-2".
        /// </summary>
        public void ShowMartialStatModifyMessage(MartialModifyStat stat)
        {
            var localizationManager = LocalizationManager.Instance;
            var s = stat.Stat.GetStat();
            var key = stat.Stat.GetNameKey();
            var diff = stat.GetValue();
            var value = stat.Value;
            if (s is GameStat)
            {
                var gameStat = (GameStat)s;
                _statMessagePanel.DisplayStatModification(gameStat, value);
            }
            else if (s is PlayerTalentData)
            {
                var talentData = (s as PlayerTalentData);
                _messagePanel.DisplayTalentMessage(key, diff, value, talentData.IsMaxLevel());
            }
            else
            {
                var displayText = localizationManager.LocaleResolver.GetString(key) + value.ToString("+#;-#");
                _messagePanel.DisplayMessage(displayText);
            }
        }

        /// <summary>
        /// Hides the input close button while another panel is open over this one.
        /// </summary>
        public void OnOtherPanelOpen()
        {
            _inputCloseButton.SetActive(false);
        }

        /// <summary>
        /// Restores the input close button once that other panel closes.
        /// </summary>
        public void OnOtherPanelClose()
        {
            _inputCloseButton.SetActive(true);
        }

        /// <summary>
        /// 更新當個顯示數值
        /// </summary>
        private void UpdateCurrentStatus()
        {
            //其他武學點數
            UpdateMartialPointInfo();

            //更新左邊更新
            var book = _currentItem.Book;

            // For example, "3 / 10" for level 3 of 10.
            var levelText = $"{book.CurrentMartialLevel} / {book.MaxLevel}";
            _levelText.text = levelText;
            if (book.IsMaxLevel)
            {
                // At max level the localized max text replaces the point ratio.
                _pointText.text = LocalizationManager.Instance.LocaleResolver.GetString("System/MaxLevel");
            }
            else
            {
                // Points toward the next level against what this level needs, for example "40 /
                // 100".
                var pointText = $"{book.CurrentLevelPoints} / {book.GetCurrentMartialLevelPoints()}";
                _pointText.text = pointText;
            }
            // Both bars take fractions straight from the book.
            _levelBar.fillAmount = book.MartialLevelAmount;
            _pointBar.fillAmount = book.CurrentMartialPointAmount;
            _descText.text = LocalizationManager.Instance.LocaleResolver.GetString(book.GetDescKey());

            // Keeps the list entry in step with the detail view after a level or point change.
            _currentItem.UpdateStatus();
            UpdateStatRelation();

            if (book.IsMaxLevel)
            {
                _conditionPanel.SetActive(false);
            }
            else
            {
                _conditionPanel.SetActive(true);
                // The same NA text fills in for both an empty next-level list and an empty
                // condition list.
                var na = LocalizationManager.Instance.LocaleResolver.GetString("System/NA");
                var nextLevelTextList = GetNextLevelStatText(book);

                if (nextLevelTextList.Count == 0)
                    _nextLevelText.text = na;
                else
                {
                    // Entries are joined with "、"; for example, ["A+", "B-"] gives "A+、B-".
                    var str = string.Join("、", nextLevelTextList.ToArray());
                    _nextLevelText.text = str;
                }

                var currentMartialData = book.GetCurrentMartialData();
                // When the book has no current martial data, the condition text is not touched
                // here.
                if (currentMartialData != null)
                {
                    if (currentMartialData.Condition.List.Count == 0)
                        _conditionText.text = na;
                    else
                    {
                        // Each condition group is numbered from 1 on its own line, for example
                        // "1.…" then "2.…".
                        var data = new StringBuilder();
                        //描述
                        for (int i = 0; i < currentMartialData.Condition.List.Count; i++)
                        {
                            var groupItem = currentMartialData.Condition.List[i];
                            var text = GetConditionText(groupItem);
                            data.AppendLine($"{i + 1}.{text}");
                        }
                        _conditionText.text = data.ToString();
                    }
                }
            }


            // Both learn buttons are enabled or disabled together, and their toggle buttons are
            // reset with Init in both branches.
            if (CanUseLearnButton())
            {
                _learnButton.interactable = true;
                _learnMenuButton.SetActive(true);
                _learnMenuButton.Init();

                _learnNextButton.interactable = true;
                _learnNextMenuButton.SetActive(true);
                _learnNextMenuButton.Init();
            }
            else
            {
                _learnButton.interactable = false;
                _learnMenuButton.SetActive(false);
                _learnMenuButton.Init();

                _learnNextButton.interactable = false;
                _learnNextMenuButton.SetActive(false);
                _learnNextMenuButton.Init();
            }
        }

        /// <summary>
        /// 更新修練點數
        /// </summary>
        private void UpdateMartialPointInfo()
        {
            // Remaining training points.
            _currentPointText.text = _martialPoint.FinalValue.ToString();
            // Mode 0 shows remaining count over the full budget, for example "2/5"; mode 1 shows
            // the localized infinity text because the count is not enforced.
            if (_mode == 0)
            {
                _maxCountText.text = $"{_currentCount}/{Mathf.RoundToInt(_maxDataConvert.GetSummary())}";
            }
            else
            {
                _maxCountText.text = LocalizationManager.Instance.LocaleResolver.GetString("System/Infinity");
            }
        }

        /// <summary>
        /// 取得下一級顯示的數值提升訊息
        /// </summary>
        /// <param name="book"></param>
        /// <returns></returns>
        private List<string> GetNextLevelStatText(Book book)
        {
            // Builds short "name plus sign" labels for what changes at the next level, leaving out
            // hidden stats.
            var localizeManager = LocalizationManager.Instance;
            var result = new List<string>();
            var level = book.CurrentMartialLevel;

            foreach (var item in book.RelationStatConvert)
            {
                if (!item.RelationStat.IsHiddenStat())
                {
                    // Compares the rounded value at the current level with the value at level + 1
                    // and keeps only the direction. For example, 12 to 15 gives "Name+". Values
                    // that round equal, such as 12.2 and 12.4, add nothing.
                    var current = Mathf.RoundToInt(item.GetResult());
                    var next = Mathf.RoundToInt(item.GetResult(level + 1));
                    var key = localizeManager.LocaleResolver.GetString(item.GetNameKey());
                    var diff = next - current;

                    if (diff != 0)
                    {
                        var sign = diff > 0 ? "+" : "-";
                        result.Add(key + sign);
                    }
                }
            }

            // Adds the level-up stats of the current martial data, each with its own sign from
            // GetSign.
            var md = book.GetCurrentMartialData();
            if (md != null && md.LevelUpStat.Count > 0)
            {
                foreach (var modifyStat in md.LevelUpStat)
                {
                    if (!modifyStat.Stat.IsHiddenStat())
                    {
                        var key = localizeManager.LocaleResolver.GetString(modifyStat.GetNameKey());
                        var sign = modifyStat.GetSign();
                        result.Add(key + sign);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// A group with one item returns that item's line as is. A group with more items returns a
        /// header line followed by one line per item.
        /// </summary>
        private string GetConditionText(MartialLearnCompareGroup groupItem)
        {
            var result = new StringBuilder();
            if (groupItem.ItemList.Length == 1)
            {
                return GetConditionText(groupItem.ItemList[0]);
            }
            else
            {
                var header = LocalizationManager.Instance.LocaleResolver.GetString("System/Header/TrainCondition_02");
                result.AppendLine(header);
                foreach (var item in groupItem.ItemList)
                {
                    var s = GetConditionText(item);
                    result.AppendLine(s);
                }
                return result.ToString();
            }
        }

        /// <summary>
        /// Builds one condition line from a localized format string. The arguments passed for each
        /// stat type must match that format's placeholders.
        /// </summary>
        private string GetConditionText(MartialLearnCompareItem item)
        {
            var localizationManager = LocalizationManager.Instance;
            var stat = item.Stat;

            var format = localizationManager.LocaleResolver.GetString(stat.GetConditionFormatKey());
            var name = localizationManager.LocaleResolver.GetString(stat.GetNameKey());
            var op = item.CompareOp.GetStringValue();

            var value = item.Value;//需求值
            var statValue = stat.GetValue();

            // The achieved or not-achieved label depends on item.Check().
            var isAchieve = item.Check() ? localizationManager.LocaleResolver.GetString("System/AchieveText"): localizationManager.LocaleResolver.GetString("System/NotAchieveText");

            var displayText = "";

            // 角色數值 gets name, operator, required value, current value and status. 書籍, 貴重品 and 雜物
            // get name, current value and status. 天賦 gets name, required value, current value and
            // status. The four 秘笈 types get operator, required value, current value and status,
            // with no name. Any other type yields an empty string.
            switch (stat.StatType)
            {
                case MartialLevelupStatType.角色數值:
                    {
                        displayText = string.Format(format, name, op, value, statValue, isAchieve);
                        break;
                    }
                case MartialLevelupStatType.書籍:
                    {
                        displayText = string.Format(format, name, statValue, isAchieve);
                        break;
                    }
                case MartialLevelupStatType.貴重品:
                    {
                        displayText = string.Format(format, name, statValue, isAchieve);
                        break;
                    }
                case MartialLevelupStatType.雜物:
                    {
                        displayText = string.Format(format, name, statValue, isAchieve);
                        break;
                    }
                case MartialLevelupStatType.天賦:
                    {
                        displayText = string.Format(format, name, value, statValue, isAchieve);
                        break;
                    }
                case MartialLevelupStatType.道學秘笈:
                case MartialLevelupStatType.儒學秘笈:
                case MartialLevelupStatType.釋學秘笈:
                case MartialLevelupStatType.形意拳秘笈:
                    {
                        displayText = string.Format(format, op, value, statValue, isAchieve);
                        break;
                    }
                default:
                    displayText = "";
                    break;
            }
            return displayText;
        }

        /// <summary>
        /// True only when current martial data exists, its Check passes and points are above zero.
        /// Mode 0 also needs _currentCount above zero; mode 1 skips that check.
        /// </summary>
        private bool CanUseLearnButton()
        {
            var martialData = _currentItem.Book.GetCurrentMartialData();
            if (martialData != null && martialData.Check() && _martialPoint.FinalValue > 0)
            {
                if (_currentCount > 0 || _mode == 1)
                    return true;
            }
            return false;
        }

        //更新修練加成效果
        private void UpdateStatRelation()
        {
            // Clears every slot first, so no text from a previously selected book stays behind.
            ClearStatRelationText();

            var book = _currentItem.Book;
            var collectionData = book.RelationStatConvert;
            // startIndex counts only visible stats, so those lines fill slots from 0 with no gaps.
            var statAmount = collectionData.Length;
            var startIndex = 0;
            var localizationManager = LocalizationManager.Instance;

            for (int i = 0; i < statAmount; i++)
            {

                var item = collectionData[i];

                if (!item.RelationStat.IsHiddenStat())
                {
                    var display = _statRelation[startIndex];
                    startIndex += 1;
                    // Shows the rounded value at the current level against the value at MaxLevel,
                    // laid out by the stat's display format.
                    var current = Mathf.RoundToInt(item.GetResult());
                    var max = Mathf.RoundToInt(item.GetResult(book.MaxLevel));
                    var displayText = "";

                    var format = localizationManager.LocaleResolver.GetString(item.GetDisplayFormatKey());
                    var name = localizationManager.LocaleResolver.GetString(item.GetNameKey());

                    displayText = string.Format(format, name, current, max);
                    display.SetText(displayText);
                }
            }

            //等級效果
            var endIndex = 0;

            // Removes duplicates by name key across all levels. A stat that changes at several
            // levels is shown once, with the sign of the first nonzero value found.
            var keyDic = new Dictionary<string, bool>();

            foreach (var item in _currentItem.Book.LevelData)
            {
                foreach (var environmentModify in item.LevelUpStat)
                {
                    var key = environmentModify.GetNameKey();
                    var type = environmentModify.Stat.StatType;
                    var value = environmentModify.Value;
                    if (type == MartialLevelupStatType.角色數值)
                    {
                        //忽略值0的顯示
                        if (value != 0)
                        {
                            //忽略隱藏數值
                            if (!environmentModify.Stat.IsHiddenStat())
                            {
                                //顯示不重複的類型
                                if (keyDic.ContainsKey(key) == false)
                                {
                                    // Level previews go into the slots right after the relation
                                    // stats.
                                    var display = _statRelation[endIndex + startIndex];
                                    keyDic.Add(key, true);
                                    var format = localizationManager.LocaleResolver.GetString("MartialStatDisplay/StatPreview");
                                    var name = localizationManager.LocaleResolver.GetString(environmentModify.GetNameKey());
                                    var displayText = "";
                                    var s = "";
                                    // Zero values were already skipped above, so the sign here is
                                    // always "+" or "-".
                                    if (value > 0)
                                    {
                                        s = "+";
                                    }
                                    else if (value < 0)
                                    {
                                        s = "-";
                                    }
                                    displayText = string.Format(format, name + s);
                                    display.SetText(displayText);
                                    endIndex++;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 清除修練加成數值
        /// </summary>
        private void ClearStatRelationText()
        {
            // Blanks every relation slot; the shared reset used by selection changes and the
            // hidden detail view.
            foreach (var item in _statRelation)
            {
                item.SetText("");
            }
        }

        /// <summary>
        /// Lists are cleared before new entries are made, so reopening the window does not
        /// duplicate them.
        /// </summary>
        private void InitList()
        {
            ClearAllList();

            foreach (Book book in ItemDatabase.Instance.Books.List)
            {
                // Only martial books with at least one copy get an entry.
                if (book.CurrentCount > 0 && book.IsMartial)
                {
                    var obj = Instantiate(_itemPrefab);
                    var panel = obj.GetComponent<MartialItemPanel>();
                    panel.Setup(book);
                    AddItem(obj, book);
                }
            }
        }

        /// <summary>
        /// 清除所有List
        /// </summary>
        private void ClearAllList()
        {
            _panelSword.ClearList();
            _panelFist.ClearList();
            _panelInternal.ClearList();
            _panelWeapon.ClearList();
            _panelEtc.ClearList();
        }

        /// <summary>
        /// Sword, fist, internal and hidden-weapon books go to their own lists; every other
        /// MartialType goes to _panelEtc.
        /// </summary>
        private void AddItem(GameObject obj, Book book)
        {
            switch (book.MartialType)
            {
                case MartialType.刀劍:
                    _panelSword.AddItem(obj);
                    break;
                case MartialType.拳掌:
                    _panelFist.AddItem(obj);
                    break;
                case MartialType.內功:
                    _panelInternal.AddItem(obj);
                    break;
                case MartialType.暗器:
                    _panelWeapon.AddItem(obj);
                    break;
                default:
                    _panelEtc.AddItem(obj);
                    break;
            }
        }

        /// <summary>
        /// 項目被選中時
        /// </summary>
        /// <param name="item"></param>
        public void OnItemSelected(MartialItemPanel item)
        {
            // A null selection only clears and dims the detail view.
            if (item == null)
            {
                ShowDetail(false);
                return;
            }
            else
            {
                // Set before UpdateDetail, which reads _currentItem.
                _currentItem = item;
                UpdateDetail();
                ShowDetail(true);
            }
        }

        public void ShowDetail(bool show)
        {
            if (show)
            {
                _detailPanel.Show(true);
                _iconImage.gameObject.SetActive(true);
            }
            else
            {
                // Dims the panel with SetCanvasGroup instead of hiding it, then blanks the icon,
                // texts, bars and relation slots.
                _detailPanel.SetCanvasGroup(0.5f, false, false);
                _iconImage.gameObject.SetActive(false);
                _descText.text = "";
                _nameText.text = "";
                _conditionText.text = "";
                _levelText.text = "";
                _pointText.text = "";
                _levelBar.fillAmount = 0;
                _pointBar.fillAmount = 0;
                ClearStatRelationText();
            }
        }

        /// <summary>
        /// 更新詳細終端點資訊
        /// </summary>
        private void UpdateDetail()
        {
            // Does nothing when no item is selected. Otherwise it sets name and icon and then
            // refreshes the full status.
            if (_currentItem == null)
            {
                return;
            }

            var sName = LocalizationManager.Instance.LocaleResolver.GetString(_currentItem.Book.GetNameKey());

            _nameText.text = sName;
            _iconImage.sprite = _currentItem.Book.Image;

            UpdateCurrentStatus();
        }

        //學習點數
        private void HandleLearnItem()
        {

            //生成特效
            var lightStartPosition = _lightStart.anchoredPosition;
            // Spawns the light trail under the detail panel at the start anchor;
            // StartHandleUpgarde moves it to the end anchor.
            var lightEndPosition = _lightEnd.anchoredPosition;
            var obj = Instantiate(_lightPointTrailPrefab);
            obj.transform.SetParent(_detailPanel.transform);
            obj.GetComponent<RectTransform>().anchoredPosition = lightStartPosition;
            // A single click of this button always spends exactly one point.
            var point = 1;

            StartCoroutine(StartHandleUpgarde(point, obj, lightEndPosition, _lightDuration));
        }

        //學習到下一個等級
        private void HandleLearnNextItem()
        {
            //生成特效
            var lightStartPosition = _lightStart.anchoredPosition;
            var lightEndPosition = _lightEnd.anchoredPosition;
            var obj = Instantiate(_lightPointTrailPrefab);
            obj.transform.SetParent(_detailPanel.transform);
            obj.GetComponent<RectTransform>().anchoredPosition = lightStartPosition;

            //取得下一級所需要的資訊
            var needPoint = _currentItem.Book.GetNextLevelRequirePoints();
            var point = 1;
            if (_mode == 0)
            {
                // For example, needing 30 with 20 points and a count of 5 spends 5. The click then
                // does not reach the next level.
                point = Mathf.Min(new int[] { needPoint, _martialPoint.FinalValue, _currentCount });
            }
            else
            {
                // Mode 1 ignores the count; for example, needing 30 with 20 points spends 20.
                point = Mathf.Min(needPoint, _martialPoint.FinalValue);
            }

            StartCoroutine(StartHandleUpgarde(point, obj, lightEndPosition, _lightDuration));
        }

        private IEnumerator StartHandleUpgarde(int point, GameObject obj, Vector3 end, float speed)
        {
            // The book learns and points and count drop at once, before the tween. The level-up
            // sound and refresh wait until the trail finishes its _lightDuration tween and is
            // destroyed.
            var levelUp = _currentItem.Book.Learn(point);
            //扣除修練點數
            _martialPoint.AddValue(point * -1, true);
            // This also runs in mode 1, where the count can drop below zero without effect, since
            // mode 1 never checks it.
            _currentCount -= point;
            var rect = obj.GetComponent<RectTransform>();
            yield return rect.DOAnchorPos(end, _lightDuration).SetEase(_lightEase).WaitForCompletion();
            Destroy(obj.gameObject);

            if (levelUp)
            {
                SoundManager.Instance.PlaySound(_levelSound.Key);
            }
            // Refreshes labels and learn buttons only after the animation, so the new totals
            // appear when the light arrives.
            UpdateCurrentStatus();
        }

        /// <summary>
        /// Maps a value to a level bucket with GameStatUtils, using the stat's Max and LevelLength,
        /// and returns the localized label for that level.
        /// </summary>
        private string GetTwoFormStatValueText(GameStat gameStat, int value)
        {
            var localizationManager = LocalizationManager.Instance;

            var level = GameStatUtils.GetGameStatLevel(value, gameStat.Max, gameStat.LevelLength);
            var labelKey = gameStat.GetLevelText(level);
            return localizationManager.LocaleResolver.GetString(labelKey);
        }
    }
}
