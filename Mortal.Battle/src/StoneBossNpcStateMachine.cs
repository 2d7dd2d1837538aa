/*
 * Builds the stone boss's state machine. Ready moves to search at the ready point. Search goes to
 * action when a target exists. Action rolls between move-to (melee) and throw. Move-to picks
 * attack or charge when in reach, dodges when blocked, and returns to search if the target is
 * lost. Attack, charge and throw return to action once ActionProcessing clears, and dodge returns
 * to move-to. Death can be entered from any state when health runs out.
 */
using System.Collections;

namespace Mortal.Battle
{
    public class StoneBossNpcStateMachine : CharacterStateMachine
    {
        private CharacterStateTransition _characterStateTransition;
        private NpcStateTransition _npcStateTransition;
        private StoneBossStateTransition _stateTransition;

        private NpcCharacter _npcCharacter;
        private StoneBossNpc _bossNpc;

        internal override void OnAwake()
        {
            // The base class's _character and _stateMachine, used below, are only passed to the
            // transitions after the base OnAwake has run.
            base.OnAwake();

            _bossNpc = GetComponent<StoneBossNpc>();
            _npcCharacter = GetComponent<NpcCharacter>();
            _characterStateTransition = new CharacterStateTransition(_character, _stateMachine);
            _npcStateTransition = new NpcStateTransition(_npcCharacter);
            _stateTransition = new StoneBossStateTransition(_npcCharacter, _bossNpc);
        }

        private IEnumerator Start()
        {
            // States and transitions are created only after the animator has loaded, so the
            // machine does not run before then.
            yield return LoadAnimator();

            var deathState = new NpcDeathState(_npcCharacter);
            var readyState = new ReadyState(_character);
            var searchState = new SearchTargetState(_npcCharacter);
            var moveToState = new MoveToTargetState(_npcCharacter);
            var attackState = new StoneBossAttackState(_npcCharacter, _bossNpc);
            var assaultState = new StoneBossAssaultState(_npcCharacter, _bossNpc);
            var actionState = new StoneBossActionState(_npcCharacter, _bossNpc);
            var throwState = new StoneBossThrowStoneState(_npcCharacter, _bossNpc);
            var dodgeState = new DodgeState(_npcCharacter);

            _stateMachine.AddAnyTransition(deathState, _characterStateTransition.NoHealth);
            _stateMachine.AddTransition(readyState, searchState, _characterStateTransition.ReachReadyPoint);
            _stateMachine.AddTransition(searchState, actionState, _npcStateTransition.HasTarget);
            _stateMachine.AddTransition(actionState, searchState, _npcStateTransition.HasNoTarget);
            _stateMachine.AddTransition(actionState, moveToState, _stateTransition.CheckAction1, true);
            _stateMachine.AddTransition(actionState, throwState, _stateTransition.CheckAction2, true);
            _stateMachine.AddTransition(moveToState, searchState, _npcStateTransition.HasNoTarget, true);
            // CheckAttack and CheckAssault share ReachTarget and split the same attack roll. Once
            // in reach exactly one of them holds, so the boss never stalls in move-to for that
            // reason.
            _stateMachine.AddTransition(moveToState, attackState, _stateTransition.CheckAttack);
            _stateMachine.AddTransition(moveToState, assaultState, _stateTransition.CheckAssault, true);
            _stateMachine.AddTransition(moveToState, dodgeState, _stateTransition.IsForwardBlock, true);
            _stateMachine.AddTransition(attackState, actionState, _stateTransition.FinishAction, true);
            _stateMachine.AddTransition(assaultState, actionState, _stateTransition.FinishAction, true);
            _stateMachine.AddTransition(throwState, actionState, _stateTransition.FinishAction, true);
            _stateMachine.AddTransition(dodgeState, moveToState, _npcStateTransition.FinishDodge);
            _stateMachine.SetState(readyState);
        }
    }
}
