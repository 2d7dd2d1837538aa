/*
 * Reflects part of a hit back as a health change when selected kinds of action land.
 * CheckTriggerAfterAttacked decides from the target's CurrentActionResult whether to fire.
 * TriggerAfterAttacked then scales the target's CurrentTotalDamage by _damageRate, and shows,
 * applies and logs it on the same param.Target with a visual effect, sound and shake.
 */
using Mortal.Core;
using NaughtyAttributes;
using System.Collections;

using UnityEngine;

namespace Mortal.Combat
{
    //238.反彈傷害
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/攻擊/反彈傷害", fileName = "C_Attack_005")]
    public class C_Attack_005 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("捅人")]
        private bool _attackAction = true;
        [SerializeField, Label("暗器")]
        private bool _weaponAction = true;
        [SerializeField, Label("絕招")]
        private bool _ultimateAction = true;

        [SerializeField, Label("反彈觸發率"), MinValue(0), MaxValue(1)]
        private float _triggerRate;
        [SerializeField, Label("反彈傷害"), MinValue(0), MaxValue(1)]
        private float _damageRate;

        [SerializeField, Label("攻擊特效1")]
        private GameObject _attackVFX;
        [SerializeField, Label("攻擊音效1")]
        private SoundData _soundData;
        [SerializeField, Label("特效向右")]
        private bool _right = true;

        public override bool CheckTriggerAfterAttacked(CombatStateEffectParameter param)
        {
            var castTarget = param.Target;
            var result = castTarget.CurrentActionResult;

            // Action kinds are OR'd together from the enabled flags. With all three flags off,
            // types stays false and the effect never triggers.
            bool types = false;

            if (_attackAction)
            {
                types |= result.IsAttackAction();
            }

            if (_weaponAction)
            {
                types |= result.IsWeaponAction();
            }

            if (_ultimateAction)
            {
                types |= result.IsUltimateAction();
            }

            // The effect also requires that the action hit, that the _triggerRate roll passes and
            // that the target is above minimum health.
            return types && result.IsHit && Random.value <= _triggerRate && !castTarget.Stat.IsMinHealth();
        }

        public override IEnumerator TriggerAfterAttacked(CombatStateEffectParameter param)
        {
            yield return param.UI.Cast();

            var combatManager = param.CombatManager;
            var target = param.Target;

            int currentDamage = target.CurrentTotalDamage;

            // This is a rounded share of the stored total. For example, a CurrentTotalDamage of
            // -20 with _damageRate 0.5 gives -10, which is passed to ModifyHealth with the sign it
            // already has.
            int damage = Mathf.RoundToInt(currentDamage * _damageRate);

            param.CombatManager.CreateVFX(_attackVFX, target.HitPointTransform.position, _right);
            SoundManager.Instance.PlaySound(_soundData.Key);
            yield return target.Shake(0.2f);
            yield return combatManager.DisplayHealth(damage, target);
            yield return target.ModifyHealth(damage);
            combatManager.AddGameLog($"{target.CharacterName}血量{damage}");
            yield return param.UI.CastFinish();
        }
    }
}
