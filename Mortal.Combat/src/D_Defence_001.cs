/*
 * Raises how much damage the source takes while the effect lasts, through a DamagedAddition
 * modifier stored under the effect's key and removed by that key.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(
       menuName = "Mortal/決鬥/狀態效果/防禦/提升自身受傷比例",
       fileName = "D_Add_Damaged_X")]
    public class D_Defence_001 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("受到傷害加成率"), MinValue(0), MaxValue(5)]
        private float _rate;

        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            string key = param.Effect.Key;
            // Rates run from 0 to 5, so the modifier runs from 0 to 500; a rate of 1.5 gives 150.
            int modify = Mathf.RoundToInt(_rate * 100);
            param.Source.Stat.DamagedAddition.AddModify(key, modify);
            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            string key = param.Effect.Key;
            param.Source.Stat.DamagedAddition.RemoveModify(key);
            yield return null;
        }
    }   
}
