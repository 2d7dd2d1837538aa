/*
 * With chance _rate, tries to interrupt the target's next action and deal dice damage. A hit roll
 * at or below GetBaseDodgeRate applies a -1 modifier to the target's CanActionCount and subtracts
 * health. A dodge, or a failed _rate roll, removes that modifier instead. The modifier is stored
 * under the effect's key, the same key RemoveModify clears. Targets at minimum health are left
 * untouched, and any existing modifier stays in place for them.
 */
using System.Collections;
using UnityEngine;
using Mortal.Core;
using NaughtyAttributes;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/攻擊/中斷攻擊", fileName = "C_Attack_007")]
    public class C_Attack_007 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("發動機率"), MinValue(0), MaxValue(1)] private float _rate = 1f;
        [SerializeField, Label("傷害")] private DiceStatItem _diceStat;
        [SerializeField, Label("特效")] private CombatVFXItem _vfxItem;

        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            var source = param.Source;
            var target = param.Target;
            var key = param.Effect.Key;
            bool hit = false;
            if (target.Stat.IsMinHealth())
            {
                yield break;
            }
            if (Random.value <= _rate)
            {
                yield return param.UI.Cast();
                var combatManager = param.CombatManager;
                var diceResult = DiceUtils.GetDiceResult(_diceStat.Dice, _diceStat.Sides);
                // Damage is negated before use. For example, Base 3 plus a roll of 5 gives -8,
                // which ModifyHealth subtracts.
                var damage = (_diceStat.Base + diceResult.Result) * -1;
                var rate = target.GetBaseDodgeRate();
                // A roll at or below the returned rate counts as a hit.
                hit = Random.value <= rate;
                yield return HandleVfxItem(source, _vfxItem, param);
                yield return target.HandleDodgeAction(hit, 0.2f);
                if (hit)
                {
                    target.Stat.CanActionCount.AddModify(key, -1);
                    // The number is shown before health actually changes, then logged with the
                    // same negative value.
                    yield return combatManager.DisplayHealth(damage, target);
                    yield return target.ModifyHealth(damage);
                    combatManager.AddGameLog($"{target.CharacterName}血量{damage}");
                }
                else
                {
                    target.Stat.CanActionCount.RemoveModify(key);
                }
                yield return param.UI.CastFinish();
            }
            else
            {
                // No Cast UI runs on this path. Only the modifier is cleared.
                target.Stat.CanActionCount.RemoveModify(key);
            }
        }
    }
}
