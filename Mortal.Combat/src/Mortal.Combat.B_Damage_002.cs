/*
 * Adds extra damage to the current hit when the source's current action is one of _actionType. The
 * bonus scales with one of the source's own stats. ApplyAfterAction puts the bonus into
 * CurrentDamageResult.Item under the effect's key, and ApplyAfterResult removes that key.
 */
using UnityEngine;
using NaughtyAttributes;
using System.Collections;

namespace Mortal.Combat
{
    /// <summary>
    /// 根據自身特定指令本身數值，影響本次傷害
    /// </summary>
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/攻擊/自身數值影響傷害", fileName = "B_Damage_002")]
    public class B_Damage_002 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("數值")]
        private CombatStatType _statType = CombatStatType.內力;

        [SerializeField, Label("加成率")]
        private float _rate = 1f;

        [SerializeField, Label("動作")]
        private CombatActionType[] _actionType;

        public override IEnumerator ApplyAfterAction(CombatStateEffectParameter param)
        {
            var result = param.Source.CurrentActionResult;
            foreach (var type in _actionType)
            {
                if (type == result.Action)
                {
                    var item = param.Source.Stat.GetStatItem(_statType);
                    // Bonus = base damage × (stat final value × _rate / 100), rounded. For
                    // example, base 20, stat 50 and rate 1 give 20 × 0.5 = 10.
                    var value = Mathf.RoundToInt(param.Source.GetAttackBaseDamage() * (item.FinalValue * _rate / 100));
                    param.Source.CurrentDamageResult.Item.AddModify(param.Effect.Key, value);
                    // The loop stops at the first match, so a type listed twice still adds the
                    // bonus only once.
                    break;
                }
            }
            yield return null;
        }

        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            param.Source.CurrentDamageResult.Item.RemoveModify(param.Effect.Key);
            yield return null;
        }
    }
}
