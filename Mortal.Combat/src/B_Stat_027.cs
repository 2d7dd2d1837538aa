/*
 * Grants the source extra combo attacks while the effect is active. Init adds _addCombo to
 * AttackComboAddition as a modifier keyed by the effect. Remove drops only the modifier stored
 * under that same key.
 */
using NaughtyAttributes;
using System.Collections;

using UnityEngine;

namespace Mortal.Combat
{
    /*
    150.花式.每招額外攻擊1次
    諸如：孔雀開屏、燕歸巢、兩儀劍法等等
    */
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/數值/連擊相關/自身額外連擊", fileName = "B_Stat_027")]
    public class B_Stat_027 : CombatStateEffectUnitScriptable
    {
        /// <summary>
        /// This value is added as-is to AttackComboAddition, and nothing here clamps it.
        /// </summary>
        [SerializeField, Label("額外連擊")]
        private int _addCombo = 1;

        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            var castTarget = param.Source;
            var key = param.Effect.Key;

            castTarget.Stat.AttackComboAddition.AddModify(key, _addCombo);

            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            var castTarget = param.Source;
            var key = param.Effect.Key;

            castTarget.Stat.AttackComboAddition.RemoveModify(key);

            yield return null;
        }
    }
}
