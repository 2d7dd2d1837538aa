/*
 * Adds 1 to the BlockWeaponCount of the side chosen by _type while the state is active. Remove
 * drops that contribution by the effect key.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/Combat/Effect Unit/D_BlockWeapon", fileName = "D_BlockWeapon")]
    public class D_Action_007 : CombatStateEffectUnitScriptable
    {
        [SerializeField,Label("對象")]
        private CombatCharacterType _type = CombatCharacterType.我方;
        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            var key = param.Effect.Key;
            // The same _type lookup runs in Remove, so the modifier is added to and taken from one
            // side.
            GetController(_type, param).Stat.BlockWeaponCount.AddModify(key, 1);
            yield return null;
        }
        
        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            var key = param.Effect.Key;
            GetController(_type, param).Stat.BlockWeaponCount.RemoveModify(key);
            yield return null;
        }
    }
}
