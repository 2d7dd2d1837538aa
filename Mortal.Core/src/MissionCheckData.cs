/*
 * One checkpoint of a mission: an active switch, condition items, an optional game-day test, the
 * start script and next state, dialogs, and flag changes for pass or fail. Check combines the
 * condition items with the day test against the player's current GameTime. The inspector shows the
 * time fields only for the selected TimeCheckType, through the ShowIf helpers below.
 */
using UnityEngine;
using NaughtyAttributes;

namespace Mortal.Core
{
    /// <summary>
    /// 任務檢查點
    /// </summary>
    [CreateAssetMenu(menuName = "Mortal/任務/任務檢查點")]
    public class MissionCheckData : ScriptableObject
    {
        [SerializeField, Label("編號")] private string _key = string.Empty;
        [SerializeField, Label("啟用中")] private bool _active = true;
        [SerializeField, Label("說明"), ResizableTextArea] private string _desc = string.Empty;
        [SerializeField, Label("指定地點")] private PositionType _position;
        [SerializeField, Label("條件檢查")] private ConditionResultItem[] _conditions;
        [SerializeField, Label("主任務之前")] private bool _beforeMainMission;

        [SerializeField, Label("檢查時間")] private bool _dayCheck;
        /// <summary>
        /// Check compares time only for 特定 and 區間. Any other type, including 週期 with its stage
        /// field, leaves the day test passing.
        /// </summary>
        [SerializeField, Label("檢查時間類型"), ShowIf(nameof(_dayCheck))] private TimeCheckType _timeCheckType = TimeCheckType.特定;
        [SerializeField, Label("特定時間"), ShowIf(EConditionOperator.And, nameof(_dayCheck), nameof(IsSpecificTime))] private GameTime _specificTime;
        [SerializeField, Label("開始時間"), ShowIf(EConditionOperator.And, nameof(_dayCheck), nameof(IsIntervalTime))] private GameTime _minTime;
        [SerializeField, Label("結束時間"), ShowIf(EConditionOperator.And, nameof(_dayCheck), nameof(IsIntervalTime))] private GameTime _maxTime;
        [SerializeField, Label("階段"), ShowIf(EConditionOperator.And, nameof(_dayCheck), nameof(IsPeriodTime))] private MonthStageType _periodStage = MonthStageType.上旬;
        
        [Tooltip("任務開始時，執行的文本名稱")]
        [SerializeField, Label("任務開始劇本")] private string _startScript = string.Empty;

        [Tooltip("任務開始後，將任務狀態更新成指定的值，若空白則不執行")]
        [SerializeField, Label("任務開始狀態更新")] private string _nextStateName = string.Empty;

        [Tooltip("任務開始後，在養成模式自動觸發的對話")]
        [SerializeField, Label("任務開始對話")] private MissionDialogItem[] _startDialogs = default;

        [Tooltip("任務開始後，在養成模式出現的提醒對話")]
        [SerializeField, Label("任務提醒對話")] private MissionDialogItem[] _alertDialogs = default;

        [SerializeField, Label("任務判斷成功更新旗標")] private FlagModifyStat[] _modifyFlagsWhenTrue;
        [SerializeField, Label("任務判斷失敗更新旗標")] private FlagModifyStat[] _modifyFlagsWhenFalse;

        /// <summary>
        /// Referenced by the ShowIf attributes above to pick which time fields the inspector shows.
        /// </summary>
        private bool IsSpecificTime => _timeCheckType == TimeCheckType.特定;
        private bool IsIntervalTime => _timeCheckType == TimeCheckType.區間;
        private bool IsPeriodTime => _timeCheckType == TimeCheckType.週期;

        public string Key => _key;
        public PositionType Position => _position;
        public string StartScript => _startScript;
        public bool BeforeMainMission => _beforeMainMission;
        public bool HasNextState => !string.IsNullOrEmpty(_nextStateName);
        public string NextState => _nextStateName;

        public MissionDialogItem[] StartDialogs => _startDialogs;
        public MissionDialogItem[] AlertDialogs => _alertDialogs;
        /// <summary>
        /// Exposes only the on-pass flag changes. The on-fail list is applied only through
        /// ExecuteModifyFlagsWhenFalse.
        /// </summary>
        public FlagModifyStat[] ModifyFlags => _modifyFlagsWhenTrue;

        public bool Check(PlayerStatManagerData playerStat)
        {
            // An inactive checkpoint fails before any condition or time is evaluated.
            if (!_active)
                return false;

            bool result = true;
            bool dayResult = true;

            // Every condition item must pass, and the loop stops at the first failure.
            foreach (var item in _conditions)
            {
                if (!item.Check())
                {
                    result = false;
                    break;
                }
            }

            var time = playerStat.GameTime;
            if (_dayCheck)
            {
                if (_timeCheckType == TimeCheckType.特定)
                {
                    if (time != _specificTime)
                        dayResult = false;
                }
                else if (_timeCheckType == TimeCheckType.區間)
                {
                    // Both ends are inclusive under GameTime's comparison operators. With min day
                    // 5 and max day 10, day 10 passes and day 11 fails.
                    if (time < _minTime || time > _maxTime)
                        dayResult = false;
                }
            }

            // The day test runs even after a condition has failed, but both results must be true.
            return dayResult && result;
        }

        public void ExecuteModifyFlagsWhenTrue()
        {
            // A null array does nothing. Otherwise each FlagModifyStat applies its own change in
            // array order.
            if (_modifyFlagsWhenTrue == null)
                return;

            foreach(var item in _modifyFlagsWhenTrue)
            {
                item.ModifyValue();
            }
        }

        public void ExecuteModifyFlagsWhenFalse()
        {
            if (_modifyFlagsWhenFalse == null)
                return;

            foreach (var item in _modifyFlagsWhenFalse)
            {
                item.ModifyValue();
            }
        }
    }
}
