/*
 * Builds the state machine for the first neutral NPC type. `OnAwake` creates three condition
 * helpers. `Start` waits for the animator, then registers transitions: from any state to death
 * when health runs out; ready to action at the ready point; action to move or flee by a random
 * roll; move back to action after the flee-move duration; and flee back to action when the action
 * finishes. The machine starts in the ready state.
 */
using System.Collections;

namespace Mortal.Battle
{
    public class NeutralNpcStateMachine_01 : CharacterStateMachine
    {
        private CharacterStateTransition _characterStateTransition;
        private NpcStateTransition _npcStateTransition;
        private NeutralNpcStateTransition_01 _stateTransition;

        private NpcCharacter _npcCharacter;
        private NeutralNpc_01 _npc;

        internal override void OnAwake()
        {
            // Runs the base setup first, because the helpers below take `_character` and
            // `_stateMachine` from the base class.
            base.OnAwake();
            _npc = GetComponent<NeutralNpc_01>();
            _npcCharacter = GetComponent<NpcCharacter>();
            _characterStateTransition = new CharacterStateTransition(_character, _stateMachine);
            _npcStateTransition = new NpcStateTransition(_npcCharacter);
            _stateTransition = new NeutralNpcStateTransition_01(_npcCharacter, _npc);
        }

        /// <summary>
        /// `Start` is a coroutine, so no state or transition exists until `LoadAnimator` completes.
        /// </summary>
        private IEnumerator Start()
        {
            yield return LoadAnimator();

            var gotoDeathState = new NpcDeathState(_npcCharacter);
            var readyState = new ReadyState(_character);

            var actionState = new NeutralNpc_01_ActionState(_npcCharacter, _npc);
            var fleeState = new NeutralNpc_01_FleeState(_npcCharacter, _npc);
            var moveState = new NeutralNpc_01_MoveState(_npcCharacter, _npc);

            _stateMachine.AddAnyTransition(gotoDeathState, _characterStateTransition.NoHealth);
            _stateMachine.AddTransition(readyState,
                actionState,
                _characterStateTransition.ReachReadyPoint);
            // `UseMoveAction` and `UseFleeAction` test the same roll with complementary
            // comparisons, so exactly one of these two holds each time the action state is
            // checked.
            _stateMachine.AddTransition(actionState,
                moveState,
                _stateTransition.UseMoveAction,
                true);
            _stateMachine.AddTransition(actionState,
                fleeState,
                _stateTransition.UseFleeAction,
                true);
            _stateMachine.AddTransition(moveState,
                actionState,
                _stateTransition.FinishMove);
            _stateMachine.AddTransition(fleeState,
                actionState,
                _npcStateTransition.FinishAction);

            _stateMachine.SetState(readyState);
        }
    }
}
