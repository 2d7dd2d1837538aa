/*
 * Wires a ranged NPC's state graph. After the animator loads, the NPC walks to its ready point and
 * searches for a target. From the normal state it attacks when at an attackable position, moves to
 * one when it is not there, or searches again when the target is gone. Attacks return to normal
 * through FinishAction, and death is registered from any state.
 */
using System.Collections;
using Mortal.Core;
using UnityEngine;

namespace Mortal.Battle
{
    public class RangerNpcStateMachine : CharacterStateMachine
    {

        private CharacterStateTransition _characterStateTransition;
        private NpcStateTransition _npcStateTransition;
        private RangerStateTransition _rangerStateTransition;
        private NpcCharacter _npcCharacter;
        private RangerNpc _ranger;

        internal override void OnAwake()
        {
            base.OnAwake();
            _npcCharacter = GetComponent<NpcCharacter>();
            _ranger = GetComponent<RangerNpc>();

            // These are built here because the base Awake has already created _stateMachine and
            // _character.
            _characterStateTransition = new CharacterStateTransition(_character, _stateMachine);
            _npcStateTransition = new NpcStateTransition(_npcCharacter);
            _rangerStateTransition = new RangerStateTransition(_npcCharacter, _ranger);
        }

        private IEnumerator Start()
        {
            yield return LoadAnimator();

            // State
            NpcDeathState deathState = new NpcDeathState(_npcCharacter);
            ReadyState readyState = new ReadyState(_character);
            NormalState normalState = new NormalState(_npcCharacter);
            AttackState attackState = new AttackState(_npcCharacter, _ranger);
            SearchTargetState searchTargetState = new SearchTargetState(_npcCharacter);
            MoveToAttackablePositionState moveToAttackablePositionState = new MoveToAttackablePositionState(_npcCharacter);

            // State Condition
            _stateMachine.AddAnyTransition(deathState, _characterStateTransition.NoHealth);
            _stateMachine.AddTransition(readyState, searchTargetState, _characterStateTransition.ReachReadyPoint);
            _stateMachine.AddTransition(searchTargetState, normalState, _npcStateTransition.HasTarget, true);
            // Apart from death, the only transition out of the moving state is
            // ReachAttackablePostion.
            _stateMachine.AddTransition(moveToAttackablePositionState, normalState, _rangerStateTransition.ReachAttackablePostion);
            _stateMachine.AddTransition(normalState, attackState, _rangerStateTransition.ReachAttackablePostion, true);
            // Normal has three outgoing checks: attack when in position, search when there is no
            // target, or move when not in position.
            _stateMachine.AddTransition(normalState, searchTargetState, _npcStateTransition.HasNoTarget);
            _stateMachine.AddTransition(normalState, moveToAttackablePositionState, _rangerStateTransition.NotReachAttackablePosition);
            _stateMachine.AddTransition(attackState, normalState, _npcStateTransition.FinishAction);

            _stateMachine.SetState(readyState);
        }
    }
}
