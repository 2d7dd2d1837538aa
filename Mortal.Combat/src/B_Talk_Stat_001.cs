/*
 * Adds a flat amount to the chosen side's TalkDamageAddition under the effect key. Remove takes
 * that keyed modifier off again.
 */
using NaughtyAttributes;
using System.Collections;

using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/數值/暗器與嘴功加成/提升嘴功傷害", fileName = "B_Talk_Stat_001")]
    public class B_Talk_Stat_001 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("目標對象")]
        private CombatCharacterType _target = CombatCharacterType.我方;
        /// <summary>
        /// Despite its name, this is a flat integer added unchanged, not a multiplier: a value of
        /// 10 adds exactly 10.
        /// </summary>
        [SerializeField, Label("加成值")]
        private int _rate;

        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            var castTarget = GetController(_target, param);
            var key = param.Effect.Key;

            castTarget.Stat.TalkDamageAddition.AddModify(key, _rate);

            yield return null;
        }

        /// <summary>
        /// Resolves the target through GetController the same way Init did, so the key is removed
        /// from the same stat it was added to.
        /// </summary>
        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            var castTarget = GetController(_target, param);
            var key = param.Effect.Key;

            castTarget.Stat.TalkDamageAddition.RemoveModify(key);

            yield return null;
        }
    }
}
