/*
 * Describes one timed battle event. CheckTime tells a caller whether a given second is the trigger
 * second, and ExecuteAction may first test a condition before running every configured action.
 */
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Battle
{
    [CreateAssetMenu(menuName = "Mortal/戰役/事件/設定", fileName = "BattleEventData")]
    public class BattleEventData : ScriptableObject
    {
        [SerializeField, Label("觸發秒數")]
        private int _triggerSecond;

        [SerializeField, Label("啟用條件")]
        private bool _checkCondition;

        [SerializeField, Label("觸發條件")]
        private ConditionResultData _condition;

        [SerializeField, Label("動作")]
        private BattleEventActionData[] _actions;

        /// <summary>
        /// Only an exact integer match passes: with _triggerSecond 30, a time of 30 matches but 29
        /// and 31 do not.
        /// </summary>
        public bool CheckTime(int time)
        {
            return time == _triggerSecond;
        }

        public void ExecuteAction()
        {
            var result = true;
            // With the check off, result stays true and the actions always run.
            if (_checkCondition)
            {
                result = _condition.Execute();
            }

            if (result)
            {
                // Actions run one after another in array order.
                foreach (var battleEventActionData in _actions)
                {
                    battleEventActionData.Execute();
                }    
            }   
        }
    }
}
