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
        static IState State(CharacterStateMachine machine) => ((StateMachine)Get(machine, "_stateMachine")).CurrentState;

        static void StepUntil(Func<bool> done, int frames = 600)
        {
            for (int i = 0; i < frames && !done(); i++) HostLoop.Step();
            Assert.True(done());
        }

        static void Press(Key key)
        {
            Keyboard.current.SetKey(key, true);
            HostLoop.Step();
            Keyboard.current.SetKey(key, false);
            HostLoop.Step();
        }

        [Fact]
        public void InputDrivesThePlayerStatesAndASkillButtonCastsItsSkillAfterItsCooldown()
        {
            HostLoop.Reset();
            var input = Input();
            var playerGo = Player(input);
            var ready = new GameObject("ReadyPoint").transform;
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
            Assert.Equal(100 - player.CostDodge, player.Mana.CurrentMana);
            player.ActionProcessing = false;
            StepUntil(() => State(machine) is PlayerNormalState);
            Press(Key.Z);
            Assert.IsType<PlayerMeleeAttackState>(State(machine));
            player.ActionProcessing = false;
            StepUntil(() => State(machine) is PlayerNormalState);

            // the skill slot: its data, the shield skill as its prefab, and the button bound to key 1
            var skill = Prefab(typeof(PlayerShield_001));
            Set(skill.GetComponent<PlayerShield_001>(), "_cutIn", false);
            Set(skill.GetComponent<PlayerShield_001>(), "_zoomOut", false);
            var data = Asset<BattleSkillData>(("_key", "shield"), ("_cooldownTime", 2f), ("_prefab", skill), ("_cutInPrefab", Prefab(typeof(Animator), typeof(SkillCutPanel))));
            var stats = ScriptableObject.CreateInstance<PlayerStatManagerData>();
            stats.SetPlayerBattleSkill(1, "shield");
            Build("PlayerInputController", typeof(PlayerInputController)).SetActive(true);
            var buttonGo = Build("SkillButton", typeof(SkillButton));
            Set(buttonGo.GetComponent<SkillButton>(), "_inputActionAsset", input);
            Set(buttonGo.GetComponent<SkillButton>(), "_inputActionPath", "Player/Skill1");
            buttonGo.SetActive(true);
            var skillsGo = Build("SkillManager", typeof(SkillManager));
            var skills = skillsGo.GetComponent<SkillManager>();
            Set(skills, "_dataList", Asset<BattleSkillDataCollection>(("_list", new System.Collections.Generic.List<BattleSkillData> { data })));
            Set(skills, "_button_1", buttonGo.GetComponent<SkillButton>());
            Set(skills, "_playerTransform", playerGo.transform);
            Set(skills, "_playerController", player.Controller);
            skillsGo.SetActive(true);
            input.FindAction("Player/Skill1").Enable();
            skills.Setup();

            Press(Key.A);                                   // still cooling down from the assignment
            Assert.Null(UnityEngine.Object.FindObjectOfType<PlayerShield_001>());
            HostLoop.Run(130);
            Press(Key.A);
            StepUntil(() => State(machine) is PlayerShield_State);
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<PlayerShield_001>());
            Assert.True((bool)Get(buttonGo.GetComponent<SkillButton>(), "_isCoolDown"));
        }
    }
}
