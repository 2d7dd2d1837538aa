using System;
using Mortal.Battle;
using UnityEngine;
using Xunit;
using static Mortal.Tests.Battle.BattleWorld;

namespace Mortal.Tests.Battle
{
    public class EnemyTests
    {
        [Fact]
        public void BossSearchesAttacksWithScaledDamageFleesAndDies()
        {
            HostLoop.Reset();
            Manager().IsReady = true;
            var point = new GameObject("SpawnPoint").AddComponent<CharacterSpawnPoint>();
            var go = Fighter("boss", EntityType.Enemy, 100, typeof(NpcCharacter), typeof(BossNpc_04_SearchTarget), typeof(BossNpc_04), typeof(BossNpc_04_StateMachine));
            go.transform.SetParent(point.transform, false);
            var boss = go.GetComponent<BossNpc_04>();
            Set(boss, "_useActionRate_1", 1f);                 // every roll walks in to strike
            Set(boss, "_attackLayerMask", (LayerMask)(-1));
            Set(boss, "_hitEffectPrefab", Vfx());
            var playerGo = Fighter("player", EntityType.Player, 100);
            playerGo.transform.position = new Vector3(0.6f, 0f, 0f);
            playerGo.SetActive(true);
            go.SetActive(true);
            var player = playerGo.GetComponent<Character>();
            player.Entity.CanTargeted = true;
            var machine = go.GetComponent<BossNpc_04_StateMachine>();
            var events = go.GetComponentInChildren<BossNpc_04_AnimationEvent>();

            StepUntil(() => State(machine) is BossNpc_04_ActionState);
            Assert.Equal(player.Entity, go.GetComponent<NpcCharacter>().CurrentTargetEntity);
            StepUntil(() => State(machine) is BossNpc_04_AttackState);

            // the hit is the base damage scaled by the attack multiplier, rounded up
            var character = go.GetComponent<Character>();
            character.AttackMultiplier.SetIncrement(0.25f);
            Assert.Equal(13, boss.Damage);
            events.CharacterAttack1();
            Assert.Equal(87, player.CurrentHealth);
            character.AttackMultiplier.SetDecrement(2f);
            Assert.Equal(0, boss.Damage);

            Set(boss, "_useActionRate_1", 0f);                 // from now on every roll flees
            events.CharacterAnimationEnd();
            StepUntil(() => State(machine) is BossNpc_04_FleeState);
            events.CharacterAnimationEnd();
            StepUntil(() => State(machine) is BossNpc_04_ActionState);

            character.TakeDamage(100);
            HostLoop.Step();
            Assert.IsType<NpcDeathState>(State(machine));
            Assert.True(character.IsDead);
        }
    }
}
