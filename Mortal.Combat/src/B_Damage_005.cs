/*
 * Adds a one-action damage bonus proportional to the source's disposition when its action is one
 * of the listed types. ApplyAfterAction adds it to CurrentDamageResult.Item under the effect key,
 * and ApplyAfterResult removes it.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenuAttribute(menuName = "Mortal/決鬥/狀態效果/攻擊/自身性情影響攻擊傷害", fileName = "B_Damage_005")]
    public class B_Damage_005 : CombatStateEffectUnitScriptable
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
                    int disposition = param.Source.Stat.Disposition;
                    // disposition * _rate is a float, so the division by 100 keeps fractions.
                    // Disposition 20, _rate 1 and base damage 50 give 50 * 0.2 = 10. A negative
                    // disposition yields a negative value.
                    int value = Mathf.RoundToInt(param.Source.GetAttackBaseDamage() * (disposition * _rate / 100));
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
