/*
 * Starts only for a source whose karma is below the threshold. Init adds the same modifier to
 * attack dice and weapon dice, and it grows as karma falls. Remove takes both away by the same
 * key.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/特殊/性格屬性觸發/做人沒有下限", fileName = "S_048")]
    public class S_048 : CombatStateEffectUnitScriptable
    {
        /// <summary>
        /// 道德門檻
        /// </summary>
        [SerializeField][Label("道德門檻")] int _thresold = 40;

        /// <summary>
        /// 爆擊加成
        /// </summary>
        [SerializeField][Label("爆擊加成")] float _rate = 1f;

        public override bool InitCheck(CombatStateEffectParameter param)
        {
            var karma = param.Source.Stat.Data.Karma;
            // Strict comparison: karma equal to the threshold, such as 40 against the default 40,
            // does not qualify.
            return karma < _thresold;
        }
        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            var source = param.Source;
            var key = param.Effect.Key;
            var karma = source.Stat.Data.Karma;
            // Example: karma 30 with _rate 1 gives 70 to both dice stats. A karma above 100 would
            // give a negative value.
            var rate = (int)Mathf.RoundToInt((100 - karma) * _rate);

            source.Stat.AttackDiceAddition.AddModify(key, rate);
            source.Stat.WeaponDiceAddition.AddModify(key, rate);

            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            var source = param.Source;
            var key = param.Effect.Key;
            source.Stat.AttackDiceAddition.RemoveModify(key);
            source.Stat.WeaponDiceAddition.RemoveModify(key);
            yield return null;
        }
    }
}
