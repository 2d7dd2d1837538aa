/*
 * Gives the source a damage-absorb bonus and sets its BlockHelp flag when a rate roll passes and
 * the target's current action succeeds and is one of the enabled action kinds. ApplyAfterAction
 * sets both. TriggerDuringAttack plays the block effect while the flag is set. ApplyAfterResult
 * clears both and can remove the effect at once. When the effect is removed with no rounds left
 * and the target is above minimum health, Remove rolls dice damage against the target and applies
 * it only when a second roll against the target's base dodge rate sets hit.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/特殊/防禦反制/無定飛梭", fileName = "S_044")]
    public class S_044 : CombatStateEffectUnitScriptable
    {
        /// <summary>
        /// Damage is Base plus a roll of Dice dice with Sides faces, negated in Remove so it lowers
        /// health.
        /// </summary>
        [SerializeField][Label("傷害")] Core.DiceStatItem _diceStat;

        /// <summary>
        /// 傷害免除值
        /// </summary>
        [SerializeField][Label("傷害減免")] float _damageAbsort = 1;

        /// <summary>
        /// 機率
        /// </summary>
        [SerializeField][Label("發動機率")] float _rate = 1f;

        /// <summary>
        /// 是否立即移除
        /// </summary>
        [SerializeField][Label("立即移除")] bool _remove = true;

        /// <summary>
        /// 動作：捅人
        /// </summary>
        [SerializeField][Label("捅人")] bool _attackAction = true;
        /// <summary>
        /// 動作：暗器
        /// </summary>
        [SerializeField][Label("暗器")] bool _weaponAction = true;
        /// <summary>
        /// 動作：絕招
        /// </summary>
        [SerializeField][Label("絕招")] bool _ultimateAction = true;
        [SerializeField][Label("特效")] CombatVFXItem _vfxItem;
        [SerializeField][Label("防禦特效")] CombatVFXItem _blockVFX;

        public override IEnumerator ApplyAfterAction(CombatStateEffectParameter param)
        {
            var target = param.Target;
            var source = param.Source;
            var result = target.CurrentActionResult;
            // The null check on result comes before IsSuccess and CheckAction, which read it
            // without a check. Requiring BlockHelp to be false stops a second bonus being added
            // while one is already active. With _rate at 1 the roll always passes, because
            // Random.value never exceeds 1.
            if (UnityEngine.Random.value <= _rate && result != null && result.IsSuccess && CheckAction(param) && source.Stat.BlockHelp == false)
            {
                // Converts the fraction to an integer percent: the default 1 gives 100, and 0.35
                // gives 35.
                var absortInt = Mathf.RoundToInt(_damageAbsort * 100);
                // The bonus is stored under the effect's key so that ApplyAfterResult can remove
                // this exact entry.
                source.Stat.DamageAbsorbAddition.AddModify(param.Effect.Key, absortInt);
                source.Stat.BlockHelp = true;
            }
            yield return null;
        }

        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            CombatActionController target = param.Target;
            CombatActionController source = param.Source;
            var result = target.CurrentActionResult;
            // The immediate removal happens only if the block was actually granted, shown by
            // BlockHelp still being set, and _remove is on.
            if (result != null && result.IsSuccess && CheckAction(param) && source.Stat.BlockHelp && _remove)
            {
                yield return source.InstantlyRemoveEffectByKey(param.Effect.Key, true);

            }
            // This cleanup runs whether or not the effect was removed, so the bonus and flag last
            // only from after-action to after-result of one action.
            source.Stat.DamageAbsorbAddition.RemoveModify(param.Effect.Key);
            source.Stat.BlockHelp = false;
            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            var target = param.Target;
            int remainRounds = param.Effect.RemainRounds;
            // A target already at minimum health takes no further damage from this effect.
            if (target.Stat.IsMinHealth())
            {
                yield break;
            }

            // Any removal while rounds remain exits early, with no roll and no UI.
            if (remainRounds > 0)
            {
                yield break;
            }
            var source = param.Source;
            CombatManager combatManager = param.CombatManager;
            var currentRounds = combatManager.CurrentRounds;
            bool hit = false;
            int totalDamage = 0;
            float baseDodgeRate = target.GetBaseDodgeRate();
            // hit is true when a roll in [0,1] is at or below the target's base dodge rate, so a
            // rate of 0.3 sets it about three times in ten.
            hit = UnityEngine.Random.value <= baseDodgeRate;

            if (target.IsDead == false)
            {
                if (UnityEngine.Random.value <= _rate)
                {
                    yield return param.UI.Cast();
                    var diceResult = Core.DiceUtils.GetDiceResult(_diceStat.Dice, _diceStat.Sides);
                    // Example: Base 5 and a dice result of 7 give a damage of -12.
                    var damage = (_diceStat.Base + diceResult.Result) * -1;
                    totalDamage += damage;
                    if (hit)
                    {
                        yield return HandleVfxItem(source, _vfxItem, param);
                        yield return target.Shake(0.1f);
                    }
                    else
                    {
                        yield return HandleVfxItem(source, _vfxItem, param);
                        yield return target.Character.Dodge();
                    }
                }

            }

            // totalDamage stays 0 when the target is dead or the rate roll failed, so health
            // changes only after a successful roll that also set hit.
            if (hit && totalDamage < 0)
            {
                yield return combatManager.DisplayHealth(totalDamage, target);
                yield return target.ModifyHealth(totalDamage);
                combatManager.AddGameLog($"{target.CharacterName}血量{totalDamage}");
            }

            yield return param.UI.CastFinish();

        }

        public override IEnumerator TriggerDuringAttack(CombatStateEffectParameter param)
        {
            CombatActionController target = param.Target;
            CombatActionController source = param.Source;
            var result = target.CurrentActionResult;
            if (result != null && result.IsSuccess && CheckAction(param) && source.Stat.BlockHelp)
            {
                yield return HandleVfxItem(source, _blockVFX, param);
            }
            yield return null;
        }

        /// <summary>
        /// Combines the enabled checks with OR. If all three flags are off, the result is always
        /// false and the effect never activates. CurrentActionResult must not be null here.
        /// </summary>
        private bool CheckAction(CombatStateEffectParameter param)
        {
            var result = param.Target.CurrentActionResult;
            bool value = false;
            if (_attackAction)
            {
                value = value || result.IsAttackAction();
            }
            if (_weaponAction)
            {
                value = value || result.IsWeaponAction();
            }
            if (_ultimateAction)
            {
                value = value || result.IsUltimateAction();
            }
            return value;
        }
    }
}
