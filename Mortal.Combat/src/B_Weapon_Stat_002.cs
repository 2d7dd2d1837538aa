/*
 * Raises the chosen side's 暗器傷害 stat by a share of its own weapon base damage. Init computes the
 * amount once and adds it under the effect key to the 暗器傷害 stat item. Remove removes that key.
 */
using NaughtyAttributes;
using System.Collections;

using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/數值/暗器與嘴功加成/提升暗器傷害", fileName = "B_Weapon_Stat_002")]
    public class B_Weapon_Stat_002 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("目標對象")]
        private CombatCharacterType _target = CombatCharacterType.我方;
        [SerializeField, Label("加成率")]
        private float _rate;

        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            var castTarget = GetController(_target, param);
            // For example, a GetWeaponBaseDamage of 15 with _rate 0.4 adds 6. The amount is fixed
            // at Init and is not refreshed if the base damage changes later.
            int value = Mathf.RoundToInt(castTarget.GetWeaponBaseDamage() * _rate);
            var key = param.Effect.Key;

            castTarget.Stat.GetStatItem(CombatStatType.暗器傷害).AddModify(key, value);

            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            var castTarget = GetController(_target, param);
            var key = param.Effect.Key;

            castTarget.Stat.GetStatItem(CombatStatType.暗器傷害).RemoveModify(key);

            yield return null;
        }
    }
}
