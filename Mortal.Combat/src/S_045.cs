/*
 * Adds an attack-damage bonus to the source for ultimate actions only, scaled by the source's
 * Xingyi value. It is stored under the effect key and removed on any other action and in Remove.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/絕招/神雷", fileName = "S_045")]
    public class S_045 : CombatStateEffectUnitScriptable
    {
        /// <summary>
        /// 形意拳精通傷害增加率
        /// </summary>
        [SerializeField][Label("形意拳精通傷害增加率")] float _rate = 1f;
        public override IEnumerator ApplyAfterAction(CombatStateEffectParameter param)
        {
            string key = param.Effect.Key;
            CombatActionController source = param.Source;

            var xingyi = source.Stat.Data.Xingyi;
            // Removing the bonus on non-ultimate actions keeps it from carrying over to other
            // action kinds.
            if (!source.CurrentActionResult.IsUltimateAction())
            {
                source.Stat.AttackDamageAddition.RemoveModify(key);
                yield break;
            }

            // Example: Xingyi 2 and _rate 0.1 give a modifier of 20.
            var addRate = Mathf.RoundToInt(xingyi * _rate * 100f);
            source.Stat.AttackDamageAddition.AddModify(key, addRate);

            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            string key = param.Effect.Key;
            param.Source.Stat.AttackDamageAddition.RemoveModify(key);
            yield return null;
        }
    }
}
