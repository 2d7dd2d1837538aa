/*
 * Wires a hunter NPC's state graph. OnAwake gathers the NPC components and builds the transition
 * helpers. The Start coroutine waits for the animator, creates the states, registers the
 * transitions and enters the ready state. The hunter walks to its ready point, searches for a
 * target, cycles between normal and attack while a target exists, and returns to search when it
 * has none.
 */
using System.Collections;
using UnityEngine;

namespace Mortal.Battle
{
    public class HunterNpcStateMachine : CharacterStateMachine
    {

        private CharacterStateTransition _characterStateTransition;
        private NpcStateTransition _npcStateTransition;
        private HunterStateTransition _hunterStateTransition;
        private NpcCharacter _npcCharacter;
        private HunterNpc _hunter;

        /// <summary>
        /// Runs from the base Awake after _stateMachine and _character exist, which the
        /// CharacterStateTransition constructor needs.
        /// </summary>
        internal override void OnAwake()
        {
            base.OnAwake();
            _npcCharacter = GetComponent<NpcCharacter>();
            _hunter = GetComponent<HunterNpc>();

            _characterStateTransition = new CharacterStateTransition(_character, _stateMachine);
            _npcStateTransition = new NpcStateTransition(_npcCharacter);
            _hunterStateTransition = new HunterStateTransition(_npcCharacter, _hunter);
        }


        private IEnumerator Start()
        {
            yield return LoadAnimator();

            // State
            NpcDeathState deathState = new NpcDeathState(_npcCharacter);
            ReadyState readyState = new ReadyState(_character);
            NormalState normalState = new NormalState(_npcCharacter);
            AttackState attackState = new AttackState(_npcCharacter, _hunter);
            SearchTargetState searchTargetState = new SearchTargetState(_npcCharacter);


            // State Condition
            _stateMachine.AddAnyTransition(deathState, _characterStateTransition.NoHealth);
            // Death is registered with AddAnyTransition rather than from one source state; the
            // pairs below form the ready → search → normal ⇄ attack loop.
            _stateMachine.AddTransition(readyState, searchTargetState, _characterStateTransition.ReachReadyPoint);
            _stateMachine.AddTransition(searchTargetState, normalState, _npcStateTransition.HasTarget, true);
            _stateMachine.AddTransition(normalState, searchTargetState, _npcStateTransition.HasNoTarget, true);
            _stateMachine.AddTransition(attackState, normalState, _npcStateTransition.FinishAction);
            // Normal has two outgoing checks: HasNoTarget back to search and HasTarget into
            // attack. Attack only returns to normal through FinishAction.
            _stateMachine.AddTransition(normalState, attackState, _npcStateTransition.HasTarget, true);


            // The ready state is entered only after every transition is registered.
            _stateMachine.SetState(readyState);
        }
    }
}
