/*
 * Sets the source's attack combo count to a fixed value at Init, then has the controller refresh
 * its combo state.
 */
using System.Collections;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/數值/連擊相關/初始連擊數", fileName = "B_Stat_007")]
    public class B_Stat_007 : CombatStateEffectUnitScriptable
    {
        [SerializeField, NaughtyAttributes.Label("加成率")]
        private int _combo;
        
        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            var controller = param.Source;
            // Overwrites the current count instead of adding to it.
            controller.Stat.AttackComboCount = _combo;
            yield return controller.UpdateAttackCombo();
        }
    }
}
