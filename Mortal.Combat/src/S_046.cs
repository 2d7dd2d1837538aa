/*
 * When the effect starts, raises the source's max stamina by a fraction of its stamina's final
 * value, stored under the effect key.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/特殊/氣力系/煉氣化神", fileName = "S_046")]
    public class S_046 : CombatStateEffectUnitScriptable
    {
        /// <summary>
        /// 氣力提升率
        /// </summary>
        [SerializeField][Label("氣力提升率")] float _rate = 1f;

        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            string key = param.Effect.Key;
            CombatActionController source = param.Source;
            // Example: a stamina final value of 80 with _rate 0.5 adds 40. The default rate of 1
            // doubles the amount.
            int addStamina = Mathf.RoundToInt(source.Stat.Stamina.FinalValue * _rate);
            source.Stat.MaxStamina.AddModify(key, addStamina);
            yield return null;
        }
    }
}
