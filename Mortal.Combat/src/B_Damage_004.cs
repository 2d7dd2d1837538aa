/*
 * Raises the source's attack damage addition by an amount scaled from its strategy level for as
 * long as the effect lasts. Init adds the modifier under the effect key and Remove drops it.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenuAttribute(menuName = "Mortal/決鬥/狀態效果/攻擊/戰術等級_提升傷害加成", fileName = "B_Damage_004")]
    public class B_Damage_004 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("傷害加成率"), MinValue(0), MaxValue(5)]
        private float _rate = 1;

        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            CombatActionController source = param.Source;
            // Example: StrategyLevel 3 and _rate 0.1 give RoundToInt(30) = 30.
            int value = Mathf.RoundToInt(source.Stat.Data.StrategyLevel * _rate * 100);
            source.Stat.AttackDamageAddition.AddModify(param.Effect.Key, value);
            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            param.Source.Stat.AttackDamageAddition.RemoveModify(param.Effect.Key);
            yield return null;
        }

    }
}
