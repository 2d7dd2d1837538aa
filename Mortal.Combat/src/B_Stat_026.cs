/*
 * Turns one stat of a checked character into a flat bonus on stats of the cast target, which may
 * be the same character or another. Init reads the checked stat once, can replace it with its
 * complement from 100, scales it by _rate and adds the result under the effect key. Remove
 * resolves the cast target again and removes that key.
 */
using Mortal.Core;
using NaughtyAttributes;
using System.Collections;
using UnityEngine;

namespace Mortal.Combat
{
    /*
    65.內力太少時，實際防禦提高％
    諸如：通靈咒、五彩拳法、金剛、肉身成聖、推手、推宮
    */
    [CreateAssetMenuAttribute(menuName = "Mortal/決鬥/狀態效果/數值/其他/數值影響其他數值", fileName = "B_Stat_026")]
    public class B_Stat_026 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("檢查對象")]
        private CombatCharacterType _checkTarget = CombatCharacterType.我方;
        [SerializeField, Label("主要數值")]
        private CombatStatType _statType = CombatStatType.內力;
        /// <summary>
        /// When set, a low stat gives a high bonus: 30 becomes 70, and anything at or above 100
        /// becomes 0 through the Mathf.Max clamp.
        /// </summary>
        [SerializeField, Label("使用補數")]
        private bool _useComplement;

        [SerializeField, Label("對象")]
        private CombatCharacterType _castTarget = CombatCharacterType.我方;
        [SerializeField, Label("影響數值")]
        private CombatStatType[] _relationStat;
        [SerializeField, Label("加成率")]
        private float _rate;

        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            var checkTarget = GetController(_checkTarget, param);
            var castTarget = GetController(_castTarget, param);

            int value = checkTarget.Stat.GetStatItem(_statType).FinalValue;

            if(_useComplement)
            {
                value = Mathf.Max(0, 100 - value);
            }

            // With the complement on, a checked value of 30 and _rate 0.5 give 70 × 0.5 = 35,
            // added to each listed stat. The amount stays fixed until Remove runs.
            int applyValue = Mathf.RoundToInt(value * _rate);

            var key = param.Effect.Key;

            foreach (var statType in _relationStat)
            {
                var item = castTarget.Stat.GetStatItem(statType);
                item.AddModify(key, applyValue);
            }

            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            var castTarget = GetController(_castTarget, param);

            var key = param.Effect.Key;

            foreach (var statType in _relationStat)
            {
                var item = castTarget.Stat.GetStatItem(statType);
                item.RemoveModify(key);
            }

            yield return null;
        }
    }
}
