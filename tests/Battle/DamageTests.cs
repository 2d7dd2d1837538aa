/*
 * Drives battle fighters built by BattleWorld helpers through HostLoop frames and checks the
 * damage rules end to end. It covers WeaponUtils.GetDamage's critical and defence arithmetic,
 * Character.TakeDamage's reflection and dodge, a kill by a melee sword, a kill by a trap, and the
 * coins an NPC drops on death. Each test resets HostLoop, builds a manager, its fighters and any
 * pools, then activates them and steps the loop before reading components, so the setup order
 * matters.
 */
using Mortal.Battle;
using Mortal.Core;
using UnityEngine;
using Xunit;
using static Mortal.Tests.Battle.BattleWorld;

namespace Mortal.Tests.Battle
{
    public class DamageTests
    {
        [Fact]
        public void DamageGoesThroughCriticalDefenceDodgeAndReflectionAndADeathDropsItsItems()
        {
            // HostLoop keeps frame state from one test to the next, so it is reset before anything
            // is built.
            HostLoop.Reset();
            Manager();
            // The DropMoneyPool is registered before the enemy dies, because the check at the end
            // finds the dropped coins through their Money component.
            Pool<DropMoneyPool>(typeof(Rigidbody), typeof(Money));

            var enemyGo = Fighter("enemy", EntityType.Enemy, 100, typeof(NpcCharacter));
            var playerGo = Fighter("player", EntityType.Player, 100);
            enemyGo.SetActive(true);
            playerGo.SetActive(true);
            // One step lets the freshly activated fighters run their start-up before any health is
            // read or changed.
            HostLoop.Step();
            var enemy = enemyGo.GetComponent<Character>();
            var player = playerGo.GetComponent<Character>();

            // a sure critical: 7 x 1.5 = 10.5 rounds to even (10), then a fifth is taken off for defence
            var hit = WeaponUtils.GetDamage(7, 1f, 0.2f);
            Assert.True(hit.IsCriticalHit);
            Assert.Equal(8, hit.Damage);
            // A negative critical rate rules out a critical, and a defence of 1.5 would take more
            // than the whole 10, yet the damage is expected to stop at 0.
            Assert.Equal(0, WeaponUtils.GetDamage(10, -1f, 1.5f).Damage);

            enemy.ReflectMultiplier.SetIncrement(0.25f);
            // The enemy keeps 100 - 40 = 60, and the 0.25 reflect increment sends 40 x 0.25 = 10
            // back to the player.
            Assert.True(enemy.TakeDamage(40, false, true, player));
            Assert.Equal(60, enemy.CurrentHealth);
            Assert.Equal(90, player.CurrentHealth);         // a quarter reflected back

            enemy.DodgeMultiplier.SetIncrement(1f);
            // With a dodge increment of 1, a dodgeable hit is expected to miss, so TakeDamage
            // returns false and the enemy stays at 60; the next hit leaves 60 - 30 = 30.
            Assert.False(enemy.TakeDamage(30, false, true, player));
            Assert.True(enemy.TakeDamage(30, false, false, player));   // a hit that cannot be dodged lands
            Assert.Equal(30, enemy.CurrentHealth);

            var npc = enemyGo.GetComponent<NpcCharacter>();
            Set(npc, "_dropItemType", new[] { DropItemType.銀兩 });
            Set(npc, "_dropItemRate", 2f);
            // 99 is more than the 30 left, and health is expected to clamp at 0 rather than go
            // negative.
            enemy.TakeDamage(99);
            Assert.Equal(0, enemy.CurrentHealth);
            // The death state is entered by hand, and its OnEnter is expected to mark the
            // character dead and scatter 銀兩 at the rate of 2, found afterwards as 5 to 14 Money
            // objects.
            new NpcDeathState(npc).OnEnter();
            Assert.True(enemy.IsDead);
            var coins = Object.FindObjectsOfType<Money>();
            Assert.InRange(coins.Length, 5, 14);
        }

        [Fact]
        public void ABlowOnABodyAtZeroHealthCountsNoSecondKill()
        {
            HostLoop.Reset();
            var input = Input();
            var playerGo = Player(input);
            playerGo.SetActive(true);
            var manager = Manager(input, playerGo);
            var enemyGo = Fighter("enemy", EntityType.Enemy, 20, typeof(NpcCharacter));
            enemyGo.transform.position = Vector3.right;
            enemyGo.SetActive(true);
            HostLoop.Step();

            // the player's sword, as WarriorWeapon sets it up
            var sword = Build("Sword", typeof(WeaponDamageStatController), typeof(MeleeWeapon));
            // With _damageData null the sword uses its _defaultDamage of 30, which is above the
            // enemy's 20 health, so the first swing kills.
            Set(sword.GetComponent<WeaponDamageStatController>(), "_damageData", null, "_defaultDamage", 30);
            // A layer mask of -1 sets every bit, so the swing can hit on any layer.
            Set(sword.GetComponent<MeleeWeapon>(), "_laymask", (LayerMask)(-1), "_attackEffectPrefab", Vfx());
            sword.SetActive(true);
            var weapon = sword.GetComponent<MeleeWeapon>();
            weapon.Character = playerGo.GetComponent<Character>();
            weapon.MeleeCharacter = playerGo.GetComponent<PlayerCharacter>();

            weapon.Attack(Vector3.right);
            Assert.Equal(0, enemyGo.GetComponent<Character>().CurrentHealth);
            Assert.Equal(1, Get(manager, "_currentMultiKills"));
            weapon.Attack(Vector3.right);                    // the body still lies there, waiting for its die animation
            Set(playerGo.GetComponent<PlayerCharacter>(), "_specialAttackLayer", (LayerMask)(-1), "_specialAttackHitVFX", Vfx());
            // The special attack's layer is opened to every layer and its animation event is fired
            // directly, so both later blows reach the body already at 0, and the counter must
            // still read 1.
            playerGo.GetComponentInChildren<PlayerAnimationEvent>().CharacterSpecialAttack1();
            Assert.Equal(1, Get(manager, "_currentMultiKills"));
        }

        [Fact]
        public void ATrapWithASureCriticalRateExplodesForCriticalDamage()
        {
            HostLoop.Reset();
            Manager();
            var enemyGo = Fighter("enemy", EntityType.Enemy, 100, typeof(NpcCharacter));
            // Layer 8 is the only bit in the trap's attack mask of 1 << 8, so the enemy is the one
            // thing the explosion can reach.
            enemyGo.layer = 8;
            enemyGo.SetActive(true);

            var trap = Build("Trap", typeof(TrapGeneralStataController), typeof(TrapWeapon));
            // With every *Data field null, the controller is expected to use the _default values:
            // 10 damage, a critical rate of 1 so that every hit is critical, and radii of 1.
            Set(trap.GetComponent<TrapGeneralStataController>(), "_damageData", null, "_defaultDamage", 10, "_criticalRateData", null, "_defaultCriticalRate", 1f,
                "_triggerRadiusData", null, "_defaultTriggerRadius", 1f, "_attackRadiusData", null, "_defaultAttackRadius", 1f, "_lifeTimeData", null);
            Set(trap.GetComponent<TrapWeapon>(), "_attackLayer", (LayerMask)(1 << 8),
                "_lifeEffectPrefab", Prefab(typeof(ParticleSystem), typeof(DropEffectVFX)), "_explosionEffectPrefab", Prefab(typeof(ParticleSystem), typeof(DropEffectVFX)));
            trap.SetActive(true);

            // trap == null relies on Unity's equality for destroyed objects, and 120 is the most
            // steps StepUntil is given.
            StepUntil(() => trap == null, 120);                // armed after 1 s, it explodes and is gone
            Assert.Equal(85, enemyGo.GetComponent<Character>().CurrentHealth);           // 10 x 1.5, no defence
        }
    }
}
