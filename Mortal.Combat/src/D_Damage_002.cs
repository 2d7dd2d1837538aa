/*
 * Applies the same reduction as D_Damage_001, but to the target combatant: Init adds a negative
 * attack-damage modifier keyed by the effect, and Remove undoes it on the target under that same
 * key.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenuAttribute(
        menuName = "Mortal/決鬥/狀態效果/攻擊/減少敵方攻擊",
        fileName = "D_Damage_002")]
    public class D_Damage_002 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("傷害減少率"), MinValue(0), MaxValue(1)]
        private float _rate;

        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            // A rate of 0.4 becomes -40.
            int modify = Mathf.RoundToInt(_rate * 100 * -1);
            param.Target.Stat.AttackDamageAddition.AddModify(param.Effect.Key, modify);
            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            param.Target.Stat.AttackDamageAddition.RemoveModify(param.Effect.Key);
            yield return null;
        }
    }
}
