/*
 * Raises the source's attack damage addition for one attack when a chosen combatant holds some or
 * all of the listed state effects. ApplyAfterAction checks the action type and the holder's
 * effects, then adds a modifier under the effect key plus a fixed suffix. ApplyAfterResult and
 * Remove both take that key back, so the bonus ends after the result or when the effect leaves
 * early.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenuAttribute(menuName = "Mortal/決鬥/狀態效果/攻擊/對象持有狀態提升傷害", fileName = "B_Damage_007")]
    public class B_Damage_007 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("檢查對象")]
        private CombatCharacterType _checkCharacter = CombatCharacterType.敵方;
        [SerializeField, Label("持有狀態")]
        private CombatStateEffectScriptable[] _existEffects;
        [SerializeField, Label("判斷方式")]
        private CheckMode _checkMode;
        [SerializeField, Label("動作類型(空白為所有攻擊)")]
        private CombatActionType[] _actionTypes;
        [SerializeField, Label("傷害加成率"), MinValue(-1), MaxValue(10)]
        private float _rate = 0.5f;

        public override IEnumerator ApplyAfterAction(CombatStateEffectParameter param)
        {
            CombatActionController source = param.Source;
            if (IsMatchAction(source.CurrentActionResult) && CheckEffects(GetController(_checkCharacter, param))) {
                // _rate is scaled by 100, so 0.5 gives 50 and the allowed minimum of -1 gives
                // -100, a reduction.
                int value = Mathf.RoundToInt(_rate * 100);
                source.Stat.AttackDamageAddition.AddModify(GetModifyKey(param), value);
            }
            yield return null;
        }

        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            param.Source.Stat.AttackDamageAddition.RemoveModify(GetModifyKey(param));
            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            param.Source.Stat.AttackDamageAddition.RemoveModify(GetModifyKey(param));
            yield return null;
        }

        private string GetModifyKey(CombatStateEffectParameter param)
        {
            // The suffix keeps this modifier apart from any other entry stored under the bare
            // effect key.
            return param.Effect.Key + "_B_Damage_007";
        }

        private bool IsMatchAction(CombatActionResult result)
        {
            // An empty or unset list means any attack, as decided by IsAnyAttackAction.
            if (_actionTypes == null || _actionTypes.Length == 0) {
                return result.IsAnyAttackAction();
            }
            return _actionTypes.Contains(result.Action);
        }

        private bool CheckEffects(CombatActionController controller)
        {
            // Null slots are dropped first. No controller, or no remaining effects, means no
            // bonus. Any mode other than 全部都持有 uses the any-one test.
            List<CombatStateEffectScriptable> splitEffects = _existEffects?.Where(x => x != null).ToList();
            if (controller == null || splitEffects == null || splitEffects.Count == 0) {
                return false;
            }
            if (_checkMode != CheckMode.全部都持有) {
                return splitEffects.Any(x => controller.ExistEffect(x.Key));
            }
            return splitEffects.All(x => controller.ExistEffect(x.Key));
        }

        private enum CheckMode
        {
            持有任一個,
            全部都持有,
        }
    }
}
