/*
 * Exercises enemy behaviour through HostLoop frames. It checks the boss, warrior and ranger NPC
 * state machines as they move between search, action, attack, flee and death states, along with
 * the damage their animation events deal. It also covers the fishing boss's lure, how target
 * searches claim entities, and a jump check with no target. Three of the tests parent their enemy
 * to a CharacterSpawnPoint before activating it. Animation events that clips would fire are called
 * by hand, so each test interleaves loop steps and event calls in the order the states expect.
 */
using System;
using System.Linq;
using Mortal.Battle;
using UnityEngine;
using Xunit;
using static Mortal.Tests.Battle.BattleWorld;

namespace Mortal.Tests.Battle
{
    public class EnemyTests
    {
        // A player standing at x on the ground line, which an enemy may take as its target.
        static Character TargetablePlayer(float x)
        {
            var playerGo = Fighter("player", EntityType.Player, 100);
            playerGo.transform.position = new Vector3(x, 0f, 0f);
            playerGo.SetActive(true);
            var player = playerGo.GetComponent<Character>();
            player.Entity.CanTargeted = true;
            return player;
        }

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
            var player = TargetablePlayer(0.6f);
            go.SetActive(true);
            var machine = go.GetComponent<BossNpc_04_StateMachine>();
            var events = go.GetComponentInChildren<BossNpc_04_AnimationEvent>();

            StepUntil(() => State(machine) is BossNpc_04_ActionState);
            // Reaching the action state means the search has run, and the player is now the NPC's
            // current target.
            Assert.Equal(player.Entity, go.GetComponent<NpcCharacter>().CurrentTargetEntity);
            StepUntil(() => State(machine) is BossNpc_04_AttackState);

            // the hit is the base damage scaled by the attack multiplier, rounded up
            var character = go.GetComponent<Character>();
            character.AttackMultiplier.SetIncrement(0.25f);
            // After the 0.25 increment the boss's Damage reads 13, and the attack event takes
            // exactly that from the player: 100 - 13 = 87.
            Assert.Equal(13, boss.Damage);
            events.CharacterAttack1();
            Assert.Equal(87, player.CurrentHealth);
            // A decrement of 2 outweighs the 0.25 increment, and Damage is expected to floor at 0
            // rather than turn negative.
            character.AttackMultiplier.SetDecrement(2f);
            Assert.Equal(0, boss.Damage);

            Set(boss, "_useActionRate_1", 0f);                 // from now on every roll flees
            // Ending the attack animation makes the machine roll its next action, which with a
            // rate of 0 has to be the flee.
            events.CharacterAnimationEnd();
            StepUntil(() => State(machine) is BossNpc_04_FleeState);
            // Ending the flee animation takes the machine back to the action state.
            events.CharacterAnimationEnd();
            StepUntil(() => State(machine) is BossNpc_04_ActionState);

            character.TakeDamage(100);
            // Death is checked only after a step, once the machine has had a frame to move into
            // NpcDeathState.
            HostLoop.Step();
            Assert.IsType<NpcDeathState>(State(machine));
            Assert.True(character.IsDead);
        }

        // The fishing boss aims at its target: its normal hit lands on a player in front, and its lure marks the
        // circle on the player's side and pulls the player in.
        [Fact]
        public void FishingBossStrikesAndLuresTowardItsTarget()
        {
            HostLoop.Reset();
            Manager().IsReady = true;
            var go = Fighter("boss", EntityType.Enemy, 100, typeof(NpcCharacter), typeof(BossNpc_02));
            var boss = go.GetComponent<BossNpc_02>();
            Set(boss, "_attackLayerMask", (LayerMask)(-1), "_hitEffectPrefab", Vfx(), "_fishingEffectPrefab", Prefab(typeof(ParticleSystem), typeof(Mortal.Core.CallbackParticleSystem), typeof(DropEffectVFX)));
            var marker = Build("Marker", typeof(ParticleSystem), typeof(DropEffectVFX));
            marker.SetActive(true);
            Set(boss, "_fishingDropEffect", marker.GetComponent<DropEffectVFX>());
            var player = TargetablePlayer(0.6f);
            go.SetActive(true);
            // The target is given directly instead of through a search, because this boss is built
            // without a search component.
            go.GetComponent<NpcCharacter>().SetTarget(player.Entity);
            var events = go.GetComponentInChildren<BossNpc_02_AnimationEvent>();
            HostLoop.Step();

            events.CharacterAttack1();
            // The normal strike takes 10 from the player standing at 0.6 in front of the boss.
            Assert.Equal(90, player.CurrentHealth);

            boss.Fishing();
            // The lure marker lands at positive x because the target, the player, stands on that
            // side of the boss at the origin.
            Assert.True(marker.transform.position.x > 0f);
            events.CharacterFishing();
            // The pull is checked only as a non-empty list of state effects on the player, read by
            // reflection.
            Assert.NotEmpty(((System.Collections.IEnumerable)Get(player.StateEffect, "_stateEffects")).Cast<object>());
        }

        [Fact]
        public void WarriorLeftToItselfClosesInOnAPlayerOutOfReachAndStrikes()
        {
            HostLoop.Reset();
            Manager().IsReady = true;
            var point = new GameObject("SpawnPoint").AddComponent<CharacterSpawnPoint>();
            var go = Fighter("warrior", EntityType.Enemy, 100, typeof(NpcCharacter), typeof(WarriorSearchTarget), typeof(WarriorNpc), typeof(WarriorNpcStateMachine));
            go.transform.SetParent(point.transform, false);
            var warrior = go.GetComponent<WarriorNpc>();
            Set(warrior, "_weaponReferenceData", null, "_trapReferenceData", null);   // the prefab's own sword
            Set(go.GetComponent<NpcCharacter>(), "_nearestDistance", 0.5f);            // it stops inside its reach (1)
            var weapon = (MeleeWeapon)Get(warrior, "_weapon");
            Set(weapon, "_laymask", (LayerMask)(-1), "_attackEffectPrefab", Vfx());
            // The sword gets a damage controller of its own with 10 default damage, so its hits
            // take health.
            Set(weapon.gameObject.AddComponent<WeaponDamageStatController>(), "_defaultDamage", 10);
            // the stand-in's controller does not stop on a floor, so the warrior is kept level (gravity off)
            Set(go.GetComponent<CharacterMovement>(), "_originSpeed", 4f, "_gravity", 0f);
            // At x = 4 the player is beyond the warrior's reach, so the warrior has to walk before
            // it can attack.
            var player = TargetablePlayer(4f);
            go.SetActive(true);

            // The 600-step budget leaves room for the walk at speed 4 before the attack state is
            // reached.
            StepUntil(() => State(go.GetComponent<WarriorNpcStateMachine>()) is AttackState, 600);
            go.GetComponentInChildren<CharacterAnimationEvent>().CharacterAttack();   // the swing's frame of the attack clip
            // Only some loss of health is checked, not an exact amount.
            Assert.True(player.CurrentHealth < 100);
        }

        // A ranger already in its target's lane waits out its delay in Normal and then shoots, instead of moving.
        [Fact]
        public void RangerInItsTargetsLaneAttacks()
        {
            HostLoop.Reset();
            Manager().IsReady = true;
            var point = new GameObject("SpawnPoint").AddComponent<CharacterSpawnPoint>();
            var go = Fighter("ranger", EntityType.Enemy, 100, typeof(NpcCharacter), typeof(RangerSearchTarget), typeof(RangerNpc), typeof(RangerNpcStateMachine));
            go.transform.SetParent(point.transform, false);
            // The player at x = 4 and the ranger at the spawn point both sit at z = 0, so the
            // ranger starts in its target's lane.
            TargetablePlayer(4f);
            go.SetActive(true);

            // Reaching AttackState within 600 steps is the whole assertion.
            StepUntil(() => State(go.GetComponent<RangerNpcStateMachine>()) is AttackState, 600);
        }

        // Only the target a search returns is claimed; a farther one met first stays free for a warrior to take.
        [Theory]
        [InlineData(typeof(WarriorSearchTarget))]
        [InlineData(typeof(BossNpc_02_SearchTarget))]
        [InlineData(typeof(BossNpc_03_SearchTarget))]
        [InlineData(typeof(BossNpc_04_SearchTarget))]
        [InlineData(typeof(BossNpc_05_SearchTarget))]
        [InlineData(typeof(BigTangNpcSearchTarget))]
        [InlineData(typeof(StoneBossSearchTarget))]
        [InlineData(typeof(Girl_03_NpcSearchTarget))]
        [InlineData(typeof(WarriorNpcSearchTarget_01))]
        [InlineData(typeof(WarriorNpcSearchTarget_02))]
        [InlineData(typeof(WarriorNpcSearchTarget_03))]
        public void ASearchClaimsOnlyTheTargetItReturns(Type search)
        {
            HostLoop.Reset();
            // Place builds an Entity with the given extra components, sets its _originType by
            // reflection and puts it at x on the ground line.
            Entity Place(string name, EntityType type, float x, params Type[] more)
            {
                var go = Build(name, new[] { typeof(Entity) }.Concat(more).ToArray());
                Set(go.GetComponent<Entity>(), "_originType", type);
                go.transform.position = new Vector3(x, 0f, 0f);
                go.SetActive(true);
                return go.GetComponent<Entity>();
            }
            var far = Place("far", EntityType.Player, 5f);
            var near = Place("near", EntityType.Player, 2f);
            // The hunter at 0 has near at distance 2 and far at 5, while the warrior at 1 has near
            // at 1 and far at 4.
            var hunter = Place("hunter", EntityType.Enemy, 0f, search);
            var warrior = Place("warrior", EntityType.Enemy, 1f, typeof(WarriorSearchTarget));

            // The hunter's search returns the nearer player and marks it as targeted by the
            // hunter, while far is left unmarked.
            Assert.Equal(near, ((ISearchTarget)hunter.GetComponent(search)).Search());
            Assert.Equal(hunter, near.TargetedEntity);
            Assert.Null(far.TargetedEntity);
            // near is the closer one for the warrior, so getting far back shows that a search
            // passes over an entity already claimed.
            Assert.Equal(far, warrior.GetComponent<WarriorSearchTarget>().Search());
        }

        [Fact]
        public void BigTangWithItsTargetGoneDoesNotJump()
        {
            HostLoop.Reset();
            Manager();
            var go = Fighter("tang", EntityType.Enemy, 100, typeof(NpcCharacter), typeof(BigTangNpc));
            go.SetActive(true);
            // The transition is built directly around an NPC that never received a target, and
            // CheckJump must then refuse to jump.
            var transition = new BigTangNpcStateTransition(go.GetComponent<NpcCharacter>(), go.GetComponent<BigTangNpc>());
            Assert.False(transition.CheckJump());
        }
    }
}
