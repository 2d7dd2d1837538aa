/*
 * After an action's result, this strikes the target with one of two dice profiles depending on the
 * round number, each with its own visual effect. Every _rounds-th round uses the second profile,
 * and all other rounds use the first. The hit roll decides whether the health change is shown and
 * applied.
 */
using Mortal.Core;
using NaughtyAttributes;
using System.Collections;

using UnityEngine;

namespace Mortal.Combat
{
    //回合數骰子
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/攻擊/回合週期骰子傷害", fileName = "C_Attack_004")]
    public class C_Attack_004 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("傷害")]
        private DiceStatItem _diceStat_1;
        [SerializeField]
        private CombatVFXItem _vfxItem_1;

        [SerializeField, Label("傷害")]
        private DiceStatItem _diceStat_2;
        [SerializeField]
        private CombatVFXItem _vfxItem_2;

        /// <summary>
        /// This is the period for the second profile. With a value of 3, rounds 3, 6 and 9 use
        /// _diceStat_2 and _vfxItem_2.
        /// </summary>
        [SerializeField, Label("第二種攻擊回合週期")]
        private int _rounds = 1;

        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            var source = param.Source;
            var target = param.Target;
            bool hit = false;
            float dodgeRate = target.GetBaseDodgeRate();
            // The hit roll is drawn before the minimum-health check, so a draw is taken even when
            // the method exits early.
            hit = Random.value <= dodgeRate;

            if (target.Stat.IsMinHealth())
            {
                yield break;
            }
            var combatManager = param.CombatManager;

            int rounds = combatManager.CurrentRounds;

            DiceResult diceResult = null;
            CombatVFXItem vfxItem = null;

            yield return param.UI.Cast();

            int bse = 0;

            // Round 0 is excluded, so it always uses the first profile even though 0 is divisible
            // by any period.
            if (rounds > 0 && rounds % _rounds == 0)
            {
                diceResult = DiceUtils.GetDiceResult(_diceStat_2.Dice, _diceStat_2.Sides);
                bse = _diceStat_2.Base;
                vfxItem = _vfxItem_2;
            }
            else
            {
                diceResult = DiceUtils.GetDiceResult(_diceStat_1.Dice, _diceStat_1.Sides);
                bse = _diceStat_1.Base;
                vfxItem = _vfxItem_1;
            }

            // For example, Base 1 plus a Result of 5 gives -6.
            int damage = (bse + diceResult.Result) * -1;

            yield return HandleVfxItem(source, vfxItem, param);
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
}
