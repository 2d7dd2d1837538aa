/*
 * Stops the chosen side from acting by adding a -1 CanActionCount modifier on Init. Remove deletes
 * that keyed modifier again.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/Combat/Effect Unit/D_StopAction", fileName = "D_StopAction")]
    public class D_Action_009 : CombatStateEffectUnitScriptable
    {
        [SerializeField,Label("對象")]
        private CombatCharacterType _type = CombatCharacterType.我方;
        
        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            var key = param.Effect.Key;
            // A fixed -1 under the effect key; Remove resolves the same side from _type and clears
            // just this entry.
            GetController(_type, param).Stat.CanActionCount.AddModify(key, -1);
            yield return null;
        }
        
        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            var key = param.Effect.Key;
            GetController(_type, param).Stat.CanActionCount.RemoveModify(key);
            yield return null;
        }
    }
}
