/*
 * Adjusts melee attack damage for the side chosen by _type, adding a keyed modifier on Init and
 * removing it on Remove.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenuAttribute(
        menuName = "Mortal/決鬥/狀態效果/攻擊/捅人傷害加成",
        fileName = "D_Damage_003")]
    public class D_Damage_003 : CombatStateEffectUnitScriptable
    {
        /// <summary>
        /// The range is -1 to 1 and the sign is kept as entered, so a negative rate lowers damage
        /// and a positive one raises it.
        /// </summary>
        [SerializeField, Label("傷害減少率"), MinValue(-1), MaxValue(1)]
        private float _rate;
        [SerializeField, Label("對象")]
        private CombatCharacterType _type = CombatCharacterType.我方;

        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            // For example, -0.3 gives -30 and 0.5 gives 50.
            int modify = Mathf.RoundToInt(_rate * 100);
            GetController(_type, param).Stat.MeleeAttackDamageAddition.AddModify(param.Effect.Key, modify);
            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            GetController(_type, param).Stat.MeleeAttackDamageAddition.RemoveModify(param.Effect.Key);
            yield return null;
        }
    }
}
