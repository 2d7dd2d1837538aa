/*
 * Ties two hooks together through one DamageAbsorbAddition modifier keyed by the effect.
 * ApplyAfterAction adds full absorption for the source when the target's current action is a
 * successful ultimate, and ApplyAfterResult removes it again under that same condition. Otherwise,
 * ApplyAfterResult casts a dice strike that damages the target on a hit. Both hooks read the
 * target's CurrentActionResult, so the add and the remove pair up only if both see the same
 * result.
 */
using System.Collections;
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(
 menuName = "Mortal/決鬥/狀態效果/特殊/絕招觸發/龍淵七訣",
 fileName = "S_004")]
    public class S_004 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("傷害")]
        private DiceStatItem _diceStat;
        [SerializeField, Label("攻擊特效")]
        private CombatVFXItem _attackVFX_Item;
        [SerializeField, Label("防禦特效")]
        private CombatVFXItem _blockVFX_Item;

        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            CombatActionController target = param.Target;
            CombatActionController source = param.Source;
            CombatManager combatManager = param.CombatManager;
            // A null result skips both the removal and the strike; only the final yield runs.
            CombatActionResult targetActionResult = target.CurrentActionResult;
            if (targetActionResult != null)
            {
                bool isUltimateCounterSuccess =
                             targetActionResult.IsSuccess &&
                             targetActionResult.IsUltimateAction();

                if (isUltimateCounterSuccess)
                {
                    source.Stat.DamageAbsorbAddition.RemoveModify(param.Effect.Key);
                }
                else
                {
                    //渲染UI
                    yield return param.UI.Cast();
                    DiceResult dice = DiceUtils.GetDiceResult(_diceStat.Dice, _diceStat.Sides);
                    // Base is added before the total is negated: a Base of 4 with two dice rolling
                    // 3 and 5 gives -12.
                    int damage = (_diceStat.Base + dice.Result) * -1;
                    bool hit = false;
                    float baseDodgeRate = target.GetBaseDodgeRate();
                    // One Random.value roll against the target's base dodge rate decides whether
                    // the strike lands; the attack VFX plays either way.
                    hit = Random.value <= baseDodgeRate;
                    yield return HandleVfxItem(source, _attackVFX_Item, param);

                    yield return target.HandleDodgeAction(hit, 0.2f);

                    if (hit)
                    {
                        yield return combatManager.DisplayHealth(damage, target);
                        yield return target.ModifyHealth(damage);
                        combatManager.AddGameLog($"{target.CharacterName}血量{damage}");
                    }

                    yield return param.UI.CastFinish();
                }
            }

            yield return null;
        }

        public override IEnumerator ApplyAfterAction(CombatStateEffectParameter param)
        {
            CombatActionController target = param.Target;
            CombatActionController source = param.Source;
            CombatActionResult targetActionResult = target.CurrentActionResult;
            bool isUltimateCounterSuccess =
                targetActionResult != null &&
                targetActionResult.IsSuccess &&
                targetActionResult.IsUltimateAction();

            if (isUltimateCounterSuccess)
            {
                // 100 uses the same hundredths scale as the other effects, which matches a rate of
                // 1.0; ApplyAfterResult takes it off under the same key.
                source.Stat.DamageAbsorbAddition.AddModify(param.Effect.Key, 100);
                yield return HandleVfxItem(source, _blockVFX_Item, param);
            }

            yield return null;
        }
    }
}
