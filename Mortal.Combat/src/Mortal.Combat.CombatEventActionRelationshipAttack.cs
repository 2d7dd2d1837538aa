/*
 * Deals scripted damage to the chosen side's controller, boosted by a relationship stat. Action
 * calls NotifyCombatAssistAction and returns AttackRoutine. AttackRoutine rolls damage
 * _attackCount times and can play a VFX and a shake per hit. It then displays and applies the
 * summed damage once.
 */
using System.Collections;
using System.Collections.Generic;
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    /// <summary>
    /// B 觸發事件，依好友度數值加成傷害進行攻擊
    /// </summary>
    [CreateAssetMenu(menuName = "Mortal/決鬥/事件/動作/好友攻擊", fileName = "RelationshipAttack")]
    public class CombatEventActionRelationshipAttack : CombatEventAction
    {
        [SerializeField, Label("角色")] private CombatCharacterType _character = CombatCharacterType.我方;
        [SerializeField, Label("傷害骰子")] private int _dice = 1;
        [SerializeField, Label("好友度")] private RelationshipStat _relationshipData;
        [SerializeField, Label("好友度增傷率")] private float _relationshipRate = 1f;
        [SerializeField, Label("次數")] private int _attackCount = 1;
        [SerializeField, Label("使用特效")] private bool _useVFX;

        [SerializeField, Label("特效"), ShowIf(nameof(_useVFX))]
        private CombatVFXItem _vfxItem;

        private int GetDamage()
        {
            // Rolls _dice six-sided dice. The bonus is roll × relationship value ×
            // _relationshipRate, rounded. The total is negated so it works as a health change. For
            // example, roll 7, value 3 and rate 0.1 give a bonus of round(2.1) = 2 and a result of
            // -9.
            var diceResult = DiceUtils.GetDiceResult(_dice, 6);
            var baseDamage = diceResult.Result;
            var rate = _relationshipData.Value * _relationshipRate;
            int addDamage = Mathf.RoundToInt(baseDamage * rate);
            var damage = (diceResult.Result + addDamage) * -1;
            return damage;
        }

        public override IEnumerator Action(CombatManager combatManager)
        {
            // Action itself is not an iterator. This call therefore runs as soon as Action is
            // invoked, while AttackRoutine's body only runs when the caller iterates the returned
            // enumerator.
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.NotifyCombatAssistAction(this, combatManager);
            return AttackRoutine(combatManager);
        }

        private IEnumerator AttackRoutine(CombatManager combatManager)
        {
            var controller = combatManager.GetActionController(_character);
            // A dead target ends the routine before any roll, VFX or damage.
            if (controller.IsDead) yield break;
            int damage = 0;
            for (int i = 0; i < _attackCount; i++)
            {
                damage += GetDamage();
                if (_useVFX)
                {
                    yield return CreateVFX(combatManager);
                    yield return new WaitForSeconds(0.1f);
                    yield return controller.Shake(0.1f);
                }
            }

            // Damage is summed across hits and applied once. If _attackCount is 0 or less, nothing
            // is rolled, so no health is shown or changed.
            if (damage != 0)
            {
                yield return combatManager.DisplayHealth(damage, controller);
                yield return controller.ModifyHealth(damage);
            }
        }

        private IEnumerator CreateVFX(CombatManager combatManager)
        {
            var controller = combatManager.GetActionController(_character);
            var pos = controller.Character.GetVFXPosition(_vfxItem.Position);
            // Flipping happens only for relative VFX, and then only when the character is not on
            // the right. Right-side characters use the EnemyPrefab.
            var flip = _vfxItem.Relative ? !controller.Character.RightPosition : false;
            var prefab = controller.Character.RightPosition ? _vfxItem.EnemyPrefab : _vfxItem.Prefab;
            combatManager.CreateVFX(prefab, pos, flip);
            SoundManager.Instance.PlaySound(_vfxItem.Sound.Key);
            yield return new WaitForSeconds(_vfxItem.Duration);
        }
    }
}
