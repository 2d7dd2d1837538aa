/*
 * Runs a subclass's Action coroutine at one inspector-chosen combat timing, optionally only when a
 * character's current action matches. Each of the six Apply and Trigger overrides tests _trigger
 * against its own timing and then calls CheckCondition. CheckCondition passes at once unless
 * _condition is set; otherwise CheckActionCondition looks for the chosen side's
 * CurrentActionResult in _typeList and tests the success and hit flags in turn. The private
 * properties exist so the ShowIf attributes can name them, hiding inspector fields that the flags
 * above them make irrelevant.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    /// <summary>
    /// Base for effects that run at one configured timing, gated by an optional check of a
    /// character's current action result.
    /// </summary>
    public abstract class C_Effect_Base : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("觸發時機")]
        protected CombatActionTriggerType _trigger = CombatActionTriggerType.動作開始前;
        /// <summary>
        /// When this is false, every field below is ignored and CheckCondition always passes.
        /// </summary>
        [SerializeField, Label("觸發條件")]
        protected bool _condition;
        /// <summary>
        /// Chooses which side GetController returns, and so whose CurrentActionResult is tested.
        /// </summary>
        [SerializeField, Label("角色"), ShowIf(nameof(Condition))]
        protected CombatCharacterType _character = CombatCharacterType.我方;
        
        [SerializeField, Label("發動判斷"), ShowIf(nameof(Condition))]
        protected bool _checkSuccess = true;
        [SerializeField, Label("是否成功發動"), ShowIf(EConditionOperator.And, nameof(Condition), nameof(CheckSuccess))]
        protected bool _success = true;
        [SerializeField, Label("命中判斷"), ShowIf(EConditionOperator.And, nameof(Condition), nameof(Success), nameof(CheckSuccess))]
        protected bool _checkHit = true;
        [SerializeField, Label("攻擊是否命中"), ShowIf(EConditionOperator.And, nameof(Condition), nameof(Success), nameof(CheckSuccess), nameof(CheckHit))]
        protected bool _hit = true;
        /// <summary>
        /// The first entry equal to the current action's type decides the result, so repeated
        /// entries change nothing.
        /// </summary>
        [Header("動作指令")]
        [SerializeField,Label("動作類型"), ShowIf(nameof(Condition))]
        protected CombatActionType[] _typeList;

        private bool CheckSuccess => _checkSuccess;
        private bool Success => _success;
        private bool CheckHit => _checkHit;
        
        private bool Condition => _condition;
        
        /// <summary>
        /// Each hook runs Action only when its own trigger enum matches, so exactly one timing
        /// fires per asset.
        /// </summary>
        public override IEnumerator ApplyBeforeAction(CombatStateEffectParameter param)
        {
            if (_trigger == CombatActionTriggerType.動作開始前 && CheckCondition(param))
            {
                yield return Action(param);
            }
        }

        public override IEnumerator ApplyInitAction(CombatStateEffectParameter param)
        {
            if (_trigger == CombatActionTriggerType.初始化動作 && CheckCondition(param))
            {
                yield return Action(param);
            }
        }

        public override IEnumerator ApplyAfterAction(CombatStateEffectParameter param)
        {
            if (_trigger == CombatActionTriggerType.動作開始後 && CheckCondition(param))
            {
                yield return Action(param);
            }
        }

        public override IEnumerator ApplyBeforeResult(CombatStateEffectParameter param)
        {
            if (_trigger == CombatActionTriggerType.回合結束前 && CheckCondition(param))
            {
                yield return Action(param);
            }
        }

        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            if (_trigger == CombatActionTriggerType.回合結束後 && CheckCondition(param))
            {
                yield return Action(param);
            }
        }

        public override IEnumerator TriggerAfterAttacked(CombatStateEffectParameter param)
        {
            if (_trigger == CombatActionTriggerType.被攻擊後 && CheckCondition(param))
            {
                yield return Action(param);
            }
        }
        
        /// <summary>
        /// The default body yields null once and does nothing; subclasses override it with the
        /// actual effect.
        /// </summary>
        protected virtual IEnumerator Action(CombatStateEffectParameter param)
        {
            yield return null;
        }
        
        protected bool CheckCondition(CombatStateEffectParameter param)
        {
            // With the condition off, the effect runs on every call of its trigger, whatever the
            // action or side.
            if (!_condition)
            {
                return true;
            }

            return CheckActionCondition(param);
        }

        /// <summary>
        /// Order matters: type match first, then success, then hit. Hit is checked only for attack
        /// actions when success is required.
        /// </summary>
        private bool CheckActionCondition(CombatStateEffectParameter param)
        {
            var controller = GetController(_character, param);
            var currentAction = controller.CurrentActionResult;
            // With the condition enabled, an empty type list never passes, unlike C_Effect_008
            // where an empty list matches all.
            if (currentAction == null || _typeList.Length == 0)
            {
                return false;
            }

            foreach (var actionType in _typeList)
            {
                if (currentAction.Action == actionType)
                {
                    // 不需要檢查成功
                    if (!_checkSuccess)
                    {
                        return true;
                    }
                    
                    // 檢查是否成功發動
                    if (!_success || !currentAction.IsSuccess)
                    {
                        // This is reached when either the wanted or the actual outcome is a
                        // failure, so hit is never checked here. _success false with a failed
                        // action gives true, _success true with a failed action gives false, and
                        // _success false with a successful action gives false.
                        return currentAction.IsSuccess == _success;
                    }
                    
                    // 不需要檢查命中
                    if (!_checkHit)
                    {
                        return true;
                    }

                    // 不是攻擊指令不需判斷命中
                    if (!CombatUtils.IsAttackAction(actionType))
                    {
                        // An action that CombatUtils does not class as an attack passes once
                        // success is satisfied, even when _hit is set.
                        return true;
                    }
                    
                    // 判斷命中
                    return currentAction.IsHit == _hit;
                }
            }
            
            return false;
        }
    }
}
