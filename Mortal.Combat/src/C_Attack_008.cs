/*
 * With chance _rate, strikes the target for dice damage after an action result. On a hit, it then
 * tries to apply each configured state effect. Hit is decided by one roll against the target's
 * GetBaseDodgeRate, and the dodge or shake animation plays before any damage. State effects are
 * considered only when the strike lands, and each receives its own roll. Targets at minimum health
 * are skipped entirely. A failed _rate roll skips the Cast UI as well.
 */
using System.Collections;
using UnityEngine;
using Mortal.Core;
using NaughtyAttributes;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/攻擊/攻擊賦予狀態", fileName = "C_Attack_008")]
    public class C_Attack_008 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("發動機率"), MinValue(0), MaxValue(1)] private float _rate = 1f;
        [SerializeField, Label("傷害")] private DiceStatItem _diceStat;
        [SerializeField, Label("狀態效果")] private CombatApplyStateItem[] _stateItem;
        [SerializeField, Label("特效")] private CombatVFXItem _vfxItem;

        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            var source = param.Source;
            var target = param.Target;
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
                // For example, Base 2 plus a roll of 7 becomes -9 health.
                var damage = (_diceStat.Base + diceResult.Result) * -1;
                var rate = target.GetBaseDodgeRate();
                // A roll at or below the rate counts as a hit. A roll above it is a dodge, and the
                // dodge skips damage and all state effects.
                hit = Random.value <= rate;
                yield return HandleVfxItem(source, _vfxItem, param);
                yield return target.HandleDodgeAction(hit, 0.2f);
                if (hit)
                {
                    yield return combatManager.DisplayHealth(damage, target);
                    yield return target.ModifyHealth(damage);
                    combatManager.AddGameLog($"{target.CharacterName}血量{damage}");
                    // Each item rolls against its own CastRate, so any subset of the list can
                    // apply. Nothing here checks whether the effect already exists before adding
                    // it.
                    foreach (var item in _stateItem)
                    {
                        if (Random.value <= item.CastRate)
                        {
                            // The receiving controller comes from item.CastType through
                            // GetController, not always from param.Target.
                            var controller = GetController(item.CastType, param);
                            yield return controller.AddStateEffect(item.Effect.Key);
                        }
                    }
                }
                yield return param.UI.CastFinish();
            }
        }
    }
}
