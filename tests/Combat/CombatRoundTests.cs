/*
 * Plays whole duels through CombatScene to check the round flow end to end. The first test covers
 * game stats carried into the fight, stamina restored each round, stab damage under bonus and
 * absorb modifiers, and the win written to a story flag. The second checks which opening states
 * brave mode adds to each side. Result builds the flag entries that the level applies when the
 * duel ends, by setting their private fields.
 */
using Mortal.Combat;
using Mortal.Core;
using Xunit;
using static Mortal.Tests.Combat.CombatWorld;

namespace Mortal.Tests.Combat
{
    public class CombatRoundTests
    {
        /// <summary>
        /// One outcome entry: when the duel ends that way, the given flag is set to the given
        /// state.
        /// </summary>
        static CombatResultFlag Result(FlagData flag, int state)
        {
            var result = new CombatResultFlag();
            Set(result, "_flag", flag);
            Set(result, "_state", state);
            return result;
        }

        [Fact]
        public void TheDuelIsSetUpFoughtRoundByRoundAndWon()
        {
            // All the enemy's action rates are 0, so it stays idle and takes every stab, and 30
            // health means two stabs of 15 finish it.
            var scene = new CombatScene(player => player.DefaultStamina = 30, enemy =>
            {
                enemy.MaxHealth = enemy.DefaultHealth = 30;
                enemy.MaxStamina = enemy.DefaultStamina = 30;
                enemy.TalkRate = enemy.AttackRate = enemy.WeaponkRate = enemy.UltimateRate = enemy.BlockRate = 0;
            });
            // These game stats should show up in the player's combat stat at the opening, as the
            // tuple assertion below checks.
            scene.SetPlayerStat(GameStatType.全武學點數, 300);
            scene.SetPlayerStat(GameStatType.命運, 7);
            scene.SetPlayerStat(GameStatType.內力, 20);
            // A win sets C00000 to 1 and a loss sets it to 2, so any nonzero state means the duel
            // is over.
            Set(scene.Level, "_winResult", new[] { Result(scene.Flag("C00000"), 1) });
            Set(scene.Level, "_loseResult", new[] { Result(scene.Flag("C00000"), 2) });

            Assert.True(scene.RunUntil(() => scene.Manager.EnableHotKey && scene.AwaitingChoice));
            var player = scene.Player.Stat;
            var enemy = scene.Enemy.Stat;
            Assert.Equal((80, 300, 7, 20), (player.MaxStamina.FinalValue, player.Data.TotalMartial, player.Fate.FinalValue, player.Stamina.FinalValue));
            Assert.Equal(30 + 3, player.CurrentStamina);   // restored at the round start
            // Both modifiers are added after the opening, so they count from the first stab
            // onward.
            player.AttackDamageAddition.AddModify("rage", 50);
            enemy.DamageAbsorbAddition.AddModify("guard", 50);

            // the stab deals 20 x 1.5 (bonus) x 0.5 (absorb) = 15; the idle enemy takes it
            scene.Choose("_attackButton");
            Assert.True(scene.RunUntil(() => scene.Manager.CurrentRounds == 2 && scene.AwaitingChoice));
            Assert.Equal(30 - 15, enemy.CurrentHealth);
            // After round one: 33, minus the stab's cost of 8, plus the 3 restored at the start of
            // round two, leaves 28.
            Assert.Equal(33 - 8 + 3, player.CurrentStamina);

            scene.Choose("_attackButton");
            // The second stab of 15 takes the enemy from 15 to 0, so the duel ends as a win and
            // the flag is 1.
            Assert.True(scene.RunUntil(() => scene.Flag("C00000").State != 0));
            Assert.True(scene.Enemy.IsDead);
            Assert.Equal(1, scene.Flag("C00000").State);
            // The win line is also written to the combat log text.
            Assert.Contains("決鬥結束，你贏了", ((UnityEngine.UI.Text)Get(CombatUIManager.Instance, "_logText")).text);
        }

        [Fact]
        public void BraveModeAndTheFirstDuelAddTheirStatesAtTheOpening()
        {
            var scene = new CombatScene();
            // Only these three states are in the effect database. T002_1 boosts the enemy's
            // strength by 0.5.
            var database = new[]
            {
                CombatStateEffectTests.State("T001", CombatStateEffectType.常駐, -1),
                CombatStateEffectTests.State("T002_1", CombatStateEffectType.常駐, -1, CombatStateEffectTests.Boost(CombatStatType.體力, 0.5f)),
                CombatStateEffectTests.State("T002_2", CombatStateEffectType.常駐, -1),
            };
            Set(scene.Manager.EffectDatabase, "_items", database);
            // 40 strength with T002_1's 0.5 boost gives the 60 asserted below.
            scene.Enemy.Stat.Data.Strength = 40;
            // Brave mode is a global setting, so the finally block turns it off again even when
            // the run fails, and later tests start without it.
            SystemSettings.SetBraveMode(true);
            try
            {
                Assert.True(scene.RunUntil(() => scene.Manager.EnableHotKey && scene.AwaitingChoice));
            }
            finally { SystemSettings.SetBraveMode(false); }
            // With brave mode on, the enemy gets T002_1 and T002_2 at the opening, in that order.
            Assert.Equal(new[] { "T002_1", "T002_2" }, scene.Enemy.GetEffectKeyList());
            Assert.Equal(60, scene.Enemy.Stat.Strength.FinalValue);
            Assert.Equal(new[] { "T001" }, scene.Player.GetEffectKeyList());   // flag Z00001 is still 0
        }
    }
}
