/*
 * Follows the same one-action pattern, driven by the source's current stamina. For a listed action
 * type it adds a bonus to CurrentDamageResult.Item after the action and removes it after the
 * result.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenuAttribute(menuName = "Mortal/決鬥/狀態效果/攻擊/自身氣力影響攻擊傷害", fileName = "B_Damage_006")]
    public class B_Damage_006 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("動作")]
        private CombatActionType[] _actionType;
        [SerializeField, Label("加成率")]
        private float _rate = 1f;

        public override IEnumerator ApplyAfterAction(CombatStateEffectParameter param)
        {
            CombatActionResult actionResult = param.Source.CurrentActionResult;
            foreach (CombatActionType action in _actionType) {
                if (action == actionResult.Action) {
                    int stamina = param.Source.Stat.CurrentStamina;
                    // Scales CurrentDamageResult.BaseDamage rather than GetAttackBaseDamage. The
                    // float _rate keeps the division exact, so stamina 30, _rate 1 and base 40
                    // give 40 * 0.3 = 12.
                    int value = Mathf.RoundToInt(param.Source.CurrentDamageResult.BaseDamage * (stamina * _rate / 100));
                    param.Source.CurrentDamageResult.Item.AddModify(param.Effect.Key, value);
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
