/*
 * Adds a keyed modifier to the source's action failure stat on Init and removes it by the same key
 * on Remove.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/Combat/Effect Unit/D_Action_Failure_Pct_X", fileName = "D_Action_Failure_Pct_X")]
    public class D_Action_001 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("失敗率加成"), MinValue(0), MaxValue(1)]
        private float _rate = 0f;

        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            var key = param.Effect.Key;
            // Converts the 0 to 1 rate into a whole percent; for example, 0.25 becomes 25.
            var value = Mathf.RoundToInt(_rate * 100f);
            
            // The effect's key names this modifier, so Remove can drop exactly this one.
            param.Source.Stat.ActionFailure.AddModify(key, value);

            yield return null;
        }
        
        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            var key = param.Effect.Key;
            param.Source.Stat.ActionFailure.RemoveModify(key);

            yield return null;
        }
    }
}
