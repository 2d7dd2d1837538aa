using System.Collections.Generic;
using Mortal.Battle;
using Mortal.Core;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Mortal.Tests.Battle.BattleWorld;

namespace Mortal.Tests.Battle
{
    public class BattleLevelTests
    {
        // A side's spawner and its formation of spawn points, as the level's prefabs hold them.
        static (GameObject spawner, GameObject points) Side(int points, params GameObject[] npcs)
        {
            var spawner = Prefab(typeof(NpcSpawner));
            foreach (var npc in npcs) spawner.GetComponent<NpcSpawner>().NpcPresets.Add(new NpcSpawnPreset { Prefab = npc });
            var formation = Prefab(typeof(Transform));
            for (int i = 0; i < points; i++) new GameObject("Point", typeof(CharacterSpawnPoint)).transform.SetParent(formation.transform, false);
            return (spawner, formation);
        }

        [Fact]
        public void ALevelStartsRunsItsEventsAndOnTimeOutATieGoesToTheFriendlySide()
        {
            HostLoop.Reset();
            var input = Input();
            var playerGo = Player(input);
            var stats = ScriptableObject.CreateInstance<PlayerStatManagerData>();
            Wire(stats, 3);
            Set(stats, "<StoryKeyList>k__BackingField", new List<string>());   // as a loaded game leaves it
            stats.SetSceneKey("Test");
            Wire(Asset<SaveSystem>(("_playerStat", stats)), 2);
            Build("SceneController", typeof(SceneController)).SetActive(true);
            Build("NpcManager", typeof(NpcManager)).SetActive(true);
            Build("SkillManager", typeof(SkillManager)).SetActive(true);

            var enemy = Fighter("Bandit", EntityType.Enemy, 50, typeof(NpcCharacter));
            enemy.transform.SetParent(Prefab(typeof(Transform)).transform, false);
            enemy.SetActive(true);
            var friends = Side(1);
            var enemies = Side(1, enemy);
            var neutrals = Side(0);
            var reinforce = BattleWorld.Asset<BattleEventActionSpawnReinforcement>(("_team", EntityType.Enemy), ("_presets", new[] { new NpcSpawnPreset { Prefab = enemy } }));
            var level = Asset<BattleLevel>(("_victoryTimeout", true), ("_time", 4),
                ("_friendUsePeople", true), ("_friendPeople", 1), ("_enemyUsePeople", true), ("_enemyPeople", 1),
                ("_friendSpawnerPrefab", friends.spawner), ("_friendSpawnPointsPrefab", friends.points),
                ("_enemySpawnerPrefab", enemies.spawner), ("_enemySpawnPointsPrefab", enemies.points),
                ("_neutralSpawnerPrefab", neutrals.spawner), ("_neutralSpawnPointsPrefab", neutrals.points),
                ("_events", new[] { Asset<BattleEventData>(("_triggerSecond", 1), ("_actions", new BattleEventActionData[] { reinforce })) }));
            Wire(level, 2);
            level.name = "BL_Test";

            playerGo.SetActive(true);
            var manager = Manager(input, playerGo);
            Set(manager, "_levelConfig", Asset<BattleLevelConfig>(("_list", new List<BattleLevel> { level })));
            Set(manager, "_characterReadyTime", 0.1f);
            Set(manager, "_playerCameraTime", 0.1f);
            Set(manager, "_videoPlayer", null);
            HostLoop.Run(60);

            // the ready panel waits for its start button
            var es = (NpcSpawner)Get(manager, "_enemySpawner");
            System.IO.File.AppendAllText("/tmp/dbg.txt", $"es={es} cnt={es?.CurrentCount} pts={es?.PointCount} q={(es==null?-1:((System.Collections.Generic.Queue<NpcSpawnPreset>)Get(es,"_npcQueue")).Count)} npcs={Object.FindObjectsOfType<NpcCharacter>(true).Length} lvl={Get(manager,"_levelData")}\n");
            Assert.False(manager.IsReady);
            Assert.Single(Object.FindObjectsOfType<NpcCharacter>());
            ((Button)Get(Get(manager, "_readyPanel"), "_startButton")).onClick.Invoke();
            HostLoop.Run(150);
            Assert.True(manager.IsReady);

            // second 1 calls in a second bandit; with one point held it waits in line
            HostLoop.Run(90);
            Assert.Equal(2, NpcManager.Instance.GetCurrentCount(EntityType.Enemy));
            Object.FindObjectOfType<NpcCharacter>().Character.Die();
            HostLoop.Step();
            Assert.Equal(1, NpcManager.Instance.GetCurrentCount(EntityType.Enemy));
            Assert.Single(Object.FindObjectsOfType<NpcCharacter>());

            // time runs out with one on each side
            HostLoop.Run(240);
            Assert.True(manager.IsGameOver);
            Assert.Equal(1, ((FlagData)Get(manager, "_resultFlag")).State);
        }
    }
}
