/*
 * Steps an NPC with 200 health and a speed of 4 through poison, stun, paralysis and weakness. Each
 * effect is added through CharacterStateEffect, and the test checks health, speed and the attack
 * and defence rates while it acts and after it ends. Effects reads the component's private effect
 * list to see which kinds are active.
 */
using System.Collections.Generic;
using System.Linq;
using Mortal.Battle;
using UnityEngine;
using Xunit;
using static Mortal.Tests.Battle.BattleWorld;

namespace Mortal.Tests.Battle
{
    public class StatusEffectTests
    {
        static List<StateEffectType> Effects(CharacterStateEffect e) =>
            ((List<IStateEffect>)Get(e, "_stateEffects")).Select(x => x.Type).ToList();

        [Fact]
        public void PoisonStunParalysisAndWeaknessTickAndEnd()
        {
            HostLoop.Reset();
            Manager();
            var go = Fighter("npc", EntityType.Enemy, 200, typeof(NpcCharacter));
            Set(go.GetComponent<CharacterMovement>(), "_originSpeed", 4f);
            var effects = go.GetComponent<CharacterStateEffect>();
            Set(effects, "_poisonRecoveryData", Asset<StateEffectRecoveryData>(("_levelData", new[] { 60f })));
            Set(effects, "_paralysisRecoveryData", Asset<StateEffectRecoveryData>(("_levelData", new[] { 60f })));
            go.SetActive(true);
            HostLoop.Step();
            var character = go.GetComponent<Character>();

            // poison builds up to the threshold, deals a twentieth of the maximum each second, and ends once drained
            effects.AddPoisonValue(60, 0.05f, 1, 0);
            // 60 points on their own start no effect.
            Assert.Empty(Effects(effects));
            effects.AddPoisonValue(60, 0.05f, 1, 0);
            Assert.Contains(StateEffectType.Poison, Effects(effects));
            HostLoop.Run(65);
            // A twentieth of 200 is 10, so one tick within 65 frames leaves 190.
            Assert.Equal(190, character.CurrentHealth);
            HostLoop.Run(120);
            Assert.DoesNotContain(StateEffectType.Poison, Effects(effects));
            var health = character.CurrentHealth;
            HostLoop.Run(70);
            // Once the poison has ended, health holds still.
            Assert.Equal(health, character.CurrentHealth);

            // a stun holds the fighter still for its duration
            effects.AddStunEffect(0.5f);
            HostLoop.Step();
            Assert.Equal(0f, character.Movement.CurrentSpeed);
            HostLoop.Run(40);
            // After the half second the full speed of 4 returns and the stun is gone.
            Assert.Equal(4f, character.Movement.CurrentSpeed);
            Assert.DoesNotContain(StateEffectType.Stun, Effects(effects));

            // paralysis slows while it lasts and releases the speed when it wears off
            effects.AddParalysisValue(100, 0.5f, 0f);
            HostLoop.Step();
            // The speed is half of 4 while the fighter is paralysed.
            Assert.Equal(2f, character.Movement.CurrentSpeed);
            HostLoop.Run(200);
            Assert.DoesNotContain(StateEffectType.Paralysis, Effects(effects));
            Assert.Equal(4f, character.Movement.CurrentSpeed);

            // weakness comes at 100 points, lowers attack and defence for its duration, then lifts
            effects.AddWeakValue(60, 0.3f, 0.2f, 0f, 1f);
            // 60 and then 40 make the 100 points, so weakness starts only with the second call.
            effects.AddWeakValue(40, 0.3f, 0.2f, 0f, 1f);
            HostLoop.Step();
            // Attack falls to 1 - 0.3 = 0.7 and defence to 1 - 0.2 = 0.8, compared to four decimal
            // places.
            Assert.Equal(0.7f, character.AttackMultiplier.Rate, 4);
            Assert.Equal(0.8f, character.DefenceMultiplier.Rate, 4);
            HostLoop.Run(70);
            // After 70 frames the attack rate is back at 1.
            Assert.Equal(1f, character.AttackMultiplier.Rate);
            Assert.DoesNotContain(StateEffectType.Weak, Effects(effects));
        }
    }
}
