/*
 * Drives three battle setups through the stepped host loop and checks what a level does over time.
 * Each test starts with HostLoop.Reset, builds its objects with the BattleWorld helpers, advances
 * frames with HostLoop.Run or Step, and reads private state through Get. The first test plays a
 * whole timed level, from the ready panel to the result text. The second counts the knives from a
 * level's weapon spawner. The third drives an NpcSpawner directly, with no battle started. The
 * assertions depend on how many frames pass between checks, so changing a wait changes which state
 * is seen.
 */
using System.Collections.Generic;
using System.Linq;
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
        [Fact]
        public void ALevelStartsRunsItsEventsAndOnTimeOutATieGoesToTheFriendlySide()
        {
            HostLoop.Reset();
            var input = Input();
            var playerGo = Player(input);
            var enemy = Fighter("Bandit", EntityType.Enemy, 50, typeof(NpcCharacter));
            // The bandit is placed under the Prefab holder and then switched on; the same object
            // is passed to Level and used as the reinforcement preset's Prefab, so both receive it
            // as the thing to spawn.
            enemy.transform.SetParent(Prefab(typeof(Transform)).transform, false);
            enemy.SetActive(true);
            var reinforce = Asset<BattleEventActionSpawnReinforcement>(("_team", EntityType.Enemy), ("_presets", new[] { new NpcSpawnPreset { Prefab = enemy } }));
            // With _victoryTimeout on and _time 4, the level ends on its clock; the single event
            // fires at second 1, and the reinforcement is its only action.
            var level = Level(enemy, ("_victoryTimeout", true), ("_time", 4),
                ("_events", new[] { Asset<BattleEventData>(("_triggerSecond", 1), ("_actions", new BattleEventActionData[] { reinforce })) }));
            var manager = StartBattle(input, playerGo, level);
            HostLoop.Run(60);

            // the ready panel waits for its start button
            Assert.False(manager.IsReady);
            // Exactly one NpcCharacter exists before the start button is pressed, so the level's
            // event has added nothing while the panel waited.
            Assert.Single(Object.FindObjectsOfType<NpcCharacter>());
            ((Button)Get(Get(manager, "_readyPanel"), "_startButton")).onClick.Invoke();
            HostLoop.Run(150);
            Assert.True(manager.IsReady);

            // second 1 calls in a second bandit; with one point held it waits in line
            HostLoop.Run(90);
            Assert.Equal(2, NpcManager.Instance.GetCurrentCount(EntityType.Enemy));
            // Killing the first bandit found and stepping a single frame brings the enemy count
            // back to 1 and leaves one NpcCharacter, so a death is accounted for within one frame.
            Object.FindObjectOfType<NpcCharacter>().Character.Die();
            HostLoop.Step();
            Assert.Equal(1, NpcManager.Instance.GetCurrentCount(EntityType.Enemy));
            Assert.Single(Object.FindObjectsOfType<NpcCharacter>());

            // time runs out with one on each side
            HostLoop.Run(240);
            Assert.True(manager.IsGameOver);
            Assert.Equal(1, ((FlagData)Get(manager, "_resultFlag")).State);     // the friendly side's win
            HostLoop.Run(120);
            // The result text is read only after a further 120 frames, because it is checked some
            // time after IsGameOver has already turned true.
            Assert.Equal("Silver: 0", ((Text)Get(Get(manager, "_gameOver"), "_resultText")).text);
        }

        // The level's weapon spawner, once the battle is under way, fires a burst of its fire count: five knives.
        [Fact]
        public void ALevelsWeaponSpawnerFiresABurstOfItsFireCount()
        {
            HostLoop.Reset();
            var input = Input();
            var enemy = Fighter("Bandit", EntityType.Enemy, 50, typeof(NpcCharacter));
            enemy.transform.SetParent(Prefab(typeof(Transform)).transform, false);
            enemy.SetActive(true);
            var spawner = Prefab(typeof(AutoWeaponSpawner));
            // _auto is turned off on the spawner prefab before Level receives it, so the knives
            // counted below come from the battle start and not from the spawner on its own.
            Set(spawner.GetComponent<AutoWeaponSpawner>(), "_auto", false);
            Set(Get(spawner.GetComponent<AutoWeaponSpawner>(), "_weaponLauncher"), "_weaponPrefab", Prefab(typeof(SpriteRenderer), typeof(KnifeWeapon)).GetComponent<KnifeWeapon>());
            var weapons = Build("WeaponManager", typeof(WeaponManager));
            // The pool prefab is set before SetActive(true), so it is in place before the
            // manager's start-up runs on activation.
            Set(weapons.GetComponent<WeaponManager>(), "_weaponPoolPrefab", Prefab(typeof(BattleWeaponPool)));
            weapons.SetActive(true);
            var manager = StartBattle(input, Player(input), Level(enemy, ("_weaponSpawnerPrefab", new[] { spawner })));
            HostLoop.Run(60);
            ((Button)Get(Get(manager, "_readyPanel"), "_startButton")).onClick.Invoke();
            // Waits for the first knife and gives up after 300 steps; the 200 frames below
            // therefore count from the start of the burst.
            StepUntil(() => Object.FindObjectOfType<KnifeWeapon>() != null, 300);

            HostLoop.Run(200);                              // a knife every 0.5 s, each flying 5 s
            // The check is for equality, not a minimum, so any knife beyond the fire count makes
            // the test fail.
            Assert.Equal(5, Object.FindObjectsOfType<KnifeWeapon>().Length);
        }

        // Two presets on one prefab (as with other dialog or conditions) and a special: the spawner lines up exactly its
        // maximum, the special first, and the count reaches zero when all are down.
        [Fact]
        public void ASpawnerLinesUpExactlyItsMaximumWithASpecialAndPresetsSharingAPrefab()
        {
            HostLoop.Reset();
            // No battle is started here: Manager and an active NpcManager are built by hand, and
            // the spawner is driven only through Setup and CreateNpc.
            Manager();
            Build("NpcManager", typeof(NpcManager)).SetActive(true);
            GameObject Npc(string name)
            {
                var npc = Fighter(name, EntityType.Enemy, 50, typeof(NpcCharacter));
                npc.transform.SetParent(Prefab(typeof(Transform)).transform, false);
                npc.SetActive(true);
                return npc;
            }
            var bandit = Npc("Bandit");
            // Side is given the same bandit twice, so both presets share one prefab; it returns
            // the spawner object and its spawn points.
            var (spawnerGo, points) = Side(4, bandit, bandit);
            var spawner = spawnerGo.GetComponent<NpcSpawner>();
            Set(spawner, "_specialNPCs", new[] { new NpcSpawnPreset { Prefab = Npc("Chief") } });
            // With worldPositionStays false the points keep their local values, which become their
            // world values now that they have no parent.
            points.transform.SetParent(null, false);

            spawner.Setup(2, points);
            spawner.CreateNpc(4);
            var spawned = Object.FindObjectsOfType<NpcCharacter>();
            // The array fixes both the number and the order of the spawned NPCs, the special first
            // and then a single shared-prefab preset; Replace strips the (Clone) suffix so names
            // can be compared with the prefabs.
            Assert.Equal(new[] { "Chief", "Bandit" }, spawned.Select(n => n.name.Replace("(Clone)", "")).ToArray());
            foreach (var npc in spawned) npc.Character.Die();
            // One step after all the deaths is enough for CurrentCount to fall to zero.
            HostLoop.Step();
            Assert.Equal(0, spawner.CurrentCount);
        }
    }
}
