/*
 * Unit tests of the combat rules on bare fighters from CombatWorld, without running a duel. They
 * cover how a stat item sums its modifiers and weighs buffs and debuffs, which actions count as
 * attacks, the stamina cost table per disposition and the choice of ultimate tier. They also cover
 * the hit, dodge, parry and absorb rates and the clash table with its pre-checks. Each test that
 * builds fighters resets CombatWorld first, so no fighter from an earlier test is left over.
 */
using Mortal.Combat;
using Xunit;

namespace Mortal.Tests.Combat
{
    public class CombatRulesTests
    {
        [Fact]
        public void StatItemSumsModifiersAndWeighsBuffsAndDebuffs()
        {
            var item = new CombatStatItem(10);
            item.AddModify("a", 5);
            item.AddModify("a", 99);   // a repeated key keeps its first value
            item.AddModify("b", -3);
            // 10 base, plus 5 from a (the 99 is dropped), minus 3 from b, gives 12.
            Assert.Equal(12, item.FinalValue);
            item.RemoveModify("b");
            // With b removed, only a's 5 remains on the base: 15.
            Assert.Equal(15, item.FinalValue);

            var buffs = new CombatStatItem(0);
            // Eight modifiers go in: six buffs and two debuffs, each under its own key.
            foreach (var v in new[] { 10, 50, 20, 40, 30, 5, -10, -20 })
                buffs.AddModify("k" + v, v);
            // largest first, weighted 1, .8, .6, .4, .2, then nothing
            Assert.Equal(0.5f + 0.32f + 0.18f + 0.08f + 0.02f, buffs.GetBuffWeight(), 4);
            // The debuffs of 10 and 20 become factors of 1 - .1 and 1 - .2, so 0.9 x 0.8 = 0.72.
            Assert.Equal(0.9f * 0.8f, buffs.GetDebuffMultiplier(), 4);
        }

        /// <summary>
        /// Of the eight action types, only 無動作 and 備揍 are expected not to count as attacks.
        /// </summary>
        [Theory]
        [InlineData(CombatActionType.無動作, false)]
        [InlineData(CombatActionType.嘴砲, true)]
        [InlineData(CombatActionType.捅人, true)]
        [InlineData(CombatActionType.暗器, true)]
        [InlineData(CombatActionType.備揍, false)]
        [InlineData(CombatActionType.絕招1, true)]
        [InlineData(CombatActionType.絕招2, true)]
        [InlineData(CombatActionType.絕招3, true)]
        public void OnlyTheSixAttacksCountAsAttacks(CombatActionType type, bool attack)
        {
            Assert.Equal(attack, CombatUtils.IsAttackAction(type));
        }

        /// <summary>
        /// Each row gives a disposition and the default cost of talk, stab, weapon, block and the
        /// three ultimates, in that order. Negative values spend stamina and positive ones add it,
        /// so talking gives 3 at disposition 10 and takes 3 at 100. The three dispositions fall in
        /// different levels, so every column changes between rows.
        /// </summary>
        [Theory]
        [InlineData(10, 3, -8, -3, -2, -40, -52, -60)]
        [InlineData(45, 0, -7, -7, -3, -36, -50, -60)]
        [InlineData(100, -3, -5, -10, -6, -30, -50, -72)]
        public void CostTablesFollowTheDispositionLevel(int disposition, int talk, int attack, int weapon, int block, int ult1, int ult2, int ult3)
        {
            CombatWorld.Reset();
            var a = CombatWorld.Fighter("A", d => d.Disposition = disposition);
            Assert.Equal(new[] { talk, attack, weapon, block, ult1, ult2, ult3 }, new[]
            {
                a.GetDefaultActionCost(CombatActionType.嘴砲), a.GetDefaultActionCost(CombatActionType.捅人),
                a.GetDefaultActionCost(CombatActionType.暗器), a.GetDefaultActionCost(CombatActionType.備揍),
                a.GetDefaultActionCost(CombatActionType.絕招1), a.GetDefaultActionCost(CombatActionType.絕招2),
                a.GetDefaultActionCost(CombatActionType.絕招3),
            });
        }

        [Fact]
        public void StaminaPicksTheUltimateTierAndConsumeAllStaminaCostsEverything()
        {
            CombatWorld.Reset();
            // Disposition 10 puts the ultimate costs at 40, 52 and 60, the first row of the cost
            // table above, so 55 stamina reaches the second tier.
            var a = CombatWorld.Fighter("A", d => { d.Disposition = 10; d.DefaultStamina = 55; });
            Assert.Equal(2, a.GetStaminaLevel());   // 52 <= 55 < 60
            Assert.Equal(CombatActionType.絕招2, a.GetCurrentUltimateLevel());

            // Current costs start from the default table, where a stab costs 8.
            a.ResetDefaultActionCost();
            Assert.Equal(-8, a.GetActionCost(CombatActionType.捅人));
            // With consume-all set, the stab costs the whole 55 stamina the fighter has.
            a.SetConsumeAllStamina(CombatActionType.捅人, true);
            Assert.Equal(-55, a.GetActionCost(CombatActionType.捅人));
            // Resetting to the defaults also drops the consume-all setting, so the stab is back to
            // 8.
            a.ResetDefaultActionCost();
            Assert.Equal(-8, a.GetActionCost(CombatActionType.捅人));
        }

        [Fact]
        public void HitDodgeParryAndAbsorbRatesFollowTheStats()
        {
            CombatWorld.Reset();
            // a's rates read b's stats once the two are paired by Face, as the dodge inside a's
            // hit rate shows.
            var a = CombatWorld.Fighter("A", d => { d.MartialWeapon = 70; d.Talking = 40; d.WeaponHitAddition = 10; });
            var b = CombatWorld.Fighter("B", d => { d.Dexterity = 40; });
            CombatWorld.Face(a, b);
            b.Stat.DodgeAddition.AddModify("dodge", 25);
            // The defence base value is set and then recomputed, so the rates below read 55.
            b.Stat.Defence.SetBaseValue(55);
            b.Stat.Defence.UpdateFinalValue();

            Assert.Equal(0.75f, a.GetAttackHitRate(), 4);          // hit 1 x (1 - dodge .25)
            Assert.Equal(0.9f, a.GetWeaponHitRate(), 4);           // (50 + (70 - 40) + 10) / 100
            Assert.Equal(0.5f, a.GetTalkUltimateHitRate(), 4);     // (40 / 2 + 30) / 100
            Assert.Equal(0.55f, b.GetBlockAbsorbRate(), 4);        // .65 - 55 / 550
            Assert.Equal(0.1f + 0.25f, b.GetBlockDodgeRate(), 4);  // dex 40 / 400 + dodge .25
            Assert.Equal(0.1375f + 0.1f, b.GetAttackParryRate(), 4);   // def 55 / 400 + .1
        }

        [Fact]
        public void ClashTableAndPreChecksDecideWhichActionSucceeds()
        {
            CombatWorld.Reset();
            var a = CombatWorld.Fighter("A");
            var b = CombatWorld.Fighter("B");
            CombatWorld.Face(a, b);
            // Runs the clash table for a's action against b's and returns whether a's side came
            // out successful; b's result is not looked at.
            bool Beats(CombatActionType self, CombatActionType other)
            {
                var mine = new CombatActionResult { Action = self };
                a.CompareAction(mine, new CombatActionResult { Action = other }, b);
                return mine.IsSuccess;
            }
            Assert.False(Beats(CombatActionType.嘴砲, CombatActionType.捅人));
            Assert.True(Beats(CombatActionType.嘴砲, CombatActionType.暗器));
            Assert.False(Beats(CombatActionType.捅人, CombatActionType.絕招2));
            Assert.True(Beats(CombatActionType.捅人, CombatActionType.嘴砲));
            Assert.False(Beats(CombatActionType.暗器, CombatActionType.絕招3));
            Assert.True(Beats(CombatActionType.絕招1, CombatActionType.捅人));

            // Against 備揍, nothing stops the stab, so the full check lets it through.
            var stab = new CombatActionResult { Action = CombatActionType.捅人 };
            a.CheckActionResult(stab, new CombatActionResult { Action = CombatActionType.備揍 }, b);
            Assert.True(stab.IsSuccess);

            // One invincible count on b stops a's stab. a's action becomes 無動作 and the result is
            // marked 絕對先制攻擊.
            b.Stat.InvincibleCount.AddModify("guard", 1);
            var stopped = new CombatActionResult { Action = CombatActionType.捅人 };
            a.CheckActionResult(stopped, new CombatActionResult { Action = CombatActionType.嘴砲 }, b);
            Assert.Equal((false, CombatActionType.無動作, CombatActionResultType.絕對先制攻擊), (stopped.IsSuccess, stopped.Action, stopped.ResultType));

            // The failure modifier of 100 makes a's action fail even against a blank opponent
            // result, turning it into 無動作 marked 行動失敗.
            a.Stat.ActionFailure.AddModify("fumble", 100);
            var fumbled = new CombatActionResult { Action = CombatActionType.嘴砲 };
            a.CheckActionResult(fumbled, new CombatActionResult(), b);
            Assert.Equal((CombatActionType.無動作, CombatActionResultType.行動失敗), (fumbled.Action, fumbled.ResultType));
        }
    }
}
