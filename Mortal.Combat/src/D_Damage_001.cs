/*
 * Lowers the source combatant's attack damage while the effect is active: Init adds a negative
 * modifier under the effect's key, and Remove takes off the modifier stored under that same key.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(
        menuName = "Mortal/決鬥/狀態效果/攻擊/減少自身攻擊",
        fileName = "D_Damage_001")]
    public class D_Damage_001 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("傷害減少率"), MinValue(0), MaxValue(1)]
        private float _rate;

        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            // The rate becomes a negative whole number in hundredths, so 0.25 gives -25.
            int modify = Mathf.RoundToInt(_rate * 100 * -1);
            param.Source.Stat.AttackDamageAddition.AddModify(param.Effect.Key, modify);
            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            param.Source.Stat.AttackDamageAddition.RemoveModify(param.Effect.Key);
            yield return null;
        }
    }
}
