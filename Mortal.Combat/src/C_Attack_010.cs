/*
 * Counterattacks after the owner is attacked. CheckTriggerAfterAttacked inspects the
 * CurrentActionResult of param.Target and decides whether to fire. TriggerAfterAttacked then
 * strikes that target, and it does not recheck those conditions. The strike takes one dodge roll.
 * It runs _count damage rolls that are summed into one health change. On a hit, it can also add
 * poison and paralysis buildup. All dice used here are six-sided, whatever the DiceStatItem holds.
 */
using System.Collections;
using UnityEngine;
using Mortal.Core;
using NaughtyAttributes;

namespace Mortal.Combat
{
    [CreateAssetMenuAttribute(menuName = "Mortal/決鬥/狀態效果/攻擊/反擊傷害", fileName = "C_Attack_010")]
    public class C_Attack_010 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("觸發率"), MinValue(0), MaxValue(1)] private float _triggerRate;
        [SerializeField, Label("捅人")] private bool _attackAction = true;
        [SerializeField, Label("暗器")] private bool _weaponAction = true;
        [SerializeField, Label("絕招")] private bool _ultimateAction = true;
        [SerializeField, Label("啟用傷害")] private bool _useDamage = true;
        [SerializeField, Label("啟用毒素累積值")] private bool _usePoisonValue = true;
        [SerializeField, Label("啟用麻痺累積值")] private bool _useParalyzedValue = true;
        [SerializeField, Label("次數")] private int _count = 1;
        [SerializeField, Label("傷害"), ShowIf(nameof(_useDamage))] private DiceStatItem _damageDice;
        [SerializeField, Label("毒素累積"), ShowIf(nameof(_usePoisonValue))] private DiceStatItem _poisonDice;
        [SerializeField, Label("麻痺累積"), ShowIf(nameof(_useParalyzedValue))] private DiceStatItem _paralyzedDice;
        [SerializeField, Label("特效")] private CombatVFXItem _vfxItem;

        public override bool CheckTriggerAfterAttacked(CombatStateEffectParameter param)
        {
            var target = param.Target;
            var result = target.CurrentActionResult;
            var flag = false;
            if (_attackAction)
            {
                // The enabled kinds are OR'd, so a match on any one enabled kind suffices. With
                // all three toggles off, the counter never triggers.
                flag |= result.IsAttackAction();
            }
            if (_weaponAction)
            {
                flag |= result.IsWeaponAction();
            }
            if (_ultimateAction)
            {
                flag |= result.IsUltimateAction();
            }
            // Also requires the action to have hit, the one trigger-chance roll to pass and the
            // target to be above minimum health.
            return flag && result.IsHit && Random.value <= _triggerRate && !target.Stat.IsMinHealth();
        }

        public override IEnumerator TriggerAfterAttacked(CombatStateEffectParameter param)
        {
            var combatManager = param.CombatManager;
            var target = param.Target;
            var hit = false;
            var totalDamage = 0;
            var rate = target.GetBaseDodgeRate();
            // A roll at or below the rate counts as a hit, and one roll covers all _count strikes.
            hit = Random.value <= rate;
            yield return param.UI.Cast();
            // With _count 0, the loop and its VFX are skipped. A hit still runs the branch below,
            // with totalDamage 0.
            for (int i = 0; i < _count; i++)
            {
                // Damage is rolled and summed even when _useDamage is off, but the sum is then
                // discarded. For example, Base 2 plus a roll of 7 gives -9, and _count 2 sums two
                // such fresh rolls.
                var diceResult = DiceUtils.GetDiceResult(_damageDice.Dice, 6);
                var damage = (_damageDice.Base + diceResult.Result) * -1;
                totalDamage += damage;
                if (hit)
                {
                    yield return HandleVfxItem(param.Source, _vfxItem, param);
                    yield return target.Shake(0.2f);
                }
                else
                {
                    // On a dodge, the VFX and dodge animation play only on the first iteration.
                    if (i == 0)
                    {
                        yield return HandleVfxItem(param.Source, _vfxItem, param);
                        yield return target.Character.Dodge();
                    }
                }
            }
            if (hit)
            {
                if (_useDamage)
                {
                    yield return combatManager.DisplayHealth(totalDamage, target);
                    yield return target.ModifyHealth(totalDamage);
                    combatManager.AddGameLog($"{target.CharacterName}血量{totalDamage}");
                }
                if (_usePoisonValue)
                {
                    var diceResult2 = DiceUtils.GetDiceResult(_poisonDice.Dice, 6);
                    // The buildup stays positive and is not negated, unlike damage. For example,
                    // Base 1 plus a roll of 4 adds 5 poison.
                    var poison = _poisonDice.Base + diceResult2.Result;
                    yield return target.ModifyPoisonValue(poison);
                }
                if (_useParalyzedValue)
                {
                    var diceResult3 = DiceUtils.GetDiceResult(_paralyzedDice.Dice, 6);
                    var paralyzed = _paralyzedDice.Base + diceResult3.Result;
                    yield return target.ModifyParalyzedValue(paralyzed);
                }
            }
            yield return param.UI.CastFinish();
        }
    }
}
