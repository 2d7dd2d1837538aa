/*
 * Before each action, keeps an anger modifier on the target only while the target has a debuff,
 * checking again every time.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(
     menuName = "Mortal/決鬥/狀態效果/特殊/其他/落井下石",
     fileName = "S_006")]
    public class S_006 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("激怒值加成")]
        private int _angryValue;

        public override IEnumerator ApplyBeforeAction(CombatStateEffectParameter param)
        {
            string key = param.Effect.Key;
            CombatActionController target = param.Target;
            CombatStatItem angerItem = target.Stat.AdditionAngryValue;
            // Existence is checked first so the modifier is not added again on later actions; once
            // the debuffs are gone it is removed, and it comes back if a debuff returns.
            bool isExist = angerItem.ExistModify(key);
            if (target.HasDebuffEffect())
            {
                if (!isExist)
                {
                    angerItem.AddModify(key, _angryValue);
                }
            }
            else
            {
                angerItem.RemoveModify(key);
            }

            yield return null;
        }
    }
}
