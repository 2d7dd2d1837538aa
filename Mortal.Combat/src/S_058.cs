/*
 * Checks the chosen side's health before each action and after each result. The first time that
 * side is alive and at or below the percent threshold, the effect marks itself removed and removes
 * itself from the source. It then plays its dialogs and, on a CastRate roll, adds the configured
 * state CastCount times to the CastType side. Checking at both points catches health drops from
 * either phase, and the IsRemove guard keeps it from firing twice.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/特殊/低血量觸發/血量低於門檻移除並賦予狀態", fileName = "S_058")]
    public class S_058 : CombatStateEffectUnitScriptable
    {
        /// <summary>
        /// 觸發台詞
        /// </summary>
        [SerializeField][Label("觸發台詞")] CombatDialogItem[] _dialogs;

        /// <summary>
        /// 檢查對象
        /// </summary>
        [SerializeField][Label("檢查對象")] CombatCharacterType _checkType = CombatCharacterType.我方;
        /// <summary>
        /// 觸發的血量比例
        /// </summary>
        [SerializeField][Label("血量低於百分比")][MinValue(0)][MaxValue(100)] float _triggerHealthPct = 30;

        /// <summary>
        /// 賦予狀態
        /// </summary>
        [SerializeField][Label("賦予狀態")] CombatApplyStateItem _applyState;


        public override IEnumerator ApplyBeforeAction(CombatStateEffectParameter param)
        {
            yield return CheckAndTrigger(param);
        }

        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            yield return CheckAndTrigger(param);
        }

        private IEnumerator CheckAndTrigger(CombatStateEffectParameter param)
        {
            var effect = param.Effect;

            // Stops any call after the first trigger, including a later check in the same round.
            if (effect.IsRemove)
            {
                yield break;
            }

            CombatActionController target = GetController(_checkType, param);
            if (target.IsDead)
            {
                yield break;
            }

            // At or below triggers: with the default 30, a health percent of exactly 30 fires.
            if (target.Stat.CurrentHealthPct > _triggerHealthPct)
            {
                yield break;
            }

            // Marked before the first yield, so a later call of CheckAndTrigger, even while this
            // one is still yielding, stops at the IsRemove check.
            effect.SetRemove(true);
            CombatManager combatManager = param.CombatManager;
            // Removal is always from the Source, whichever side _checkType watched.
            yield return param.Source.InstantlyRemoveEffectByKey(effect.Key, true);

            if (_dialogs != null)
            {
                foreach (var item in _dialogs)
                {
                    yield return item.Action(combatManager);
                }
            }

            // The effect on the source plays even when the cast roll fails. One roll covers all
            // copies, and a CastCount of 0 or less adds nothing.
            if (_applyState != null && _applyState.Effect != null)
            {
                var castController = GetController(_applyState.CastType, param);
                yield return HandleVfxItem(param.Source, _applyState.VFXItem, param);
                if (Random.value <= _applyState.CastRate)
                {
                    for (int i = 0; i < _applyState.CastCount; i++)
                    {
                        yield return castController.AddStateEffect(_applyState.Effect.Key);
                    }

                }
            }
        }
    }
}
