/*
 * Adds a flat bonus to the current hit's damage when the source's action is one of the configured
 * action types, and takes it back once the result is done. ApplyAfterAction stores the bonus on
 * CurrentDamageResult.Item under the effect key, and ApplyAfterResult removes that same key, so
 * the bonus covers one action.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/攻擊/直接提升攻擊傷害", fileName = "B_Damage_003")]
    public class B_Damage_003 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("動作")]
        private CombatActionType[] _actionType;
        [SerializeField, Label("加成率")]
        private float _rate = 1f;

        public override IEnumerator ApplyAfterAction(CombatStateEffectParameter param)
        {
            CombatActionResult result = param.Source.CurrentActionResult;
            foreach (CombatActionType action in _actionType) {
                if (action == result.Action) {
                    // 目前攻擊基礎傷害
                    int value = Mathf.RoundToInt(param.Source.GetAttackBaseDamage() * _rate);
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
