/*
 * Gives the chosen side a percentage boost to selected stats for one action, but only when the
 * effect's source has at least one support. ApplyBeforeAction adds a modifier keyed by the effect.
 * ApplyAfterResult takes it off again, and Remove does the same cleanup when the effect ends.
 */
using Mortal.Core;
using NaughtyAttributes;
using System.Collections;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/數值/其他/數值變化-支援同伴", fileName = "B_Stat_023")]
    public class B_Stat_023 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("目標對象")]
        private CombatCharacterType _target = CombatCharacterType.我方;
        [SerializeField, Label("數值")]
        private CombatStatType[] _statType;
        /// <summary>
        /// The fraction of each stat's current FinalValue that is added as a bonus. For example,
        /// 0.25 on a FinalValue of 40 adds 10.
        /// </summary>
        [SerializeField, Label("加成率")]
        private float _rate;

        public override IEnumerator ApplyBeforeAction(CombatStateEffectParameter param)
        {
            var key = param.Effect.Key;

            var supportCount = param.Source.GetSupportCount();
            // The support count only gates the effect: one support and five supports give the same
            // bonus.
            if (supportCount == 0)
            {
                yield break;
            }

            var castTarget = GetController(_target, param);
            foreach (var statType in _statType)
            {
                var item = castTarget.Stat.GetStatItem(statType);
                int value = Mathf.RoundToInt(item.FinalValue * _rate);
                item.AddModify(param.Effect.Key, value);
            }

            yield return null;
        }

        /// <summary>
        /// This removal is keyed, so the boost added before the action lasts only until the result
        /// has been resolved.
        /// </summary>
        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            var key = param.Effect.Key;

            var castTarget = GetController(_target, param);
            foreach (var statType in _statType)
            {
                var item = castTarget.Stat.GetStatItem(statType);
                item.RemoveModify(param.Effect.Key);
            }

            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            var key = param.Effect.Key;

            var castTarget = GetController(_target, param);
            foreach (var statType in _statType)
            {
                var item = castTarget.Stat.GetStatItem(statType);
                item.RemoveModify(param.Effect.Key);
            }

            yield return null;
        }
    }
}
