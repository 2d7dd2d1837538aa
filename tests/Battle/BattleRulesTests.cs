/*
 * Checks battle rules one piece at a time, on assets made with Asset and fields filled by name,
 * without running a battle. The tests cover how CharacterStatMultiplier combines keyed and flat
 * values, how progress and defence levels come from flag states, when a BattleEventData fires, and
 * how CharacterHealth clamps changes. The event and health tests reset HostLoop first.
 */
using Mortal.Battle;
using Mortal.Core;
using UnityEngine;
using Xunit;
using static Mortal.Tests.Battle.BattleWorld;

namespace Mortal.Tests.Battle
{
    public class BattleRulesTests
    {
        [Fact]
        public void StatMultiplierAddsKeyedModifiersKeepsTheHigherFlatValueAndNeverGoesBelowZero()
        {
            var m = new CharacterStatMultiplier();
            m.AddIncrementModifier("buff", 0.5f);
            m.AddIncrementModifier("buff", 0.3f);   // the same key overwrites
            m.AddDecrementModifier("weak", 0.1f);
            m.SetIncrement(0.4f);
            m.SetIncrement(0.2f);                   // a lower flat value is ignored
            // Worked: 1 + 0.3 (the later value for the buff key) + 0.4 (the higher flat increment)
            // - 0.1 = 1.6; ModifierRate leaves out the flat value, giving 1.2.
            Assert.Equal(1f + 0.3f + 0.4f - 0.1f, m.Rate, 4);
            Assert.Equal(1f + 0.3f - 0.1f, m.ModifierRate, 4);
            m.SetDecrement(5f);
            // A flat decrement of 5 would take the sum far below zero, so Rate stops at 0.
            Assert.Equal(0f, m.Rate);
            m.Init();
            Assert.Equal(1f, m.Rate);
        }

        [Theory]
        [InlineData(-20, 0)]
        [InlineData(99, 0)]
        [InlineData(250, 2)]
        [InlineData(999, 3)]
        public void ProgressLevelIsWholeHundredsOfTheClampedFlag(int state, int level)
        {
            var flag = Asset<FlagData>();
            flag.State = state;
            var data = Asset<ProgressLevelData>(("_flagData", flag), ("_level_01", new MartialModifyStat[0]), ("_level_02", new MartialModifyStat[0]), ("_level_03", new MartialModifyStat[0]));
            Assert.Equal(level, data.GetLevel());
            Assert.Equal(level == 0, data.GetCurrentModifyStat() == null);
        }

        [Theory]
        [InlineData(5, 0.5f, 2)]    // 2.5 rounds to even
        [InlineData(7, 0.5f, 4)]    // 3.5 rounds to even
        public void DefenceLevelRoundsTheConvertedSummary(int state, float rate, int level)
        {
            var flag = Asset<FlagData>();
            flag.State = state;
            var convert = Asset<FlagDataRateConvertData>(("_flagData", flag), ("_convertRate", rate));
            var collection = Asset<StatConvertCollectionData>(("_list", new System.Collections.Generic.List<StatConvertData> { convert }));
            var levels = new[] { 0f, 0.1f, 0.2f, 0.3f, 0.4f };
            var data = Asset<DefenceLevelData>(("_levelCollectionData", collection), ("_levelData", levels));
            data.Setup();
            Assert.Equal(levels[level], data.Current);

            // Without a collection the level comes from _defaultLevel, so 1 reads levels[1], which
            // is 0.1; in both cases Setup runs before Current is read.
            var plain = Asset<DefenceLevelData>(("_defaultLevel", 1), ("_levelData", levels));
            plain.Setup();
            Assert.Equal(0.1f, plain.Current);
        }

        [Fact]
        public void EventTriggersOnItsExactSecondOnceUntilReset()
        {
            HostLoop.Reset();
            var e = Asset<BattleEventData>(("_triggerSecond", 3), ("_actions", new BattleEventActionData[0]));
            Assert.False(e.CheckTrigger(2));
            Assert.True(e.CheckTrigger(3));
            var run = e.ExecuteAction();
            // Draining the enumerator by hand runs the empty action list to its end without the
            // host loop; after that, second 3 no longer triggers until ResetTrigger.
            while (run.MoveNext()) { }
            Assert.False(e.CheckTrigger(3));
            e.ResetTrigger();
            Assert.True(e.CheckTrigger(3));

            // the head-count rule needs a live NpcManager; without one only the second counts
            var count = Asset<BattleEventData>(("_checkTriggerSecond", false), ("_checkCountThreshold", true), ("_countThreshold", 5));
            Assert.False(count.CheckTrigger(0));
        }

        [Fact]
        public void HealthClampsToItsMaximumAndDebugModeFreezesIt()
        {
            HostLoop.Reset();
            var go = new GameObject("npc");
            go.SetActive(false);
            var health = go.AddComponent<CharacterHealth>();
            // The health data is set while the object is still inactive, so it is in place before
            // activation and the following step.
            Set(health, "_defaultHealth", Asset<HealthData>(("_health", 100)));
            go.SetActive(true);
            HostLoop.Step();
            float pct = -1;
            health.OnHealthPctChanged += p => pct = p;
            // Taking 130 from 100 stops at 0 rather than -30, and adding 500 to 0 stops at the
            // maximum of 100.
            health.ModifyHealth(-130);
            Assert.Equal(0, health.CurrentHealth);
            health.ModifyHealth(500);
            Assert.Equal(100, health.CurrentHealth);
            health.SetDebug(true);
            health.ModifyHealth(-40);
            Assert.Equal(100, health.CurrentHealth);
            // The last value reported is 1 (100 of 100), from the +500 change; the frozen -40
            // leaves it unchanged.
            Assert.Equal(1f, pct);
        }
    }
}
