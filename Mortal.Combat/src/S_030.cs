/*
 * When the source readies with 備揍, raises its block parry and dodge for the exchange. After the
 * result, it grants the source a state effect if the target's action did not hit, then removes
 * both modifiers. The removal is not gated on the source's action.
 */
using NaughtyAttributes;
using System.Collections;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/特殊/防禦反制/猿王迴風", fileName = "S_030")]
    public class S_030 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("格檔加成")]
        private float _parryRate = 0.1f;

        [SerializeField, Label("迴避加成")]
        private float _dodgeRate = 0.1f;

        [SerializeField, Label("賦予狀態")]
        private CombatStateEffectScriptable _effect;

        public override IEnumerator ApplyAfterAction(CombatStateEffectParameter param)
        {
            CombatActionController source = param.Source;
            if (source.CurrentActionResult.Action == Mortal.Combat.CombatActionType.備揍)
            {
                // 【增加】格檔與閃避增加
                string key = param.Effect.Key;
                // Fractions become percent points, so 0.1 gives 10 for each stat.
                int parryRate = Mathf.RoundToInt(_parryRate * 100);
                int dodgeRate = Mathf.RoundToInt(_dodgeRate * 100);
                CombatStatController stat = source.Stat;
                stat.BlockParryAddition.AddModify(key, parryRate);
                stat.BlockDodgeAddition.AddModify(key, dodgeRate);
            }
            yield return null;
        }

        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            string key = param.Effect.Key;
            CombatActionController source = param.Source;
            CombatActionController target = param.Target;
            CombatStatController stat = source.Stat;

            // The reward checks only the target's IsHit, not whether the target attacked at all.
            if (source.CurrentActionResult.Action == Mortal.Combat.CombatActionType.備揍
                && !target.CurrentActionResult.IsHit)
            {
                yield return source.AddStateEffect(_effect.Key, 0);
            }

            // The modifiers are removed after the state effect is added, so that effect is granted
            // while the bonuses still stand.
            stat.BlockDodgeAddition.RemoveModify(key);
            stat.BlockParryAddition.RemoveModify(key);
            yield return null;
        }
    }
}
