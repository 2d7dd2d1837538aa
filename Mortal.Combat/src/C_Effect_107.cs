/*
 * Deals a counter-strike when the source chose 備揍 and the opponent used an attack, weapon or
 * ultimate action that is enabled for countering. Once the base trigger passes, it checks the
 * block, rolls the activation chance, and computes damage plus poison and paralysis build-up. It
 * then rolls whether the counter lands. It plays the effect UI, the optional VFX and the target's
 * dodge reaction, and applies health or stamina damage and the build-up only on a hit. The default
 * trigger is 回合結束後, set in Reset.
 */
using NaughtyAttributes;
using System.Collections;
using UnityEngine;
using Mortal.Core;
using System;

namespace Mortal.Combat
{
    [CreateAssetMenuAttribute(menuName = "Mortal/決鬥/狀態效果/特殊/通用指令觸發/格檔成功反擊傷害", fileName = "C_Effect_107")]
    public class C_Effect_107 : C_Effect_Base
    {
        private enum DamageMode { 骰子, 反彈對方傷害 }
        private enum HitCondition { 不判斷, 對方命中, 對方未命中 }

        [Header("格檔條件 (觸發時機請設為回合結束前/後)")]
        [SerializeField, Label("反擊捅人")] private bool _counterAttack = true;
        [SerializeField, Label("反擊暗器")] private bool _counterWeapon = true;
        [SerializeField, Label("反擊絕招")] private bool _counterUltimate = true;
        [SerializeField, Label("發動機率"), MinValue(0f), MaxValue(1f)] private float _rate = 1;
        [SerializeField, Label("對方命中條件")] private HitCondition _hitCondition;

        [Header("傷害設定")]
        [SerializeField, Label("啟用傷害")] private bool _useDamage = true;
        [SerializeField, Label("傷害類型"), ShowIf(nameof(_useDamage))] private CombatDamageType _damageType = CombatDamageType.血量;
        [SerializeField, Label("傷害計算"), ShowIf(nameof(_useDamage))] DamageMode _damageMode;
        [SerializeField, Label("傷害"), ShowIf(nameof(IsDiceDamage))] DiceStatItem _damage;
        [SerializeField, Label("反彈比例"), MinValue(0f), ShowIf(nameof(IsReflectDamage))] private float _reflectRate = 1;

        [Header("毒麻累積 (命中時)")]
        [SerializeField, Label("啟用毒素累積值")] private bool _usePoisonValue;
        [SerializeField, Label("毒素累積"), ShowIf(nameof(_usePoisonValue))] DiceStatItem _poisonDice;
        [SerializeField, Label("啟用麻痺累積值")] private bool _useParalyzedValue;
        [SerializeField, Label("麻痺累積"), ShowIf(nameof(_useParalyzedValue))] DiceStatItem _paralyzedDice;

        [Header("命中")]
        [SerializeField, Label("判定閃避")] private bool _checkDodge = true;

        [Header("特效")]
        [SerializeField, Label("施展特效")] private bool _castVFX;
        [SerializeField, Label("特效"), ShowIf(nameof(_castVFX))] private CombatVFXItem _vfxItem;

        bool IsDiceDamage => _useDamage && _damageMode == DamageMode.骰子;
        bool IsReflectDamage => _useDamage && _damageMode == DamageMode.反彈對方傷害;

        /// <summary>
        /// Unity's editor Reset message sets this default, so new assets fire at 回合結束後.
        /// </summary>
        private void Reset()
        {
            _trigger = CombatActionTriggerType.回合結束後;
        }

        protected override IEnumerator Action(CombatStateEffectParameter param)
        {
            CombatManager combatManager = param.CombatManager;
            CombatActionController source = param.Source;
            CombatActionController target = param.Target;
            CombatStateEffectUI ui = param.Effect.UI;

            // Nothing happens if either side is dead or the block conditions fail.
            if (source.IsDead || target.IsDead || !CheckBlockSuccess(source, target))
            {
                yield break;
            }

            // Random.value lies in [0, 1], so a _rate of 1 always passes, while 0.3 lets about 30%
            // of rolls through.
            if (UnityEngine.Random.value > _rate)
            {
                yield break;
            }

            int damage = _useDamage ? GetDamage(target) : 0;
            int poison = _usePoisonValue ? GetDiceValue(_poisonDice) : 0;
            int paralyzed = _useParalyzedValue ? GetDiceValue(_paralyzedDice) : 0;

            // Damage is negative when it hurts, so this stops when there is no harmful damage and
            // no positive poison or paralysis to add; for example, damage 0 with poison 3 still
            // goes on.
            if (damage >= 0 && poison <= 0 && paralyzed <= 0)
            {
                yield break;
            }

            // With _checkDodge off the counter always hits; otherwise a roll at or below the
            // target's GetBaseDodgeRate counts as a hit.
            bool hit = !_checkDodge || UnityEngine.Random.value <= target.GetBaseDodgeRate();

            // The cast UI, the VFX and the dodge reaction play whether or not the counter hits.
            yield return ui.Cast();

            if (_castVFX)
            {
                yield return HandleVfxItem(source, _vfxItem, param);
            }

            yield return target.HandleDodgeAction(hit, 0.2f);

            // Only negative damage is applied, to health or stamina according to _damageType, and
            // the log shows the signed value.
            if (hit && damage < 0)
            {
                if (_damageType == CombatDamageType.血量)
                {
                    yield return combatManager.DisplayHealth(damage, target);
                    yield return target.ModifyHealth(damage);
                    combatManager.AddGameLog($"{target.CharacterName}血量{damage}");
                }
                else
                {
                    yield return combatManager.DisplayStamina(damage, target);
                    yield return target.ModifyStamina(damage);
                    combatManager.AddGameLog($"{target.CharacterName}氣力{damage}");
                }
            }

            // Build-up is skipped if the damage above killed the target.
            if (hit && poison > 0 && !target.IsDead)
            {
                yield return target.ModifyPoisonValue(poison);
                combatManager.AddGameLog($"{target.CharacterName}中毒累積值+{poison}");
            }

            if (hit && paralyzed > 0 && !target.IsDead)
            {
                yield return target.ModifyParalyzedValue(paralyzed);
                combatManager.AddGameLog($"{target.CharacterName}麻痺累積值+{paralyzed}");
            }

            yield return ui.CastFinish();
        }

        /// <summary>
        /// Passes only when the source's action is 備揍 and the target's action is a kind whose
        /// toggle is on; _hitCondition then tests whether the target's own action hit. A missing
        /// result on either side fails the check.
        /// </summary>
        private bool CheckBlockSuccess(CombatActionController source, CombatActionController target)
        {
            CombatActionResult sourceResult = source.CurrentActionResult;
            CombatActionResult targetResult = target.CurrentActionResult;

            if (sourceResult == null || targetResult == null) 
            {
                return false;
            }

            if (sourceResult.Action != CombatActionType.備揍)
            {
                return false;
            }

            bool counterAble = (_counterAttack && targetResult.IsAttackAction()) || (_counterWeapon && targetResult.IsWeaponAction()) || (_counterUltimate && targetResult.IsUltimateAction());

            if (!counterAble)
            {
                return false;
            }

            switch (_hitCondition)
            {
                case HitCondition.對方命中:
                    return targetResult.IsHit;
                case HitCondition.對方未命中:
                    return !targetResult.IsHit;
                default:
                    return true;
            }
        }

        /// <summary>計算傷害 (回傳負數 = 扣血)</summary>
        private int GetDamage(CombatActionController target)
        {
            // Reflection scales the target's current total damage: -10 at rate 0.5 gives -5, and
            // Mathf.RoundToInt sends exact halves to the even integer.
            if (_damageMode == DamageMode.反彈對方傷害)
            {
                return Mathf.RoundToInt(target.CurrentTotalDamage * _reflectRate);
            }

            // Dice mode negates the roll so that it deducts: a Base of 2 plus a roll of 5 returns
            // -7.
            return GetDiceValue(_damage) * -1;
        }

        private int GetDiceValue(DiceStatItem item)
        {
            // An unset dice entry yields 0, which the callers treat as nothing to add.
            if (item == null)
            {
                return 0;
            }

            DiceResult diceResult = DiceUtils.GetDiceResult(item.Dice, item.Sides);

            return item.Base + diceResult.Result;
        }
    }
}
