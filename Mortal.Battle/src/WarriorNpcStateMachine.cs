/*
 * Wires a warrior NPC's state graph. From its ready point it enters an assault, which turns into
 * chasing a detected enemy or into searching once the assault point is reached. From normal it
 * attacks a reached target, chases an unreached one or searches when the target is gone. While
 * chasing it can dodge a forward block, and dodge and attack both return to normal; death is
 * registered from any state.
 */
using System.Collections;
using UnityEngine;

namespace Mortal.Battle
{
    public class WarriorNpcStateMachine : CharacterStateMachine
    {

        private CharacterStateTransition _characterStateTransition;
        private NpcStateTransition _npcStateTransition;
        private WarriorStateTransition _warriorStateTransition;
        private NpcCharacter _npcCharacter;
        private WarriorNpc _warrior;

        internal override void OnAwake()
        {
            base.OnAwake();
            _warrior = GetComponent<WarriorNpc>();
            _npcCharacter = GetComponent<NpcCharacter>();

            _characterStateTransition = new CharacterStateTransition(_character, _stateMachine);
            _npcStateTransition = new NpcStateTransition(_npcCharacter);
            _warriorStateTransition = new WarriorStateTransition(_npcCharacter, _warrior);

            // Gives the shared NPC transitions the warrior component during Awake, before Start
            // registers any transitions.
            _npcStateTransition.SetMeleeCharacter(_warrior);
        }

        private IEnumerator Start()
        {
            yield return LoadAnimator();

            // State
            NpcDeathState deathState = new NpcDeathState(_npcCharacter);
            ReadyState readyState = new ReadyState(_character);
            NormalState normalState = new NormalState(_npcCharacter);

            AssaultState assaultState = new AssaultState(_npcCharacter, _warrior);
            SearchTargetState searchTargetState = new SearchTargetState(_npcCharacter);
            MoveToTargetState moveToTargetState = new MoveToTargetState(_npcCharacter);

            AttackState attackState = new AttackState(_npcCharacter, _warrior);
            DodgeState dodgeState = new DodgeState(_npcCharacter);


            // State Condition
            _stateMachine.AddAnyTransition(deathState, _characterStateTransition.NoHealth);
            _stateMachine.AddTransition(readyState, assaultState, _characterStateTransition.ReachReadyPoint);
            // Assault has two exits: DetectEnemy goes straight to chasing, and ReachAssaultPoint
            // falls back to searching.
            _stateMachine.AddTransition(assaultState, moveToTargetState, _warriorStateTransition.DetectEnemy);
            _stateMachine.AddTransition(assaultState, searchTargetState, _warriorStateTransition.ReachAssaultPoint);
            _stateMachine.AddTransition(searchTargetState, normalState, _npcStateTransition.HasTarget);
            // The chase state can leave three ways: attack on reaching the target, search if the
            // target is lost, or dodge when IsForwardBlock holds.
            _stateMachine.AddTransition(moveToTargetState, attackState, _npcStateTransition.ReachTarget);
            _stateMachine.AddTransition(moveToTargetState, searchTargetState, _npcStateTransition.HasNoTarget);
            _stateMachine.AddTransition(normalState, searchTargetState, _npcStateTransition.HasNoTarget);
            _stateMachine.AddTransition(normalState, moveToTargetState, _npcStateTransition.NotReachTarget);
            _stateMachine.AddTransition(normalState, attackState, _npcStateTransition.ReachTarget, true);
            _stateMachine.AddTransition(attackState, normalState, _npcStateTransition.FinishAction);
            _stateMachine.AddTransition(moveToTargetState, dodgeState, _npcStateTransition.IsForwardBlock, true);
            // Dodge returns to normal rather than to chasing, so normal decides again between
            // attack, chase and search.
            _stateMachine.AddTransition(dodgeState, normalState, _npcStateTransition.FinishDodge);

            _stateMachine.SetState(readyState);
        }
    }
}
