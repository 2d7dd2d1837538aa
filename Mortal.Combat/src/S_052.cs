/*
 * Before each action, removes the attack-damage modifier stored under another effect's key from
 * the chosen side, which defaults to the own side. This undoes bonuses that an effect stores under
 * its own key, as the ultimate-action bonus above does.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/特殊/其他/移除狀態傷害加成", fileName = "S_052")]
    public class S_052 : CombatStateEffectUnitScriptable
    {
        [SerializeField] CombatStateEffectScriptable _removeEffect;
        [SerializeField] CombatCharacterType _characterType = CombatCharacterType.我方;

        public override IEnumerator ApplyBeforeAction(CombatStateEffectParameter param)
        {
            var key = _removeEffect.Key;
            GetController(_characterType, param).Stat.AttackDamageAddition.RemoveModify(key);
            yield return null;
        }
    }
}
