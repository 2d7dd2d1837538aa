/*
 * After each action, either sets or clears a percentage attack damage bonus on the source,
 * depending on whether that action was an ultimate. Remove also clears the bonus when the effect
 * ends.
 */
using System.Collections;
using UnityEngine;
using NaughtyAttributes;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/數值/絕招與鎖定/調整絕招傷害", fileName = "B_Stat_013")]

    public class B_Stat_013 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("傷害加成率")]
        private float _rate;

        public override IEnumerator ApplyAfterAction(CombatStateEffectParameter param)
        {
            var key = param.Effect.Key;
            var controller = param.Source;

            // Any action that is not an ultimate adds nothing and clears the bonus.
            if (!controller.CurrentActionResult.IsUltimateAction())
            {
                controller.Stat.AttackDamageAddition.RemoveModify(key);
                yield break;
            }
            
            // The rate is stored as a whole percent: 0.25 becomes 25, and 0.125 becomes 12 because
            // halves round to even.
            var addPercent = Mathf.RoundToInt(_rate * 100);
            // The bonus stays on until the next ApplyAfterAction or Remove.
            controller.Stat.AttackDamageAddition.AddModify(key, addPercent);

            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            var key = param.Effect.Key;
            // The bonus is also cleared here.
            param.Source.Stat.AttackDamageAddition.RemoveModify(key);
            yield return null;
        }
    }
}
