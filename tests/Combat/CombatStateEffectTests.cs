/*
 * Tests combat state effects on fighters from CombatWorld. Each effect is built from
 * ScriptableObjects whose private fields are set by reflection, then Init-ed on a fighter, added,
 * run through the fighter's apply phases and removed. The checks cover stat boosts lasting a set
 * number of rounds, the merging and refusal of repeats, round overrides, crazy modes that force an
 * action, effects that react to another state's removal, ultimate-only bonuses, and attacks,
 * drains, cycles and counters that hit the opponent. Effect calls are passed through Run, and the
 * fuller cases use a CombatScene run until the player is asked for a choice.
 */
using Mortal.Combat;
using Mortal.Core;
using UnityEngine;
using Xunit;
using static Mortal.Tests.Combat.CombatWorld;

namespace Mortal.Tests.Combat
{
    public class CombatStateEffectTests
    {
        /// <summary>
        /// State builds a CombatStateEffectScriptable with a key, a type, a round count and its
        /// units, with _show off; the asset still has to be Init-ed on a fighter's GameObject
        /// before it can be added.
        /// </summary>
        internal static CombatStateEffectScriptable State(string key, CombatStateEffectType type, int rounds, params CombatStateEffectUnitScriptable[] units)
        {
            var s = ScriptableObject.CreateInstance<CombatStateEffectScriptable>();
            Set(s, "_key", key);
            Set(s, "_type", type);
            Set(s, "_rounds", rounds);
            Set(s, "_show", false);
            Set(s, "_units", units);
            return s;
        }

        /// <summary>
        /// Boost makes a B_Stat_003 unit that raises a single stat type at the given rate.
        /// </summary>
        internal static B_Stat_003 Boost(CombatStatType stat, float rate)
        {
            var unit = ScriptableObject.CreateInstance<B_Stat_003>();
            Set(unit, "_statType", new[] { stat });
            Set(unit, "_rate", rate);
            return unit;
        }

        [Fact]
        public void CountdownEffectChangesAStatUntilItsRoundsRunOut()
        {
            Reset();
            var a = Fighter("A", d => d.Dexterity = 80);
            var b = Fighter("B");
            Face(a, b);
            var haste = State("B900", CombatStateEffectType.倒數效果, 2, Boost(CombatStatType.輕功, 0.25f));

            // 80 Dexterity with a 0.25 boost on 輕功 gives 80 x 1.25 = 100.
            Run(a.AddEffect(haste.Init(a.gameObject)));
            Assert.Equal(100, a.Stat.Dexterity.FinalValue);
            for (int round = 0; round < 2; round++)
            {
                Assert.True(a.ExistEffect("B900"));
                // Each round runs the effect's start-of-action step and then counts its rounds
                // down against b; after two rounds of a 2-round state the effect is gone and
                // Dexterity is back to 80.
                Run(a.ApplyEffectInitAction());
                Run(a.UpdateRemainEffect(b));
            }
            Assert.False(a.ExistEffect("B900"));
            Assert.Equal(80, a.Stat.Dexterity.FinalValue);
        }

        [Fact]
        public void RepeatsMergeOrAreRefusedAndHeldStatesOverrideRounds()
        {
            Reset();
            var a = Fighter("A");
            var b = Fighter("B");
            Face(a, b);
            var puppet = State("S900", CombatStateEffectType.次數, 2);
            Run(a.AddEffect(puppet.Init(a.gameObject)));
            Run(a.AddEffect(puppet.Init(a.gameObject)));
            // Adding the same 次數 state twice keeps one entry and adds the rounds together: 2 + 2 =
            // 4.
            Assert.Equal(1, a.CountEffect("S900"));
            Assert.Equal(4, a.GetEffect("S900").RemainRounds);

            var once = State("S901", CombatStateEffectType.常駐, -1);
            Set(once, "_noRepeat", true);
            Run(a.AddEffect(once.Init(a.gameObject)));
            Run(a.AddEffect(once.Init(a.gameObject)));
            // With _noRepeat set, the second add of S901 is refused, so one entry remains.
            Assert.Equal(1, a.CountEffect("S901"));

            // holding S900 gives the poison 5 rounds instead of 2
            var poison = State("D900", CombatStateEffectType.倒數效果, 2);
            var row = new CombatStateRoundOverride();
            Set(row, "_state", puppet);
            Set(row, "_rounds", 5);
            Set(poison, "_roundOverrides", new[] { row });
            // a holds S900, so the override row applies and gives 5 rounds; b does not, so the
            // poison keeps its own 2.
            Assert.Equal(5, poison.Init(a.gameObject).RemainRounds);
            Assert.Equal(2, poison.Init(b.gameObject).RemainRounds);
        }

        [Fact]
        public void CrazyModeForcesItsActionOrLeavesTheFighterIdle()
        {
            Reset();
            var a = Fighter("A", d => d.DefaultStamina = 100);
            // ResetDefaultActionCost follows the stamina of 100, so every action is affordable
            // before the crazy mode is tried.
            a.ResetDefaultActionCost();
            Assert.False(a.IsAutoAction());
            Assert.True(a.CanUseTalkAction() && a.CanUseBlockAction() && a.CanUseUltimateAction());

            a.Stat.CrazyMode = CombatCrazyMode.Block;
            Assert.True(a.IsAutoAction());
            // The flags run in the order talk, attack, weapon, block, ultimate, and under the
            // Block mode only block stays open.
            Assert.Equal(new[] { false, false, false, true, false }, new[]
            {
                a.CanUseTalkAction(), a.CanUseAttackAction(), a.CanUseWeaponAction(), a.CanUseBlockAction(), a.CanUseUltimateAction(),
            });
            var forced = a.AutoAction();
            // AutoAction turns the forced block into a 備揍 action with the 自動攻擊 result.
            Assert.Equal((CombatActionType.備揍, CombatActionResultType.自動攻擊), (forced.Action, forced.ResultType));

            Run(a.Stat.ModifyStamina(-100));
            var idle = a.AutoAction();
            // With stamina drained to 0, the same mode yields 無動作 with 無氣力.
            Assert.Equal((CombatActionType.無動作, CombatActionResultType.無氣力), (idle.Action, idle.ResultType));
        }

        [Fact]
        public void RemovingAStateTellsTheStatesThatWatchForIt()
        {
            var scene = new CombatScene(player => player.DefaultStamina = 30);
            // The scene runs until hotkeys are enabled and the player is waiting to choose an
            // action.
            Assert.True(scene.RunUntil(() => scene.Manager.EnableHotKey && scene.AwaitingChoice));
            var poison = State("D900", CombatStateEffectType.倒數效果, 3);
            var relief = ScriptableObject.CreateInstance<B_Stamina_007>();
            // relief is a B_Stamina_007 unit that watches the poison state and grants 5 stamina,
            // and it rides on S900, which is added before the poison.
            Set(relief, "_states", new[] { poison });
            Set(relief, "_addStamina", 5);
            var player = scene.Player;
            Run(player.AddEffect(State("S900", CombatStateEffectType.常駐, -1, relief).Init(player.gameObject)));
            Run(player.AddEffect(poison.Init(player.gameObject)));
            int stamina = player.Stat.CurrentStamina;

            Run(player.InstantlyRemoveEffectByKey("D900"));
            Assert.False(player.ExistEffect("D900"));
            // Removing the poison triggers relief once, so stamina rises by exactly 5.
            Assert.Equal(stamina + 5, player.Stat.CurrentStamina);
        }

        [Fact]
        public void UltimateOnlyDamageBonusesLeaveOnTheNextOtherAction()
        {
            Reset();
            var a = Fighter("A");
            var b = Fighter("B");
            Face(a, b);
            a.Stat.Data.Xingyi = 2;
            var plain = ScriptableObject.CreateInstance<B_Stat_013>();
            Set(plain, "_rate", 0.3f);
            var thunder = ScriptableObject.CreateInstance<S_045>();
            Set(thunder, "_rate", 0.1f);
            var combo = ScriptableObject.CreateInstance<S_011>();
            Set(combo, "_rate", 0.5f);
            Run(a.AddEffect(State("B901", CombatStateEffectType.常駐, -1, plain).Init(a.gameObject)));
            Run(a.AddEffect(State("S902", CombatStateEffectType.常駐, -1, thunder).Init(a.gameObject)));
            Run(a.AddEffect(State("S903", CombatStateEffectType.常駐, -1, combo).Init(a.gameObject)));

            a.SetCurrentAction(new CombatActionResult { Action = CombatActionType.絕招1 });
            // After the 絕招1 action the three units add their bonuses: 30 from the 0.3 rate, 20
            // from the thunder unit and -100 from the combo, for -50 in total.
            Run(a.ApplyEffectAfterAction());
            Assert.Equal(30 + 20 - 100, a.Stat.AttackDamageAddition.FinalValue);   // combo 0 at .5 gives -100
            a.SetCurrentAction(new CombatActionResult { Action = CombatActionType.捅人 });
            Run(a.ApplyEffectAfterAction());
            // The next action, 捅人, is not an ultimate, and all three bonuses are gone, leaving 0.
            Assert.Equal(0, a.Stat.AttackDamageAddition.FinalValue);
        }

        [Fact]
        public void StrikesAndDrainsReachTheOpponent()
        {
            var scene = new CombatScene(enemy: enemy => enemy.Dexterity = 40);
            Assert.True(scene.RunUntil(() => scene.Manager.EnableHotKey && scene.AwaitingChoice));
            var player = scene.Player;
            var enemy = scene.Enemy;
            player.Stat.Dexterity.SetBaseValue(40);
            // The base is set to 40 and the final value recomputed, so both fighters start level
            // at 40 Dexterity.
            player.Stat.Dexterity.UpdateFinalValue();

            // the enemy has no dodge, so a strike that can be dodged still always lands
            var strike = ScriptableObject.CreateInstance<C_Attack_012>();
            Set(strike, "_canDodge", true);
            Set(strike, "_vfxItem", new CombatVFXItem());
            Set(strike, "_diceStat", new DiceStatItem());
            Run(player.AddEffect(State("C900", CombatStateEffectType.常駐, -1, strike).Init(player.gameObject)));
            // The effect is given a CombatBuffStateUI built for the test before it fires.
            player.GetEffect("C900").SetUI(Build<CombatBuffStateUI>("Icon"));
            // The enemy is given a default current action before the strike resolves against it.
            enemy.SetCurrentAction(new CombatActionResult());
            int health = enemy.Stat.CurrentHealth;
            Run(player.ApplyEffectAfterResult());
            Assert.True(enemy.Stat.CurrentHealth < health);
            Run(player.InstantlyRemoveEffectByKey("C900"));

            // the source gains half its agility and the target loses half of its own, until the state ends
            var drain = ScriptableObject.CreateInstance<S_013>();
            Set(drain, "_dex", 0.5f);
            Run(player.AddEffect(State("S904", CombatStateEffectType.常駐, -1, drain).Init(player.gameObject)));
            Run(player.ApplyEffectBeforeAction());
            // Half of 40 is 20, so the player rises to 40 + 20 = 60 and the enemy drops to 40 - 20
            // = 20.
            Assert.Equal((60, 20), (player.Stat.Dexterity.FinalValue, enemy.Stat.Dexterity.FinalValue));
            Run(player.InstantlyRemoveEffectByKey("S904"));
            // Removing the state undoes both sides, so both are back to 40.
            Assert.Equal((40, 40), (player.Stat.Dexterity.FinalValue, enemy.Stat.Dexterity.FinalValue));
        }

        [Fact]
        public void CycleAttackPlaysItsOwnEffectAndCounterLandsOnEveryPassedCheck()
        {
            var scene = new CombatScene();
            Assert.True(scene.RunUntil(() => scene.Manager.EnableHotKey && scene.AwaitingChoice));
            var player = scene.Player;
            var enemy = scene.Enemy;
            // The manager's particle pools are keyed by strings matching the effect objects'
            // names, which lets each round tell which prefab spawned.
            var pools = (System.Collections.IDictionary)Get(scene.Manager, "_dicParticleSystemPools");
            // A pool prefab is supplied so the manager can create a pool for each new effect it
            // spawns.
            Set(scene.Manager, "_particleSystemPoolPrefab", Build<CallbackParticleSystemPool>("Pool").gameObject);

            // round 3 of a 3-round cycle plays the second attack's effect, round 4 the regular one's
            var cycle = ScriptableObject.CreateInstance<C_Attack_004>();
            Set(cycle, "_rounds", 3);
            foreach (var n in new[] { 1, 2 })
            {
                var vfx = new GameObject("Vfx" + n);
                vfx.AddComponent<CallbackParticleSystem>();
                Set(cycle, "_diceStat_" + n, new DiceStatItem());
                // Each attack n gets its own dice and an effect object named Vfx plus n, so the
                // pool key tells the two apart.
                Set(cycle, "_vfxItem_" + n, new CombatVFXItem { Prefab = vfx, EnemyPrefab = vfx, Sound = ScriptableObject.CreateInstance<SoundData>() });
            }
            Run(player.AddEffect(State("C901", CombatStateEffectType.常駐, -1, cycle).Init(player.gameObject)));
            player.GetEffect("C901").SetUI(Build<CombatBuffStateUI>("Icon"));
            enemy.SetCurrentAction(new CombatActionResult());
            foreach (var (round, vfx) in new[] { (3, "Vfx2"), (4, "Vfx1") })
            {
                // The round counter is written directly through its private _value to pick the
                // round under test.
                Set(Get(scene.Manager, "_round"), "_value", round);
                // Clearing the pools first means a count of 1 shows that exactly one effect was
                // spawned that round.
                pools.Clear();
                Run(player.ApplyEffectAfterResult());
                Assert.Equal((1, true), (pools.Count, pools.Contains(vfx)));   // the one effect spawned
            }
            Run(player.InstantlyRemoveEffectByKey("C901"));

            // a counter whose check passed its chance roll always lands on the attacker, who has no dodge
            var counter = ScriptableObject.CreateInstance<C_Attack_010>();
            Set(counter, "_triggerRate", 0.5f);
            Set(counter, "_usePoisonValue", false);
            Set(counter, "_useParalyzedValue", false);
            Set(counter, "_damageDice", new DiceStatItem());
            Set(counter, "_vfxItem", new CombatVFXItem());
            Run(player.AddEffect(State("C902", CombatStateEffectType.常駐, -1, counter).Init(player.gameObject)));
            var effect = player.GetEffect("C902");
            effect.SetUI(Build<CombatBuffStateUI>("Icon"));
            enemy.SetCurrentAction(new CombatActionResult { Action = CombatActionType.捅人, IsHit = true });
            // The fixed seed makes the ten 0.5-chance trigger rolls come out the same on every
            // run.
            Random.InitState(5);
            int passed = 0;
            for (int i = 0; i < 10; i++)
            {
                // Only rolls that pass are triggered, and each triggered counter must take health
                // from the enemy, whose current action is a hit.
                if (!effect.CheckTriggerAfterAttacked()) continue;
                passed++;
                int health = enemy.Stat.CurrentHealth;
                Run(effect.TriggerAfterAttacked());
                Assert.True(enemy.Stat.CurrentHealth < health);
            }
            // At least one of the ten rolls has to pass, or the loop would check nothing.
            Assert.True(passed > 0);
        }
    }
}
