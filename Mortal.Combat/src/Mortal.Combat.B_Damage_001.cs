/*
 * Raises the source's attack damage addition while the effect is active. It stores _rate as a
 * whole-percent modifier under the effect's key and removes that key on Remove.
 */
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;
using Mortal.Core;

namespace Mortal.Combat
{
    /// <summary>強化角色傷害加成，Param (null) 
    /// </summary>
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/攻擊/提升傷害加成", fileName = "B_Damage_001")]
    public class B_Damage_001 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("傷害加成率"), MinValue(0), MaxValue(10)]
        private float _rate;

        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            // Converts the rate to whole percent: a rate of 0.25 gives 25, and 1.234 rounds to
            // 123.
            int value = Mathf.RoundToInt(_rate * 100);
            param.Source.Stat.AttackDamageAddition.AddModify(param.Effect.Key, value);
            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            param.Source.Stat.AttackDamageAddition.RemoveModify(param.Effect.Key);
            yield return null;
        }
    }
}
