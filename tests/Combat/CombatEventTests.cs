/*
 * Checks combat-event pieces of the turn-based combat scene. It tests that an action-type
 * condition, and a state effect that shares its action rule, both ignore a failed action, and that
 * a relationship attack adds a share of the dice roll. CountingEffect records each run of its
 * action, so the test can see whether ApplyEffectAfterAction fired it.
 */
using System.Collections;
using Mortal.Combat;
using Mortal.Core;
using UnityEngine;
using Xunit;
using static Mortal.Tests.Combat.CombatWorld;

namespace Mortal.Tests.Combat
{
    public class CombatEventTests
    {
        // A state unit with the shared action condition that counts how often it fires.
        class CountingEffect : C_Effect_Base
        {
            public int Fired;

            protected override IEnumerator Action(CombatStateEffectParameter param)
            {
                // Counts each run, so the test can see whether the shared action condition let the
                // effect through.
                Fired++;
                yield break;
            }
        }

        [Fact]
        public void ConditionsThatWantASuccessfulActionRefuseAFailedOne()
        {
            var scene = new CombatScene();
            var player = scene.Player;
            Face(player, scene.Enemy);
            var condition = ScriptableObject.CreateInstance<CombatEventConditionActionType>();
            Set(condition, "_typeList", new[] { CombatActionType.捅人 });
            Set(condition, "_checkHit", false);
            var effect = ScriptableObject.CreateInstance<CountingEffect>();
            Set(effect, "_trigger", CombatActionTriggerType.動作開始後);
            Set(effect, "_condition", true);
            Set(effect, "_typeList", new[] { CombatActionType.捅人 });
            Set(effect, "_checkHit", false);
            // The effect, wrapped in state C901 of type 常駐, is initialised on the player and added
            // before any action is applied.
            Run(player.AddEffect(CombatStateEffectTests.State("C901", CombatStateEffectType.常駐, -1, effect).Init(player.gameObject)));

            player.SetCurrentAction(new CombatActionResult { Action = CombatActionType.捅人, IsSuccess = false });
            // An unsuccessful 捅人 fails the condition even though its type matches.
            Assert.False(condition.Check(scene.Manager));
            Run(player.ApplyEffectAfterAction());
            Assert.Equal(0, effect.Fired);

            player.SetCurrentAction(new CombatActionResult { Action = CombatActionType.捅人, IsSuccess = true });
            Assert.True(condition.Check(scene.Manager));
            Run(player.ApplyEffectAfterAction());
            // A successful 捅人 passes and fires the effect exactly once.
            Assert.Equal(1, effect.Fired);
        }

        [Fact]
        public void AFriendsAttackRaisesTheRollByTheRelationship()
        {
            var scene = new CombatScene();
            // The scene runs until hotkeys are on and a choice is awaited, and the assertion shows
            // that this point is reached.
            Assert.True(scene.RunUntil(() => scene.Manager.EnableHotKey && scene.AwaitingChoice));
            var friend = ScriptableObject.CreateInstance<RelationshipStat>();
            Set(friend, "_value", 1);
            var attack = ScriptableObject.CreateInstance<CombatEventActionRelationshipAttack>();
            Set(attack, "_character", CombatCharacterType.敵方);
            Set(attack, "_relationshipData", friend);
            Set(attack, "_relationshipRate", 0.5f);
            // Seeding with 3 gives the roll that the attack will make, since the generator is
            // reseeded with 3 just before the attack.
            Random.InitState(3);
            int roll = DiceUtils.GetDiceResult(1, 6).Result;
            int health = scene.Enemy.Stat.CurrentHealth;

            Random.InitState(3);
            Run(attack.Action(scene.Manager));
            // The enemy loses the roll plus half of it, rounded: a roll of 4 costs 4 + 2 = 6,
            // while Mathf.RoundToInt takes a roll of 3 to 3 + 2 = 5 and a roll of 5 to 5 + 2 = 7.
            Assert.Equal(health - roll - Mathf.RoundToInt(roll * 0.5f), scene.Enemy.Stat.CurrentHealth);
        }
    }
}
