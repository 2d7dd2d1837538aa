/*
 * Serves as the shared base for status effects that run one Action at a single configured moment.
 * Each of the six trigger overrides runs Action only when _trigger names its moment and
 * CheckCondition passes. CheckCondition first tests the optional flag comparison. If _condition is
 * on, it then requires the chosen character's current action to be in _typeList and to match the
 * success and hit settings. Subclasses override Action; the default only waits one frame.
 */
using UnityEngine;
using System.Collections;
using NaughtyAttributes;
using Mortal.Core;

namespace Mortal.Combat
{
    /// <summary>
    /// 決鬥狀態效果 (基底)
    /// </summary>
    public abstract class C_Effect_Base : CombatStateEffectUnitScriptable
    {
        /// <summary>
        /// Selects which one of the trigger overrides below is allowed to run Action.
        /// </summary>
        [SerializeField, Label("觸發時機")] protected CombatActionTriggerType _trigger = CombatActionTriggerType.動作開始前;

        [SerializeField, Label("觸發條件")] protected bool _condition;
        [SerializeField, Label("角色"), ShowIf(nameof(Condition))] protected CombatCharacterType _character = CombatCharacterType.我方;
        [SerializeField, Label("發動判斷"), ShowIf(nameof(Condition))] protected bool _checkSuccess = true;
        [SerializeField, Label("是否成功發動"), ShowIf(EConditionOperator.And, nameof(Condition), nameof(CheckSuccess))] protected bool _success = true;
        [SerializeField, Label("命中判斷"), ShowIf(EConditionOperator.And, nameof(Condition), nameof(Success), nameof(CheckSuccess))] protected bool _checkHit = true;
        [SerializeField, Label("攻擊是否命中"), ShowIf(EConditionOperator.And, nameof(Condition), nameof(Success), nameof(CheckSuccess), nameof(CheckHit))] protected bool _hit = true;

        [Header("動作指令"), SerializeField, Label("動作類型"), ShowIf(nameof(Condition))] protected CombatActionType[] _typeList;

        [Header("旗標條件"), SerializeField, Label("旗標判斷")] protected bool _checkFlag;
        [SerializeField, Label("旗標"), ShowIf(nameof(CheckFlag))] protected FlagData _flagData;
        [SerializeField, Label("邏輯運算"), ShowIf(nameof(CheckFlag))] protected StatCompareType _flagOp;
        [SerializeField, Label("比較值"), ShowIf(nameof(CheckFlag))] protected int _flagValue;

        /// <summary>
        /// The ShowIf attributes above refer to these wrappers by name to show or hide fields.
        /// </summary>
        private bool CheckSuccess => _checkSuccess;
        private bool Success => _success;
        private bool CheckHit => _checkHit;
        private bool Condition => _condition;
        private bool CheckFlag => _checkFlag;

        #region 觸發時機

        /// <summary>
        /// Every trigger method follows this shape, so with any other _trigger value this override
        /// finishes without doing anything.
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

        #endregion

        #region 觸發後動作

        /// <summary>
        /// The default does nothing but wait a frame; subclasses put their effect here.
        /// </summary>
        protected virtual IEnumerator Action(CombatStateEffectParameter param)
        {
            yield return null;
        }

        /// <summary>
        /// The flag test runs first, so a failing flag blocks the effect even when _condition is
        /// off.
        /// </summary>
        protected bool CheckCondition(CombatStateEffectParameter param)
        {
            if (!CheckFlagCondition())
            {
                return false;
            }

            if (!_condition)
            {
                return true;
            }

            return CheckActionCondition(param);
        }

        private bool CheckFlagCondition()
        {
            if (!_checkFlag)
            {
                return true;
            }

            // A missing flag while _checkFlag is on is logged and counts as a failed condition.
            if (_flagData == null)
            {
                Debug.LogError($"{name} 未設定旗標");

                return false;
            }

            return GameStatUtils.StatCompare(_flagData.State, _flagValue, _flagOp);
        }

        private bool CheckActionCondition(CombatStateEffectParameter param)
        {
            // _character picks which side's action result is tested, through GetController.
            CombatActionController source = GetController(_character, param);
            CombatActionResult sourceResult = source.CurrentActionResult;

            // A missing current action result or an empty type list fails the check.
            if (sourceResult == null || _typeList.Length == 0)
            {
                return false;
            }

            // Only the first entry matching the action decides, since every branch after a match
            // returns; later duplicates are never reached.
            foreach (CombatActionType type in _typeList)
            {
                if (sourceResult.Action != type)
                {
                    continue;
                }

                if (!_checkSuccess)
                {
                    return true;
                }

                // When _success is false, the effect fires only if the action failed, and hit is
                // not checked. A failed action never passes when _success is true.
                if (!_success || !sourceResult.IsSuccess)
                {
                    return sourceResult.IsSuccess == _success;
                }

                if (!_checkHit)
                {
                    return true;
                }

                // Hit is compared only for types that CombatUtils.IsAttackAction accepts, so a
                // successful non-attack action passes here even with _hit set.
                if (!CombatUtils.IsAttackAction(type))
                {
                    return true;
                }

                // Example: a successful attack that missed passes only when _hit is false.
                return sourceResult.IsHit == _hit;
            }

            return false;
        }

        #endregion  
    }
}
