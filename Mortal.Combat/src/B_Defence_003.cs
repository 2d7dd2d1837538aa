/*
 * Lets the source survive a last stand once. Init puts a health floor in place. When health first
 * falls to _blockHealth or lower after an action, the effect plays dialog, adds a 100 absorb
 * modifier and shows a VFX. Before a later result it removes itself once the source is at or below
 * _minHealth and gets hit. Remove clears both modifiers, plays exit dialog, heals a share of max
 * health and writes a flag value. _castBlock is a field of the asset and is reset by Init.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;
using Mortal.Core;

namespace Mortal.Combat
{
    [CreateAssetMenuAttribute(menuName = "Mortal/決鬥/狀態效果/防禦/抵擋傷害特殊台詞", fileName = "B_Defence_003")]
    public class B_Defence_003 : CombatStateEffectUnitScriptable
    {
        [SerializeField]
        private int _blockHealth = 10;
        [SerializeField, Label("啟用發動台詞")]
        private bool _activeBlockDialog = true;
        [SerializeField, Label("啟用退場台詞")]
        private bool _activeRemoveDialog = true;
        [SerializeField, Label("最低血量")]
        private int _minHealth;
        [SerializeField, Label("特效")]
        private CombatVFXItem _blockVFX;
        [SerializeField, Label("恢復血量"), MinValue(0), MaxValue(1)]
        private float _resotreHealthRate;
        [SerializeField, Label("發動台詞")]
        private CombatDialogItem[] _blockDialog;
        [SerializeField, Label("退場台詞")]
        private CombatDialogItem[] _removeDialog;
        [SerializeField, Label("旗標更新")]
        private FlagData _flagData;
        [SerializeField]
        private int _flagValue;

        private bool _castBlock;

        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            string key = param.Effect.Key;
            param.Source.Stat.MinHealth.AddModify(key, _minHealth);
            _castBlock = false;
            yield return null;
        }

        public override IEnumerator ApplyAfterAction(CombatStateEffectParameter param)
        {
            CombatActionController target = param.Target;
            CombatActionController source = param.Source;
            CombatActionResult actionResult = target.CurrentActionResult;
            // _castBlock makes the trigger fire only once between Init calls, so later actions
            // skip it even while health stays low.
            if (!_castBlock && source.Stat.CurrentHealth <= _blockHealth) {
                if (_activeBlockDialog) {
                    foreach (CombatDialogItem dialogItem in _blockDialog) {
                        yield return dialogItem.Action(param.CombatManager);
                    }
                }
                _castBlock = true;
                // This is the value a rate of 1 produces in the other absorb effects here.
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
            // Removal needs both the block to have fired and health at or below _minHealth. Then
            // either a successful, hit-landing attack by the opponent or the source's own IsGetHit
            // flags it.
            if (_castBlock && source.Stat.CurrentHealth <= _minHealth) {
                if (actionResult != null && actionResult.IsSuccess && actionResult.IsAnyAttackAction() && actionResult.IsHit) {
                    effect.SetRemove(true);
                }
                // 如果被打到，不需要本回合免疫傷害，可以直接移除
                if (source.CurrentActionResult.IsGetHit) {
                    effect.SetRemove(true);
                }
            }
            // This check sits outside the block, so a removal flagged by any earlier step is also
            // carried out here.
            if (effect.IsRemove) {
                yield return source.InstantlyRemoveEffectByKey(effect.Key, true);
            }
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            string key = param.Effect.Key;
            CombatActionController source = param.Source;
            source.Stat.MinHealth.RemoveModify(key);
            source.Stat.DamageAbsorbAddition.RemoveModify(param.Effect.Key);
            if (_activeRemoveDialog) {
                foreach (CombatDialogItem dialogItem in _removeDialog) {
                    yield return dialogItem.Action(param.CombatManager);
                }
            }
            if (_resotreHealthRate > 0) {
                // Example: max health 200 and rate 0.5 heal 100. The amount is displayed before
                // ModifyHealth applies it.
                int health = Mathf.RoundToInt(param.Source.Stat.MaxHealthValue * _resotreHealthRate);
                yield return param.CombatManager.DisplayHealth(health, param.Source);
                yield return param.Source.ModifyHealth(health);
            }
            if (_flagData != null) {
                _flagData.State = _flagValue;
            }
        }
    }
}
