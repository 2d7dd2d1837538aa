/*
 * Works across two hooks. After the target acts, ApplyAfterAction checks whether the action is one
 * of _targetActionType, and with chance _invalidRate cancels it. It then plays the invalidation
 * VFX, may add _shockEffect and plays the dialog lines. After the result, ApplyAfterResult
 * independently rolls _damageRate for an undodgeable dice strike. That strike writes no game log.
 * The two hooks share no state beyond the target itself.
 */
using System.Collections;
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/支援/傷害_指令無效_賦予狀態", fileName = "C_Attack_011")]
    public class C_Attack_011 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Header("觸發條件"), Label("對方指令")] private CombatActionType[] _targetActionType;

        [SerializeField, Label("無效化發動機率"), MinValue(0), MaxValue(1)] private float _invalidRate = 1f;
        [SerializeField, Label("無效化台詞")] private CombatDialogItem[] _invalidDialogs;
        [SerializeField, Label("無效化特效")] private CombatVFXItem _invalidVfxItem;

        [SerializeField, Header("重擊傷害"), Label("傷害發動機率"), MinValue(0), MaxValue(1)] private float _damageRate = 0.1f;
        [SerializeField, Label("傷害骰子")] private DiceStatItem _diceStat;

        [SerializeField, Header("追加狀態"), Label("狀態效果")] private CombatStateEffectScriptable _shockEffect;
        [SerializeField, Label("狀態發動機率"), MinValue(0), MaxValue(1)] private float _shockRate = 1f;

        [SerializeField, Header("特效"), Label("特效")] private CombatVFXItem _vfxItem;

        public override IEnumerator ApplyAfterAction(CombatStateEffectParameter param)
        {
            var source = param.Source;
            var target = param.Target;
            if (target.IsDead)
            {
                yield break;
            }
            // A null or empty action list never matches, so nothing is invalidated.
            if (!IsTargetActionMatch(target.CurrentActionResult.Action))
            {
                yield break;
            }
            if (Random.value <= _invalidRate)
            {
                // All three result fields and the displayed action name are rewritten together,
                // turning the action into a non-action the target could not perform.
                target.CurrentActionResult.IsSuccess = false;
                target.CurrentActionResult.Action = CombatActionType.無動作;
                target.CurrentActionResult.ResultType = CombatActionResultType.無法動作;
                target.UpdateCurrentActionName();
                yield return HandleVfxItem(source, _invalidVfxItem, param);
                // The shock effect is added only if configured, not already present, and its own
                // _shockRate roll passes.
                if (_shockEffect != null && !target.ExistEffect(_shockEffect.Key) && Random.value <= _shockRate)
                {
                    yield return target.AddStateEffect(_shockEffect.Key);
                }
                if (_invalidDialogs != null)
                {
                    foreach (var dialog in _invalidDialogs)
                    {
                        // Dialogs run in array order, each finishing before the next starts.
                        yield return dialog.Action(param.CombatManager);
                    }
                }
            }
            // Both the matched path and the unmatched path that fails the _invalidRate roll end
            // with this one extra null yield.
            yield return null;
        }

        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            var source = param.Source;
            var target = param.Target;
            var combatManager = param.CombatManager;
            if (target.IsDead)
            {
                yield break;
            }
            // A roll above _damageRate skips the strike. With 0.1, the strike fires about one time
            // in ten.
            if (Random.value > _damageRate)
            {
                yield break;
            }
            yield return param.UI.Cast();
            yield return HandleVfxItem(source, _vfxItem, param);
            yield return target.Shake(0.1f);
            var diceResult = DiceUtils.GetDiceResult(_diceStat.Dice, _diceStat.Sides);
            // For example, Base 4 plus a roll of 6 gives -10 health.
            var damage = (_diceStat.Base + diceResult.Result) * -1;
            yield return combatManager.DisplayHealth(damage, target);
            yield return target.ModifyHealth(damage);
            yield return param.UI.CastFinish();
        }

        /// <summary>
        /// A linear scan of the configured types that returns on the first equal entry.
        /// </summary>
        private bool IsTargetActionMatch(CombatActionType action)
        {
            if (_targetActionType == null)
            {
                return false;
            }
            foreach (var item in _targetActionType)
            {
                if (item == action)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
