/*
 * Lowers the target's attack damage addition by a percentage while the state lasts. This is the
 * param.Target counterpart of the source-side reduction, and Remove clears the modifier by the
 * effect key.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/攻擊/減少敵方攻擊", fileName = "D_Damage_002")]
    public class D_Damage_002 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("傷害減少率"), MinValue(0), MaxValue(1)]
        private float _rate;

        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            // The rate becomes a negative whole percent, so 0.25 gives -25 on the target's stat.
            int val = Mathf.RoundToInt(_rate * 100f * -1f);
            param.Target.Stat.AttackDamageAddition.AddModify(param.Effect.Key, val);
            yield return null;
        }
        

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            param.Target.Stat.AttackDamageAddition.RemoveModify(param.Effect.Key);
            yield return null;
        }
    }
}
