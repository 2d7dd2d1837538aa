/*
 * Gives a chance to absorb an opponent's action in the IsAttackAction, IsWeaponAction or
 * IsUltimateAction categories, as the toggles allow, with an optional limit on blocks per applied
 * effect. ApplyAfterAction rolls and adds the absorb modifier. TriggerDuringAttack plays the block
 * VFX and an optional support-icon shake. ApplyAfterResult counts absorbed hits, removes the
 * effect when due, then clears the modifier and the BlockHelp flag. BlockHelp on the source's
 * stats marks a block as already set up, so a second effect of this kind doesn't arm in the same
 * action.
 */
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenuAttribute(menuName = "Mortal/決鬥/狀態效果/防禦/減免攻擊指令", fileName = "B_Defence_004")]
    public class B_Defence_004 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("傷害減免")]
        private float _damageAbsort = 1;
        [SerializeField, Label("發動機率")]
        private float _rate = 1;
        [SerializeField, Label("立即移除")]
        private bool _remove = true;
        [SerializeField, Label("捅人")]
        private bool _attackAction = true;
        [SerializeField, Label("暗器")]
        private bool _weaponAction = true;
        [SerializeField, Label("絕招")]
        private bool _ultimateAction = true;
        [SerializeField, Label("防禦特效")]
        private CombatVFXItem _blockVFX;
        [SerializeField, Label("擋下時晃動支援圖示")]
        private bool _punchSupportUI = true;
        [SerializeField, Label("可抵擋次數(0為無限)"), MinValue(0)]
        private int _blockCount;

        /// <summary>
        /// Keyed by the applied effect, so each effect using this asset keeps its own block count.
        /// </summary>
        private readonly Dictionary<CombatStateEffect, int> _currentBlockCounts = new();

        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            _currentBlockCounts[param.Effect] = 0;
            if (_blockCount > 0) {
                // DisplayCount is only set when blocks are limited; with 0 it is left as it was.
                param.Effect.DisplayCount = _blockCount;
            }
            yield return null;
        }

        public override IEnumerator ApplyAfterAction(CombatStateEffectParameter param)
        {
            CombatActionController target = param.Target;
            CombatActionController source = param.Source;
            CombatActionResult actionResult = target.CurrentActionResult;
            // Random.value lies in [0, 1], so a _rate of 1 or more always passes the roll.
            if (Random.value <= _rate && actionResult != null && actionResult.IsSuccess && CheckAction(param) && !source.Stat.BlockHelp) {
                int value = Mathf.RoundToInt(_damageAbsort * 100);
                source.Stat.DamageAbsorbAddition.AddModify(param.Effect.Key, value);
                source.Stat.BlockHelp = true;
            }
            yield return null;
        }

        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            CombatActionController target = param.Target;
            CombatActionController source = param.Source;
            CombatActionResult actionResult = target.CurrentActionResult;
            CombatStateEffect effect = param.Effect;
            if (actionResult != null && actionResult.IsSuccess && CheckAction(param) && source.Stat.BlockHelp) {
                bool remove = false;
                // A hit is counted only if this effect actually absorbed it, shown by its own
                // modifier still existing.
                if (_blockCount > 0 && actionResult.IsHit && source.Stat.DamageAbsorbAddition.ExistModify(effect.Key)) {
                    _currentBlockCounts.TryGetValue(effect, out var currentCount);
                    currentCount++;
                    _currentBlockCounts[effect] = currentCount;
                    // Example: _blockCount 3 shows 2 after the first counted hit and 1 after the
                    // second. The third hit reaches 3 and removes the effect.
                    remove = currentCount >= _blockCount;
                    // 顯示次數
                    effect.DisplayCount = Mathf.Max(_blockCount - currentCount, 0);
                    if (effect.UI != null) {
                        effect.UI.UpdateEffect();
                    }
                }
                // _remove removes the effect after its first qualifying result, even when blocks
                // are unlimited.
                if (_remove || remove) {
                    yield return source.InstantlyRemoveEffectByKey(effect.Key, true);
                }
            }
            // These are cleared on every path, so the absorb and the flag don't carry into the
            // next action.
            source.Stat.DamageAbsorbAddition.RemoveModify(param.Effect.Key);
            source.Stat.BlockHelp = false;
            yield return null;
        }

        public override IEnumerator TriggerDuringAttack(CombatStateEffectParameter param)
        {
            CombatActionController target = param.Target;
            CombatActionController source = param.Source;
            CombatActionResult actionResult = target.CurrentActionResult;
            if (actionResult != null && actionResult.IsSuccess && CheckAction(param) && source.Stat.BlockHelp) {
                Coroutine punch = null;
                CombatStateEffect effect = param.Effect;
                if (_punchSupportUI && effect.StateType == CombatStateType.Support && effect.UI != null && source.Stat.DamageAbsorbAddition.ExistModify(effect.Key)) {
                    // The shake runs as its own coroutine on the combat manager, so it plays
                    // alongside the VFX and is awaited afterwards.
                    punch = param.CombatManager.StartCoroutine(effect.UI.Punch());
                }
                yield return HandleVfxItem(source, _blockVFX, param);
                if (punch != null) {
                    yield return punch;
                }
            }
            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            param.Source.Stat.DamageAbsorbAddition.RemoveModify(param.Effect.Key);
            // A disabled effect leaves before its count entry is dropped, so its block count is
            // kept.
            if (param.Effect.Disable) {
                yield break;
            }
            _currentBlockCounts.Remove(param.Effect);
            yield return null;
        }

        private bool CheckAction(CombatStateEffectParameter param)
        {
            CombatActionResult result = param.Target.CurrentActionResult;
            bool check = false;
            if (_attackAction) {
                // The enabled categories are OR-ed; with all three toggles off, no action ever
                // matches.
                check |= result.IsAttackAction();
            }
            if (_weaponAction) {
                check |= result.IsWeaponAction();
            }
            if (_ultimateAction) {
                check |= result.IsUltimateAction();
            }
            return check;
        }
    }
}
