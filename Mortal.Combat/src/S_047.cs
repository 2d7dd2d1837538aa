/*
 * Before each action, restores the source's stamina by a fraction of its max stamina, showing the
 * number before applying it.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/特殊/氣力系/煉神還虛", fileName = "S_047")]
    public class S_047 : CombatStateEffectUnitScriptable
    {
        /// <summary>
        /// 氣力恢復率
        /// </summary>
        [SerializeField][Label("氣力恢復率")] float _rate = 1f;

        public override IEnumerator ApplyBeforeAction(CombatStateEffectParameter param)
        {
            CombatActionController source = param.Source;
            int MaxStamina = source.Stat.MaxStamina.FinalValue;
            // Example: max stamina 200 with _rate 0.1 restores 20. The default rate of 1 restores
            // an amount equal to the full max.
            int addStamina = Mathf.RoundToInt(MaxStamina * _rate);
            var combatManager = param.CombatManager;
            yield return combatManager.DisplayStamina(addStamina, param.Source);
            yield return source.ModifyStamina(addStamina);
        }
    }
}
