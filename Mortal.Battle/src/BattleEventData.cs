/*
 * One battle event: CheckTrigger fires on an exact elapsed second or when a team's count drops to
 * a threshold, and ExecuteAction runs the configured actions in order. Triggering is one-shot
 * through _hasTriggered, which is set when execution starts and cleared only by ResetTrigger. The
 * optional condition is evaluated after that flag is set.
 */
using System.Collections;
using UnityEngine;
using NaughtyAttributes;
using Mortal.Core;

namespace Mortal.Battle
{
    // 戰役事件設定：
    // 可設定於開場後11秒觸發某事件
    [CreateAssetMenu(menuName = "Mortal/戰役/事件/設定", fileName = "BattleEventData")]
    public class BattleEventData : ScriptableObject
    {
        [SerializeField, Label("啟用秒數觸發")] private bool _checkTriggerSecond = true;
        [SerializeField, ShowIf(nameof(_checkTriggerSecond)), AllowNesting, Label("觸發秒數")] private int _triggerSecond;
        [SerializeField, Label("啟用人數門檻觸發")] private bool _checkCountThreshold;
        [SerializeField, ShowIf(nameof(_checkCountThreshold)), AllowNesting, Label("門檻陣營")] private EntityType _thresholdTeam = EntityType.Friend;
        [SerializeField, ShowIf(nameof(_checkCountThreshold)), AllowNesting, Label("人數門檻(小於等於才觸發)")] private int _countThreshold;
        [SerializeField, Label("啟用條件")] private bool _checkCondition;
        [SerializeField, Label("觸發條件")] private ConditionResultData _condition;
        [SerializeField, Label("動作")] private BattleEventActionData[] _actions;

        /// <summary>
        /// In-memory only; on a ScriptableObject it persists across uses of the asset until
        /// ResetTrigger is called.
        /// </summary>
        private bool _hasTriggered;

        // 重新挑戰時呼叫：清除已觸發紀錄
        public void ResetTrigger()
        {
            _hasTriggered = false;
        }

        public bool CheckTrigger(int time)
        {
            if (_hasTriggered) return false;

            // 秒數觸發
            bool trigger = _checkTriggerSecond && time == _triggerSecond;

            // 人數門檻觸發
            if (!trigger && _checkCountThreshold && NpcManager.Instance != null) trigger = NpcManager.Instance.GetCurrentCount(_thresholdTeam) <= _countThreshold;

            return trigger;
        }

        public IEnumerator ExecuteAction()
        {
            // Set before the condition check, so an event whose condition fails still counts as
            // triggered.
            _hasTriggered = true;

            // 檢查條件
            bool checkResult = true;
            if (_checkCondition) checkResult = _condition.Execute();

            if (checkResult)
            {
                // 依序執行每個動作，可等待動畫播放完成後再執行下一個
                foreach (BattleEventActionData action in _actions) yield return action.ExecuteRoutine();
            }
        }
    }
}
