/*
 * Turns the source's attack combo count into a modifier on stats of a chosen character for a
 * single action. The modifier is added before the action and removed after the result, and again
 * on Remove.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/數值/連擊相關/連擊數影響其他數值", fileName = "B_Stat_011")]

    public class B_Stat_011 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("對象")]
        private CombatCharacterType _character = CombatCharacterType.我方;
        [SerializeField, Label("影響數值")]
        private CombatStatType[] _relationStat;
        [SerializeField, Label("加成率")]
        private float _rate;

        public override IEnumerator ApplyBeforeAction(CombatStateEffectParameter param)
        {
            var source = param.Source;
            var target = GetController(_character, param);
            var mainValue = source.Stat.AttackComboCount;
            // Example: combo 5 at rate 0.3 gives 1.5, rounded to 2; with no combo the modifier is
            // 0.
            var modifyValue = Mathf.RoundToInt(mainValue * _rate);
            var key = param.Effect.Key;
            
            foreach (var stat in _relationStat)
            {
                target.Stat.GetStatItem(stat).AddModify(key, modifyValue);
            }
            yield return null;
        }

        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            // Reuses Remove's cleanup, so the bonus does not carry into the next action, where it
            // is recomputed from the new combo count.
            yield return Remove(param);
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            var target = GetController(_character, param);
            var key = param.Effect.Key;
            foreach (var stat in _relationStat)
            {
                target.Stat.GetStatItem(stat).RemoveModify(key);
            }
            
            yield return null;
        }
    }
}
