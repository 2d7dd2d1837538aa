/*
 * A ScriptableObject describing one checkpoint of a mission: its gating conditions, an optional
 * game-time test, the script and dialogs used when it starts, the state to move to next, and the
 * flags to edit on success or failure. Check decides whether the checkpoint currently holds. The
 * flag-editing methods are separate calls, so the caller chooses which one to run after Check;
 * SubMissionsData.GetActiveMissions runs them for side missions.
 */
using UnityEngine;
using NaughtyAttributes;

namespace Mortal.Core
{
	[CreateAssetMenu(menuName = "Mortal/任務/任務檢查點")]
	public class MissionCheckData : ScriptableObject
	{
		[SerializeField, Label("編號")] private string _key = string.Empty;
		[SerializeField, Label("啟用中")] private bool _active = true;
		[SerializeField, Label("說明"), ResizableTextArea]
		private string _desc = string.Empty;
		[SerializeField, Label("指定地點")] private PositionType _position = default;
		[SerializeField, Label("條件檢查")] private ConditionResultItem[] _conditions = default;
		[SerializeField, Label("主任務之前")] private bool _beforeMainMission = default;
		[SerializeField, Label("檢查時間")] private bool _dayCheck = default;
		/// <summary>
		/// These Is...Time properties only feed the ShowIf attributes, so the inspector shows the
		/// time fields that match the chosen type, and only while _dayCheck is on.
		/// </summary>
		private bool IsSpecificTime => _timeCheckType == TimeCheckType.特定;
		[SerializeField, Label("檢查時間類型")] [ShowIf(nameof(_dayCheck))]
		private TimeCheckType _timeCheckType = TimeCheckType.特定;
		[SerializeField, Label("特定時間")] [ShowIf(EConditionOperator.And, nameof(_dayCheck), nameof(IsSpecificTime))]
		private GameTime _specificTime = default;
		private bool IsIntervalTime => _timeCheckType == TimeCheckType.區間;
		[SerializeField, Label("開始時間")] [ShowIf(EConditionOperator.And, nameof(_dayCheck), nameof(IsIntervalTime))]
		private GameTime _minTime = default;
		[SerializeField, Label("結束時間")] [ShowIf(EConditionOperator.And, nameof(_dayCheck), nameof(IsIntervalTime))]
		private GameTime _maxTime = default;
		private bool IsPeriodTime => _timeCheckType == TimeCheckType.週期;
		[SerializeField, Label("階段")] [ShowIf(EConditionOperator.And, nameof(_dayCheck), nameof(IsPeriodTime))]
		private MonthStageType _periodStage = MonthStageType.上旬;
        [SerializeField, Tooltip("任務開始時，執行的文本名稱"), Label("任務開始劇本")] private string _startScript = string.Empty;
        /// <summary>
        /// Leave this blank to keep the mission on this checkpoint; HasNextState tests exactly this
        /// field.
        /// </summary>
        [SerializeField, Tooltip("任務開始後，將任務狀態更新成指定的值，若空白則不執行"), Label("任務開始狀態更新")] private string _nextStateName = string.Empty;
        [SerializeField, Tooltip("任務開始後，在養成模式自動觸發的對話"), Label("任務開始對話")] private MissionDialogItem[] _startDialogs = default;
        [SerializeField, Tooltip("任務開始後，在養成模式出現的提醒對話"), Label("任務提醒對話")] private MissionDialogItem[] _alertDialogs = default;
        [SerializeField, Label("任務判斷成功更新旗標")] private FlagModifyStat[] _modifyFlagsWhenTrue = default;
        [SerializeField, Label("任務判斷失敗更新旗標")] private FlagModifyStat[] _modifyFlagsWhenFalse = default;

        public string Key => _key;
        public PositionType Position => _position;
        public string StartScript => _startScript;
        public bool BeforeMainMission => _beforeMainMission;
        public bool HasNextState => !string.IsNullOrEmpty(_nextStateName);
        public string NextState => _nextStateName;
        public MissionDialogItem[] StartDialogs => _startDialogs;
        public MissionDialogItem[] AlertDialogs => _alertDialogs;
        /// <summary>
        /// Only the success-side flag list is exposed; the failure list is reachable only through
        /// ExecuteModifyFlagsWhenFalse.
        /// </summary>
        public FlagModifyStat[] ModifyFlags => _modifyFlagsWhenTrue;

        public bool Check(PlayerStatManagerData playerStat)
        {
            // An inactive checkpoint never passes, whatever its conditions or time.
            if (!_active) return false;

            bool isOK = true;
            // Every condition must pass, and the loop stops at the first failure. An empty array
            // leaves isOK true, so a checkpoint with no conditions passes this part.
            foreach (var item in _conditions)
            {
                if (!item.Check())
                {
                    isOK = false;
                    break;
                }
            }

            bool isOK2 = true;
            // This reads the time already stored on playerStat;
            // MissionManagerData.UpdateCheckMissions calls UpdateGameTime first so the value is
            // current.
            GameTime playerTime = playerStat.GameTime;
            if (_dayCheck)
            {
                if (_timeCheckType == TimeCheckType.特定)
                {
                    // A specific time passes only on exact equality with the player's time.
                    if (playerTime != _specificTime) isOK2 = false;
                }
                else if (_timeCheckType == TimeCheckType.區間)
                {
                    // Both bounds are inclusive because only strictly earlier or strictly later
                    // times fail. For example, with a minimum of day 3 and a maximum of day 5, day
                    // 5 passes and day 6 fails.
                    if (playerTime < _minTime || playerTime > _maxTime) isOK2 = false;
                }
            }

            // The checkpoint passes only when both the condition test and the time test pass.
            return isOK2 && isOK;
        }

        public void ExecuteModifyFlagsWhenTrue()
        {
            // A null array means there is nothing to apply, so the method returns quietly. Each
            // call reapplies every listed edit.
            if (_modifyFlagsWhenTrue == null) return;
            foreach (var item in _modifyFlagsWhenTrue) item.ModifyValue();
        }

        public void ExecuteModifyFlagsWhenFalse()
        {
            if (_modifyFlagsWhenFalse == null) return;
            foreach (var item in _modifyFlagsWhenFalse) item.ModifyValue();
        }
    }
}
