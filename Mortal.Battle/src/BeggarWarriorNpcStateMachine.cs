/*
 * Builds the beggar warrior's state graph on top of CharacterStateMachine. OnAwake creates the
 * three condition helpers from sibling components. The Start coroutine waits for LoadAnimator,
 * then creates the states, registers the transitions and enters the ready state. From ready the
 * NPC moves to normal, which branches to search, move or attack depending on its target. Move and
 * attack can divert into fake death, move can divert into dodge when blocked, and any state drops
 * to death once health runs out.
 */
using System.Collections;
using UnityEngine;

namespace Mortal.Battle
{
    public class BeggarWarriorNpcStateMachine : CharacterStateMachine
    {
        private CharacterStateTransition _characterStateTransition;
        private NpcStateTransition _npcStateTransition;
        private BeggarWarriorNpcStateTransition _stateTransition;
        private NpcCharacter _npcCharacter;
        private BeggarWarriorNpc _warriorNpc;

        internal override void OnAwake()
        {
            base.OnAwake();
            _warriorNpc = GetComponent<BeggarWarriorNpc>();
            _npcCharacter = GetComponent<NpcCharacter>();
            _characterStateTransition = new CharacterStateTransition(_character, _stateMachine);
            _npcStateTransition = new NpcStateTransition(_npcCharacter);
            _stateTransition = new BeggarWarriorNpcStateTransition(_npcCharacter, _warriorNpc);
            _npcStateTransition.SetMeleeCharacter(_warriorNpc);
        }

        private IEnumerator Start()
        {
            // The states are built only after the animator load finishes, so nothing below runs
            // before then.
            yield return LoadAnimator();
            NpcDeathState deathState = new NpcDeathState(_npcCharacter);
            ReadyState readyState = new ReadyState(_character);
            NormalState normalState = new NormalState(_npcCharacter);
            SearchTargetState searchTargetState = new SearchTargetState(_npcCharacter);
            MoveToTargetState moveToTargetState = new MoveToTargetState(_npcCharacter);
            AttackState attackState = new AttackState(_npcCharacter, _warriorNpc);
            DodgeState dodgeState = new DodgeState(_npcCharacter);
            FakeDieState fakeDieState = new FakeDieState(_npcCharacter, _warriorNpc);

            // An any-state transition, so death takes over from every other state once NoHealth
            // holds.
            _stateMachine.AddAnyTransition(deathState, _characterStateTransition.NoHealth);
            _stateMachine.AddTransition(readyState, normalState, _characterStateTransition.ReachReadyPoint);
            // Search only returns to normal, which then decides whether to move or to attack.
            _stateMachine.AddTransition(searchTargetState, normalState, _npcStateTransition.HasTarget);
            _stateMachine.AddTransition(moveToTargetState, attackState, _npcStateTransition.ReachTarget);
            _stateMachine.AddTransition(moveToTargetState, searchTargetState, _npcStateTransition.HasNoTarget);
            _stateMachine.AddTransition(normalState, searchTargetState, _npcStateTransition.HasNoTarget);
            _stateMachine.AddTransition(normalState, moveToTargetState, _npcStateTransition.NotReachTarget);
            _stateMachine.AddTransition(normalState, attackState, _npcStateTransition.ReachTarget, true);

            // 非一般狀態永遠優先, 因為有些是固定發生的
            _stateMachine.AddTransition(moveToTargetState, fakeDieState, _stateTransition.CastFakeDie);
            _stateMachine.AddTransition(attackState, fakeDieState, _stateTransition.CastFakeDie);
            // Fake death, attack and dodge all lead back to normal, which checks the target again.
            _stateMachine.AddTransition(fakeDieState, normalState, _npcStateTransition.FinishAction);
            _stateMachine.AddTransition(attackState, normalState, _npcStateTransition.FinishAction);

            _stateMachine.AddTransition(moveToTargetState, dodgeState, _npcStateTransition.IsForwardBlock, true);
            _stateMachine.AddTransition(dodgeState, normalState, _npcStateTransition.FinishDodge);

            // The machine starts in ready; normal is reached only through ReachReadyPoint.
            _stateMachine.SetState(readyState);
        }
    }
}
