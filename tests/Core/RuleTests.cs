/*
 * Tests game rules directly on their data objects: flag comparisons, folding boolean lists, dice
 * rolls, stat level bands, position event ranges, upgrade level costs, battle skill slots and main
 * mission checkpoints. The last two build a game world through CoreKit and fetch its assets by
 * type, so the managers use the same collections the test fills. Serialized private fields are set
 * by name with Set, as a scene would have them.
 */
using System.Collections.Generic;
using Mortal.Core;
using UnityEngine;
using Xunit;

namespace Mortal.Tests.Core
{
    public class RuleTests
    {
        [Fact]
        public void FlagCheckComparesStateByOperator()
        {
            HostLoop.Reset();
            var flag = ScriptableObject.CreateInstance<FlagData>();
            flag.State = 3;
            // A fresh check item is built for every call, so one comparison's fields never carry
            // into the next, while flag.State stays 3 throughout.
            bool Check(StatCompareType op, int value)
            {
                var item = new GameFlagCheckItem();
                Set(item, "_flag", flag);
                Set(item, "_compare", op);
                Set(item, "_value", value);
                return item.Check();
            }

            // With State 3: 3 == 3 holds, 3 < 4 holds, 3 <= 2 fails, 3 > 2 holds and 3 >= 3 holds.
            Assert.True(Check(StatCompareType.Equal, 3));
            Assert.False(Check(StatCompareType.NotEqual, 3));
            Assert.True(Check(StatCompareType.Less, 4));
            Assert.False(Check(StatCompareType.LessEqual, 2));
            Assert.True(Check(StatCompareType.Greater, 2));
            Assert.True(Check(StatCompareType.GreaterEqual, 3));
            // An operator value outside the enum gives false instead of throwing.
            Assert.False(Check((StatCompareType)99, 3));
        }

        [Fact]
        public void LogicOpFoldsByOperator()
        {
            // OR over no values is false.
            Assert.False(new bool[0].LogicOp(LogicOperatorType.OR));
            Assert.False(new[] { true, false, true }.LogicOp(LogicOperatorType.AND));
            Assert.True(new[] { false, false, true }.LogicOp(LogicOperatorType.OR));
        }

        [Fact]
        public void DiceRollsOneValuePerDieWithinSides()
        {
            HostLoop.Reset();
            // Three six-sided dice: each value lies in 1..6 and Result is their sum, so Result
            // lies in 3..18.
            DiceResult result = DiceUtils.GetDiceResult(3, 6);
            Assert.Equal(3, result.ResultList.Count);
            Assert.All(result.ResultList, v => Assert.InRange(v, 1, 6));
            Assert.Equal(result.ResultList[0] + result.ResultList[1] + result.ResultList[2], result.Result);

            // With zero dice the list is empty.
            Assert.Empty(DiceUtils.GetDiceResult(0).ResultList);
        }

        [Fact]
        public void StatLevelSplitsRangeIntoBands()
        {
            // The expected levels fit bands of 25 for a maximum of 100 split into 4. Value 60 lies
            // in the third band (level 2), the top value 100 gives the last level, 3, and a band
            // count of 0 gives level 0.
            Assert.Equal(2, GameStatUtils.GetGameStatLevel(60, 100, 4));
            Assert.Equal(3, GameStatUtils.GetGameStatLevel(100, 100, 4));
            Assert.Equal(0, GameStatUtils.GetGameStatLevel(60, 100, 0));
        }
    
        [Fact]
        public void PositionEventRangeSpansItsRate()
        {
            // After Update, the lookups give A for 3 and B for 4 and 8. A with rate 3 therefore
            // spans 1..3, and B with rate 5 spans the next five values, 4..8.
            var table = new PositionEvent();
            table.Add(new PositionEventRate("A", 3));
            table.Add(new PositionEventRate("B", 5));
            table.Update();

            Assert.Equal("A", table.Get(3));
            Assert.Equal("B", table.Get(4));
            Assert.Equal("B", table.Get(8));
        }

        [Fact]
        public void UpgradeItemPastItsLevelsNeedsNoPoints()
        {
            var item = ScriptableObject.CreateInstance<UpgradeItemData>();
            // The item has a single level costing 10 points, and Setup(1, 0, false) places it past
            // that level. The cost asked for is then 0, and the same 0 is expected again after
            // Reset.
            Set(item, "_upgradeLevels", new[] { Set(new UpgradeItemLevel(), "_levelPoints", 10) });
            item.Setup(1, 0, false);
            Assert.Equal(0, item.GetNextLevelRequirePoints());
            item.Reset();
            Assert.Equal(0, item.GetNextLevelRequirePoints());
        }

        [Fact]
        public void SkillUnlockCheckAgainKeepsEachSkillInOneSlot()
        {
            HostLoop.Reset();
            var world = CoreKit.GameWorld();
            var player = CoreKit.Asset<PlayerStatManagerData>(world);
            // An empty stat group compared Equal with itself, so the condition is met every time
            // it is checked.
            var always = Set(ScriptableObject.CreateInstance<StatGroupVariable>(), "_value", new List<StatValueReference>());
            var compare = Set(new StatCompareItem(), "_compareOp", StatCompareType.Equal, "_value1", always, "_value2", always);
            var condition = Set(ScriptableObject.CreateInstance<ConditionResultData>(), "_items",
                new List<ConditionResultItem> { Set(new ConditionResultItem(), "_items", new List<StatCompareItem> { compare }) });
            CoreKit.Asset<BattleSkillDataCollection>(world).List.Add(Set(ScriptableObject.CreateInstance<BattleSkillData>(),
                "_key", "Fire", "_condition", true, "_conditionData", condition));

            // Running the update twice must not place Fire in a second slot: it stays in slot 1
            // and slot 2 stays empty.
            player.UpdateBattleSkillActive();
            player.UpdateBattleSkillActive();

            Assert.Equal("Fire", player.BattleSkill_1);
            Assert.Equal("", player.BattleSkill_2);
        }

        [Fact]
        public void MainMissionCheckpointStartsItsScriptAndMovesOn()
        {
            HostLoop.Reset();
            var world = CoreKit.GameWorld();
            var player = CoreKit.Asset<PlayerStatManagerData>(world);
            var missions = CoreKit.Asset<MissionManagerData>(world);
            var main = CoreKit.Asset<MissionData>(world);
            // m1 has no conditions, and its start script and next state lead on to m2, which is
            // inactive.
            var first = ScriptableObject.CreateInstance<MissionCheckData>();
            Set(first, "_key", "m1");
            Set(first, "_conditions", new ConditionResultItem[0]);
            Set(first, "_startScript", "ch2_1");
            Set(first, "_nextStateName", "m2");
            var second = ScriptableObject.CreateInstance<MissionCheckData>();
            Set(second, "_key", "m2");
            Set(second, "_active", false);
            Set(main, "_missions", new[] { first, second });
            main.SetCurrentKey("m1");
            player.Stats.Set(GameStatType.行動次數, 1);

            missions.UpdateCheckMissions();
            Assert.True(missions.MainMissionStart);
            Assert.Equal("ch2_1", player.CurrentStoryScript);
            // The checkpoint moved the main mission's key on to m2 after starting its script.
            Assert.Equal("m2", main.CurrentKey);

            // An inactive checkpoint starts nothing and keeps its state.
            player.SetStoryScript("");
            missions.UpdateCheckMissions();
            Assert.False(missions.MainMissionStart);
            Assert.Equal("", player.CurrentStoryScript);
            Assert.Equal("m2", main.CurrentKey);
        }
    }
}
