/*
 * Adds 1 to the BlockAttackCount of the side chosen by _type while the state lasts. The modifier
 * is keyed by the effect key, so Remove takes off only this contribution.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/Combat/Effect Unit/D_BlockAttack", fileName = "D_BlockAttack")]
    public class D_Action_002 : CombatStateEffectUnitScriptable
    {
        [SerializeField,Label("對象")]
        private CombatCharacterType _type = CombatCharacterType.我方;
        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            var key = param.Effect.Key;
            // Init and Remove both resolve the side from _type, so the same side gains and later
            // loses the modifier.
            GetController(_type, param).Stat.BlockAttackCount.AddModify(key, 1);
            yield return null;
        }
        
        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            string key = param.Effect.Key;
            GetController(_type, param).Stat.BlockAttackCount.RemoveModify(key);
            yield return null;
        }
    }
}
