/*
 * Turns the holder's combo count into stat bonuses, follow-up strikes and a combo finisher.
 * ApplyBeforeAction adds attack and defence bonuses and restores stamina in proportion to the
 * current combo. ApplyAfterResult removes those bonuses again, so they are rebuilt from the new
 * count every round. After a landed attack the holder strikes again and gains _addCombo if that
 * strike hits. Then a combo above _combo_2 fires the finishing strike, which resets the combo when
 * it hits, while a combo above _combo_1 adds a state to the holder instead. Remove clears the same
 * two keyed modifiers.
 */
using UnityEngine;
using System.Collections;
using NaughtyAttributes;
using System.Collections.Generic;
using System;
using Mortal.Core;

namespace Mortal.Combat
{
    [CreateAssetMenu(
      menuName = "Mortal/決鬥/狀態效果/特殊/連擊系/陰陽雙劍",
      fileName = "S_040")]
    public class S_040 : CombatStateEffectUnitScriptable
    {
        [Label("連擊數增加"),
        SerializeField] private int _addCombo = 2;
        [Label("連擊門檻1"),
        SerializeField] private int _combo_1 = 8;
        [Label("連擊門檻2")]
        [SerializeField] private int _combo_2 = 12;
        [Label("攻擊加成"),
        SerializeField] private float _additionDamageRate = 0.1f;
        [Label("防禦加成"),
        SerializeField] private float _defenceRate = 0.1f;
        [Label("氣力恢復加成"),
        SerializeField] private float _addStaminaRate = 1.0f;

        [Label("連擊傷害")]
        [SerializeField] private DiceStatItem _damage_1;
        [SerializeField] private CombatVFXItem _vfxItem_1;
        [Label("絕招傷害")]
        [SerializeField] private DiceStatItem _damage_2;
        [SerializeField] private CombatVFXItem _vfxItem_2;
        [SerializeField] private CombatApplyStateItem _applyStateItem;

        private int _currentLevel;

        public override IEnumerator ApplyBeforeAction(CombatStateEffectParameter param)
        {
            string key = param.Effect.Key;
            CombatActionController source = param.Source;
            CombatActionController target = param.Target;
            CombatManager combatManager = param.CombatManager;
            int attackCombo = source.Stat.AttackComboCount;
            CombatStatItem attDamage = source.Stat.AttackDamageAddition;

            // Each bonus is the combo times its rate, rounded: combo 12 with rate 0.1 gives +1.
            int attAddition = Mathf.RoundToInt((float)attackCombo * _additionDamageRate);
            attDamage.AddModify(key, attAddition);

            CombatStatItem def = source.Stat.Defence;
            int defAddition = Mathf.RoundToInt((float)attackCombo * _defenceRate);
            def.AddModify(key, defAddition);

            // Stamina is restored every round, even at combo 0, where the gain is 0. With the
            // default rate 1.0, a combo of 12 restores 12.
            int addStamina = Mathf.RoundToInt((float)attackCombo * _addStaminaRate);
            yield return combatManager.DisplayStamina(addStamina, source);
            yield return source.ModifyStamina(addStamina);
        }

        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            string key = param.Effect.Key;
            CombatActionController source = param.Source;
            CombatActionController target = param.Target;
            CombatManager combatManager = param.CombatManager;
            bool hit;
            int damage;

            // Only the holder's own landed attacks trigger the follow-up strike, which makes its
            // own hit roll.
            if (source.CurrentActionResult.IsAnyAttackAction() && source.CurrentActionResult.IsHit)
            {
                yield return param.UI.Cast();
                hit = false;
                var dodge = target.GetBaseDodgeRate();
                hit = UnityEngine.Random.value <= dodge;

                DiceResult dr = DiceUtils.GetDiceResult(_damage_1.Dice, _damage_1.Sides);
                damage = (_damage_1.Base + dr.Result) * -1;

                yield return HandleVfxItem(source, _vfxItem_1, param);
                yield return target.HandleDodgeAction(hit, 0.2f);

                if (hit)
                {
                    yield return combatManager.DisplayHealth(damage, target);
                    yield return target.ModifyHealth(damage);
                    source.Stat.AttackComboCount += _addCombo;
                    yield return source.UpdateAttackCombo();
                }
            }

            // Read after the follow-up, so its +_addCombo can push the count past a threshold in
            // the same round: 11 + 2 = 13 exceeds the default 12.
            int combo = source.Stat.AttackComboCount;

            // The higher threshold is checked first, so a combo above both fires only the
            // finisher. With the defaults, a combo of 9 to 12 adds the state instead.
            if (combo > _combo_2)
            {
                DiceResult dr = DiceUtils.GetDiceResult(_damage_2.Dice, _damage_2.Sides);
                damage = (_damage_2.Base + dr.Result) * -1;

                hit = false;
                var dodge = target.GetBaseDodgeRate();
                hit = UnityEngine.Random.value <= dodge;

                yield return HandleVfxItem(source, _vfxItem_2, param);
                yield return target.HandleDodgeAction(hit, 0.2f);

                if (hit)
                {
                    yield return combatManager.DisplayHealth(damage, target);
                    yield return target.ModifyHealth(damage);

                    // Because the reset happens only on a hit, a dodged finisher leaves the combo
                    // intact for another try next round.
                    source.Stat.AttackComboCount = 0;
                    yield return source.UpdateAttackCombo();
                }
            }
            else if (combo > _combo_1)
            {
                yield return source.AddStateEffect(_applyStateItem.Effect.Key, 0);
            }

            // Cleared here so that each round's bonuses come only from that round's
            // ApplyBeforeAction.
            source.Stat.AttackDamageAddition.RemoveModify(key);
            source.Stat.Defence.RemoveModify(key);

            yield return param.UI.CastFinish();
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            string key = param.Effect.Key;
            CombatActionController source = param.Source;
            CombatActionController target = param.Target;

            source.Stat.AttackDamageAddition.RemoveModify(key);
            source.Stat.Defence.RemoveModify(key);
            yield return null;
        }
    }
}
