/*
 * Builds BigTang's state graph. OnAwake fetches the BigTang and NpcCharacter components and
 * creates the three transition helpers. Start first yields on LoadAnimator, so states are created
 * and the machine started only after that finishes; it then wires transitions and enters
 * ReadyState. The loop runs ready, search, action, move-to-target, then kick or jump, and back to
 * action. A forward block while moving diverts to dodge, and losing the target returns to search.
 */
using System.Collections;

namespace Mortal.Battle
{
    public class BigTangNpcStateMachine : CharacterStateMachine
    {
        private CharacterStateTransition _characterStateTransition;
        private NpcStateTransition _npcStateTransition;
        private BigTangNpcStateTransition _stateTransition;
        private NpcCharacter _npcCharacter;
        private BigTangNpc _bigNpc;

        internal override void OnAwake()
        {
            base.OnAwake();
            _bigNpc = GetComponent<BigTangNpc>();
            _npcCharacter = GetComponent<NpcCharacter>();
            _characterStateTransition = new CharacterStateTransition(_character, _stateMachine);
            _npcStateTransition = new NpcStateTransition(_npcCharacter);
            _stateTransition = new BigTangNpcStateTransition(_npcCharacter, _bigNpc);
        }

        private IEnumerator Start()
        {
            yield return LoadAnimator();

            var deathState = new NpcDeathState(_npcCharacter);
            var readyState = new ReadyState(_character);
            var searchState = new SearchTargetState(_npcCharacter);
            var moveToTargetState = new MoveToTargetState(_npcCharacter);
            var kickState = new BigTangNpcAttackState(_npcCharacter, _bigNpc);
            var jumpState = new BigTangNpcJumpState(_npcCharacter, _bigNpc);
            var actionState = new BigTangNpcActionState(_npcCharacter, _bigNpc);
            var dodgeState = new DodgeState(_npcCharacter);


            // NoHealth switches to death from any state.
            _stateMachine.AddAnyTransition(deathState, _characterStateTransition.NoHealth);
            _stateMachine.AddTransition(readyState, searchState, _characterStateTransition.ReachReadyPoint);
            _stateMachine.AddTransition(searchState, actionState, _npcStateTransition.HasTarget);
            _stateMachine.AddTransition(actionState, searchState, _npcStateTransition.HasNoTarget);
            // ActionState rerolls the random value on each entry, so every pass through it chooses
            // between kick and jump afresh.
            _stateMachine.AddTransition(actionState, moveToTargetState, _npcStateTransition.HasTarget, true);
            _stateMachine.AddTransition(moveToTargetState, searchState, _npcStateTransition.HasNoTarget, true);
            // Kick and jump are both entered from moving and split on the same roll at
            // UseActionRate1. With rate 0.8, a roll of 0.5 waits for ReachTarget and then kicks; a
            // roll of 0.9 jumps once within MaxJumpDistance.
            _stateMachine.AddTransition(moveToTargetState, kickState, _stateTransition.CheckKick);
            _stateMachine.AddTransition(moveToTargetState, jumpState, _stateTransition.CheckJump);
            _stateMachine.AddTransition(moveToTargetState, dodgeState, _stateTransition.IsForwardBlock, true);
            _stateMachine.AddTransition(kickState, actionState, _stateTransition.FinishAction, true);
            _stateMachine.AddTransition(jumpState, actionState, _stateTransition.FinishAction, true);
            _stateMachine.AddTransition(dodgeState, moveToTargetState, _npcStateTransition.FinishDodge);

            _stateMachine.SetState(readyState);
        }
    }
}
