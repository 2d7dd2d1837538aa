/*
 * Lowers the source's attack damage addition by a percentage for the state's lifetime, keyed by
 * the effect key. Remove clears the modifier again.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/攻擊/減少自身攻擊", fileName = "D_Damage_001")]
    public class D_Damage_001 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("傷害減少率"), MinValue(0), MaxValue(1)]
        private float _rate = 0f;

        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            // The rate becomes a negative whole percent, so 0.3 gives a modifier of -30.
            int value = Mathf.RoundToInt(_rate * 100f * -1f);
            param.Source.Stat.AttackDamageAddition.AddModify(param.Effect.Key, value);
            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            param.Source.Stat.AttackDamageAddition.RemoveModify(param.Effect.Key);
            yield return null;
        }
    }
}
