/*
 * Lowers the source's attack damage by an amount scaled by a relationship value; the modifier is
 * added under the effect's key on Init and removed on Remove.
 */
using System.Collections;
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenuAttribute(
        menuName = "Mortal/決鬥/狀態效果/攻擊/減少自身攻擊-好感度",
        fileName = "D_Damage_004")]
    public class D_Damage_004 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("好感度")]
        private RelationshipStat _data;
        [SerializeField, Label("傷害減少率"), MinValue(0), MaxValue(1)]
        private float _rate;

        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            // Dividing by 100f keeps this in floating point: with a relationship value of 80 and a
            // rate of 0.5, 0.8 × 0.5 × 100 gives 40, which is stored as -40.
            int modify = Mathf.RoundToInt(_data.Value / 100f * _rate * 100 * -1);
            param.Source.Stat.AttackDamageAddition.AddModify(param.Effect.Key, modify);
            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            param.Source.Stat.AttackDamageAddition.RemoveModify(param.Effect.Key);
            yield return null;
        }
    }
}
