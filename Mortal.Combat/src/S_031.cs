/*
 * After each result, one roll chooses between attacking and guarding, both inside Cast and
 * CastFinish. The attack branch rolls a dodge check and shows attack VFX. On a hit it deals dice
 * damage and adds a state effect to the target, then drops any absorb modifier set earlier. The
 * guard branch adds a damage-absorb modifier under the effect's key and restores stamina. That
 * modifier stays until a later call takes the attack branch or Remove runs.
 */
using Mortal.Core;
using NaughtyAttributes;
using System.Collections;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/特殊/防禦反制/掌劍雙絕", fileName = "S_031")]
    public class S_031 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("攻擊機率")]
        private float _attackRate = 0.5f;

        [SerializeField, Label("減傷率")]
        private float _absortRate = 0.2f;

        [SerializeField, Label("氣力增加")]
        private int _addStamina = 5;

        [SerializeField, Label("攻擊骰子")]
        private DiceStatItem _dice;

        [SerializeField, Label("賦予狀態")]
        private CombatStateEffectScriptable _effect;

        [SerializeField]
        private CombatVFXItem _attackVfxItem;

        [SerializeField]
        private CombatVFXItem _defenseVfxItem;

        private bool _attack = true;

        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            string key = param.Effect.Key;
            CombatActionController source = param.Source;
            CombatActionController target = param.Target;
            CombatStatController stat = source.Stat;
            CombatManager manager = param.CombatManager;

            yield return param.UI.Cast();

            // At the default of 0.5, a random value of 0.5 or less attacks and anything above it
            // guards.
            if (Random.value <= _attackRate)
            {
                bool hit = false;
                float rate = target.GetBaseDodgeRate();
                hit = Random.value <= rate;
                _attack = true;

                // 傷害計算
                DiceResult diceRandom = DiceUtils.GetDiceResult(_dice.Dice, _dice.Sides);
                // Example: a Base of 2 and a roll of 6 give -8.
                int damage = (_dice.Base + diceRandom.Result) * -1;

                yield return HandleVfxItem(source, _attackVfxItem, param);

                // This passes 0.1 to HandleDodgeAction, where the other effects here pass 0.2.
                yield return target.HandleDodgeAction(hit, 0.1f);

                if (hit)
                {
                    yield return manager.DisplayHealth(damage, target);
                    yield return target.ModifyHealth(damage);
                    yield return target.AddStateEffect(_effect.Key, 0);
                }

                // This runs on every attack branch, hit or miss, so it ends a guard bonus from an
                // earlier call.
                stat.DamageAbsorbAddition.RemoveModify(key);
            }
            else
            {
                _attack = false;
                // An _absortRate of 0.2 becomes 20 percent points of damage absorb.
                int absortRate = Mathf.RoundToInt(100 * _absortRate);
                stat.DamageAbsorbAddition.AddModify(key, absortRate);

                yield return HandleVfxItem(source, _defenseVfxItem, param);

                yield return manager.DisplayStamina(_addStamina, source);
                yield return source.ModifyStamina(_addStamina);
            }

            yield return param.UI.CastFinish();
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            string key = param.Effect.Key;
            CombatActionController source = param.Source;
            CombatActionController target = param.Target;
            CombatStatController stat = source.Stat;
            CombatManager manager = param.CombatManager;
            // This clears the absorb modifier in case the effect ends while a guard bonus is still
            // active, then defers to the base Remove.
            stat.DamageAbsorbAddition.RemoveModify(key);
            return base.Remove(param);
        }

    }
}
