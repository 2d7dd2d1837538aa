/*
 * Fully absorbs the opponent's listed action types and removes itself after _count such attacks
 * have hit. ApplyAfterAction arms the block with optional dialog, a 100 absorb modifier and a VFX.
 * TriggerDuringAttack shakes the effect icon on a hit. ApplyBeforeResult disarms, counts a hit and
 * removes the effect once the count is reached. Remove plays exit dialog, may apply follow-up
 * state effects and writes a flag value. _castBlock and _currentCount are fields of the asset that
 * Init resets.
 */
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;
using Mortal.Core;

namespace Mortal.Combat
{
    [CreateAssetMenuAttribute(menuName = "Mortal/決鬥/狀態效果/防禦/阻擋特定攻擊", fileName = "B_Defence_005")]
    public class B_Defence_005 : CombatStateEffectUnitScriptable
    {
        [SerializeField]
        private CombatActionType[] _actions;
        [SerializeField]
        private int _count = 1;
        [SerializeField, Label("發動前對話")]
        private CombatDialogItem[] _beforeDialogs;
        [SerializeField, Label("移除後對話")]
        private CombatDialogItem[] _removeDialogs;
        [SerializeField, Label("特效")]
        private CombatVFXItem _blockVFX;
        [SerializeField, Label("移除後狀態效果")]
        private CombatApplyStateItem[] _removeStateItem;
        [SerializeField, Label("旗標更新")]
        private FlagData _flagData;
        [SerializeField]
        private int _flagValue;

        private bool _castBlock;
        private int _currentCount;

        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            _castBlock = false;
            _currentCount = 0;
            yield return null;
        }

        public override IEnumerator ApplyAfterAction(CombatStateEffectParameter param)
        {
            CombatActionController target = param.Target;
            CombatActionController source = param.Source;
            CombatActionResult actionResult = target.CurrentActionResult;
            // The block arms once per action and stays armed until ApplyBeforeResult clears
            // _castBlock.
            if (!_castBlock && CheckAction(actionResult)) {
                if (_beforeDialogs != null) {
                    foreach (CombatDialogItem dialogItem in _beforeDialogs) {
                        yield return dialogItem.Action(param.CombatManager);
                    }
                }
                _castBlock = true;
                source.Stat.DamageAbsorbAddition.AddModify(param.Effect.Key, 100);
                yield return HandleVfxItem(source, _blockVFX, param);
            }
        }

        public override IEnumerator ApplyBeforeResult(CombatStateEffectParameter param)
        {
            CombatActionController target = param.Target;
            CombatActionController source = param.Source;
            CombatActionResult actionResult = target.CurrentActionResult;
            CombatStateEffect effect = param.Effect;
            if (_castBlock) {
                // The absorb modifier lasts only from the action until this point, covering one
                // attack.
                source.Stat.DamageAbsorbAddition.RemoveModify(param.Effect.Key);
                // Only a successful attack that lands counts. A missed or failed one uses up the
                // arming but not the count.
                if (actionResult != null && actionResult.IsSuccess && actionResult.IsAnyAttackAction() && actionResult.IsHit) {
                    _currentCount++;
                }
                _castBlock = false;
            }
            // Equality is enough because the count grows by one at a time. Example: _count 2
            // removes the effect on the second counted hit, while _count 0 removes it at the first
            // check, before any hit.
            if (_currentCount == _count) {
                yield return source.InstantlyRemoveEffectByKey(effect.Key, true);
            }
        }

        public override IEnumerator TriggerDuringAttack(CombatStateEffectParameter param)
        {
            CombatActionController target = param.Target;
            CombatActionController source = param.Source;
            CombatActionResult actionResult = target.CurrentActionResult;
            CombatStateEffect effect = param.Effect;
            if (_castBlock && actionResult != null && actionResult.IsSuccess && actionResult.IsAnyAttackAction() && actionResult.IsHit) {
                yield return effect.UI.Punch();
            }
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            // The modifier is dropped first, so a removal while still armed leaves no full absorb
            // behind.
            param.Source.Stat.DamageAbsorbAddition.RemoveModify(param.Effect.Key);
            if (_removeDialogs != null) {
                foreach (CombatDialogItem dialogItem in _removeDialogs) {
                    yield return dialogItem.Action(param.CombatManager);
                }
            }
            // Each follow-up effect goes to the controller chosen by its CastType. It is skipped
            // if already present there or if the CastRate roll fails.
            foreach (CombatApplyStateItem applyItem in _removeStateItem) {
                CombatActionController controller = GetController(applyItem.CastType, param);
                if (!controller.ExistEffect(applyItem.Effect.Key) && Random.value <= applyItem.CastRate) {
                    yield return controller.AddStateEffect(applyItem.Effect.Key);
                }
            }
            if (_flagData != null) {
                _flagData.State = _flagValue;
            }
        }

        private bool CheckAction(CombatActionResult action)
        {
            foreach (CombatActionType actionType in _actions) {
                if (actionType == action.Action) {
                    return true;
                }
            }
            return false;
        }
    }
}
