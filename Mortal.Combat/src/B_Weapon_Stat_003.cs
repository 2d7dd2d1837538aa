/*
 * Gives the chosen side extra weapon dice by adding _dice to AddDice.Weapon in Init and
 * subtracting the same amount in Remove.
 */
using NaughtyAttributes;
using System.Collections;

using UnityEngine;

namespace Mortal.Combat
{
    //61.暗器施放時，額外使用更多骰子
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/數值/暗器與嘴功加成/提升暗器骰子", fileName = "B_Weapon_Stat_003")]
    public class B_Weapon_Stat_003 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("目標對象")]
        private CombatCharacterType _target = CombatCharacterType.我方;
        [SerializeField, Label("額外骰子")]
        private int _dice;

        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            var castTarget = GetController(_target, param);
            // This is plain arithmetic, not a keyed modifier. _dice and the resolved target must
            // be the same at Remove as at Init for the count to return to its earlier value.
            castTarget.Stat.AddDice.Weapon += _dice;
            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            var castTarget = GetController(_target, param);
            castTarget.Stat.AddDice.Weapon -= _dice;
            yield return null;
        }
    }
}
