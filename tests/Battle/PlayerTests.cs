/*
 * Plays the player through keyboard input and HostLoop frames. It checks the dodge and melee
 * states, movement under a stiff effect, a skill button's cooldown around casting the shield
 * skill, and a fighter that must not move while Time.timeScale is 0. States end when their
 * animation-end event is called by hand, and StepUntil waits for the machine to settle back in
 * PlayerNormalState before the next key is pressed.
 */
using System;
using Mortal.Battle;
using Mortal.Core;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static Mortal.Tests.Battle.BattleWorld;

namespace Mortal.Tests.Battle
{
    public class PlayerTests
    {
        [Fact]
        public void InputDrivesThePlayerStatesAndASkillButtonCastsItsSkillAfterItsCooldown()
        {
            HostLoop.Reset();
            var input = Input();
            var playerGo = Player(input);
            var ready = new GameObject("ReadyPoint").transform;
            // The ready point is set before activation, and the manager is built only after the
            // player is active, since it is handed that object.
            playerGo.GetComponent<Character>().SetReadyPoint(ready);
            playerGo.SetActive(true);
            var manager = Manager(input, playerGo);
            manager.IsReady = true;
            var machine = playerGo.GetComponent<PlayerStateMachine>();
            var player = playerGo.GetComponent<PlayerCharacter>();
            StepUntil(() => State(machine) is PlayerNormalState);

            // dodge costs its stamina and dashes; the dash ends when its animation does
            Press(Key.Space);
            Assert.IsType<PlayerDashState>(State(machine));
            // The dodge is charged against mana, so 100 less CostDodge remains.
            Assert.Equal(100 - player.CostDodge, player.Mana.CurrentMana);
            player.GetComponentInChildren<PlayerAnimationEvent>().CharacterAnimationEnd();
            StepUntil(() => State(machine) is PlayerNormalState);
            Press(Key.Z);
            Assert.IsType<PlayerMeleeAttackState>(State(machine));
            player.GetComponentInChildren<PlayerAnimationEvent>().CharacterAnimationEnd();
            StepUntil(() => State(machine) is PlayerNormalState);

            // the arrow let go while stiff: once the stiffness wears off the player stands still
            Set(playerGo.GetComponent<CharacterMovement>(), "_originSpeed", 4f, "_gravity", 0f);
            // ResetSpeed applies the new _originSpeed of 4 before the arrow key is held.
            playerGo.GetComponent<Character>().Movement.ResetSpeed();
            Keyboard.current.SetKey(Key.RightArrow, true);
            HostLoop.Step();
            playerGo.GetComponent<Character>().StateEffect.AddStiffEffect(0.5f);
            HostLoop.Step();
            Keyboard.current.SetKey(Key.RightArrow, false);
            // The 0.5 s of stiffness is over well within these 60 steps, so if x still moves
            // during the next 10 steps, the held arrow outlived its release.
            HostLoop.Run(60);
            var x = player.transform.position.x;
            HostLoop.Run(10);
            Assert.Equal(x, player.transform.position.x);

            // skill slot 1 holds the shield skill
            ScriptableObject.CreateInstance<PlayerStatManagerData>();
            Build("SkillManager", typeof(SkillManager)).SetActive(true);
            var button = ShieldSkill(input);

            Press(Key.Q);                                   // still cooling down from the assignment
            Assert.Null(UnityEngine.Object.FindObjectOfType<PlayerShield_001>());
            // After 130 steps the cooldown from the assignment has run out, so the second Q casts
            // the shield and starts the button's own cooldown.
            HostLoop.Run(130);
            Press(Key.Q);
            StepUntil(() => State(machine) is PlayerShield_State);
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<PlayerShield_001>());
            Assert.True((bool)Get(button, "_isCoolDown"));

            // the skill panel hidden and shown again: the button still cools down
            button.gameObject.SetActive(false);
            button.gameObject.SetActive(true);
            // Hiding and showing the button does not stop its countdown, and 130 more steps end
            // it.
            HostLoop.Run(130);
            Assert.False((bool)Get(button, "_isCoolDown"));
        }

        [Fact]
        public void AFighterOutsideSlowMotionStaysPutWhileTheGameIsPaused()
        {
            HostLoop.Reset();
            var go = Fighter("runner", EntityType.Friend, 100);
            Set(go.GetComponent<CharacterMovement>(), "_originSpeed", 4f, "_slowMotion", false, "_gravity", 0f);
            // The floor collider sits one unit below the fighter, so the first Move has ground to
            // land on.
            new GameObject("Floor", typeof(Collider)).transform.position = new Vector3(0f, -1f, 0f);
            go.SetActive(true);
            HostLoop.Step();
            var movement = go.GetComponent<CharacterMovement>();
            movement.Move(Vector3.right);                  // lands on the floor
            var position = go.transform.position;

            // With the clock stopped, a Move made with _slowMotion off is expected to leave the
            // position exactly as it was.
            Time.timeScale = 0f;
            HostLoop.Step();
            movement.Move(Vector3.right);
            Assert.Equal(position, go.transform.position);
        }
    }
}
