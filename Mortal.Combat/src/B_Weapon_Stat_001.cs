/*
 * Raises the chosen side's 暗器命中 stat by a share of its own weapon hit rate. Init computes the
 * amount once and adds it under the effect key to the 暗器命中 stat item. Remove removes that key.
 */
using NaughtyAttributes;
using System.Collections;

using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/數值/暗器與嘴功加成/提升暗器命中率", fileName = "B_Weapon_Stat_001")]
    public class B_Weapon_Stat_001 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("目標對象")]
        private CombatCharacterType _target = CombatCharacterType.我方;
        [SerializeField, Label("加成率")]
        private float _rate;

        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            var castTarget = GetController(_target, param);
            // For example, a GetWeaponHitRate of 60 with _rate 0.2 adds 12. The amount is fixed at
            // Init and is not refreshed if the weapon's hit rate changes later.
            int value = Mathf.RoundToInt(castTarget.GetWeaponHitRate() * _rate);
            var key = param.Effect.Key;

            castTarget.Stat.GetStatItem(CombatStatType.暗器命中).AddModify(key, value);

            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            var castTarget = GetController(_target, param);
            var key = param.Effect.Key;

            castTarget.Stat.GetStatItem(CombatStatType.暗器命中).RemoveModify(key);

            yield return null;
        }
    }
}
