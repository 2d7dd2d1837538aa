/*
 * During an ultimate action, gives the source extra attack dice and a damage modifier whose sign
 * depends on whether the target is also attacking. After the result it removes both and applies
 * the configured state effect to the controller chosen by the item's cast type. Both hooks key the
 * modifiers by the effect's key, so the removal matches exactly what this effect added.
 */
using NaughtyAttributes;
using System.Collections;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/特殊/絕招觸發/絕影奇襲", fileName = "S_025")]
    public class S_025 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("額外骰子")]
        private int _addDice = 1;

        [SerializeField, Label("傷害加成"), Min(0), MaxValue(5)]
        private float _rate = 0.5f;

        [SerializeField]
        private CombatApplyStateItem _applyEffect;

        public override IEnumerator ApplyAfterAction(CombatStateEffectParameter param)
        {
            CombatActionController source = param.Source;
            CombatActionController target = param.Target;
            string key = param.Effect.Key;

            if (source.CurrentActionResult.IsUltimateAction())
            {
                int value = 0;

                // The extra dice are added for every ultimate, whatever the target does.
                source.Stat.AttackDiceAddition.AddModify(key, _addDice);

                if (target.CurrentActionResult.IsAnyAttackAction())
                {
                    // 目標也在攻擊
                    value = Mathf.RoundToInt(_rate * 100);
                }
                else
                {
                    // 目標非攻擊
                    value = Mathf.RoundToInt(_rate * 100) * -1;
                }

                source.Stat.AttackDamageAddition.AddModify(key, value);
            }

            yield return null;
        }

        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            CombatActionController source = param.Source;
            string key = param.Effect.Key;

            if (source.CurrentActionResult.IsUltimateAction())
            {
                source.Stat.AttackDiceAddition.RemoveModify(key);
                source.Stat.AttackDamageAddition.RemoveModify(key);

                // 賦予狀態
                CombatActionController applyEffectTarget = GetController(_applyEffect.CastType, param);
                if (_applyEffect != null)
                {
                    yield return applyEffectTarget.AddStateEffect(_applyEffect.Effect.Key, 0);
                }
            }
            yield return null;
        }
    }
}
