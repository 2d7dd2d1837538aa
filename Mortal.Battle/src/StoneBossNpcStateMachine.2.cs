/*
 * Builds the stone boss's state graph. OnAwake creates the three condition helpers; Start waits
 * for LoadAnimator, creates the states, wires the transitions and enters the ready state. The loop
 * runs from ready to target search to the action state, which branches on ActionRandomValue either
 * to moving toward the target or to throwing stones. Moving ends in an attack or an assault chosen
 * by AttackRandomValue once in range, or in a dodge when the way ahead is blocked. Each action
 * returns to the action state once ActionProcessing clears.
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
            base.OnAwake();
            _bossNpc = GetComponent<StoneBossNpc>();
            _npcCharacter = GetComponent<NpcCharacter>();
            this._characterStateTransition = new CharacterStateTransition(_character, this._stateMachine);
            _npcStateTransition = new NpcStateTransition(_npcCharacter);
            _stateTransition = new StoneBossStateTransition(_npcCharacter, _bossNpc);
        }

        private IEnumerator Start()
        {
            // No state is set until this finishes, so the machine stays idle while the animator
            // loads.
            yield return LoadAnimator();

            var deathState = new NpcDeathState(_npcCharacter);
            var readyState = new ReadyState(_character);
            var searchTargetState = new SearchTargetState(_npcCharacter);
            var moveToTargetState = new MoveToTargetState(_npcCharacter);
            var attackState = new StoneBossAttackState(_npcCharacter, _bossNpc);
            var assaultState = new StoneBossAssaultState(_npcCharacter, _bossNpc);
            var actionState = new StoneBossActionState(_npcCharacter, _bossNpc);
            var throwStoneState = new StoneBossThrowStoneState(_npcCharacter, _bossNpc);
            var dodgeState = new DodgeState(_npcCharacter);

            // From any state, the machine moves to death as soon as the NoHealth check passes.
            _stateMachine.AddAnyTransition(deathState, _characterStateTransition.NoHealth, false);
            _stateMachine.AddTransition(readyState, searchTargetState, _characterStateTransition.ReachReadyPoint, false);
            _stateMachine.AddTransition(searchTargetState, actionState, _npcStateTransition.HasTarget, false);
            _stateMachine.AddTransition(actionState, searchTargetState, _npcStateTransition.HasNoTarget, false);
            // CheckAction1 and CheckAction2 are exact complements over ActionRandomValue, so for
            // any roll exactly one of them holds.
            _stateMachine.AddTransition(actionState, moveToTargetState, _stateTransition.CheckAction1);
            _stateMachine.AddTransition(actionState, throwStoneState, _stateTransition.CheckAction2);
            _stateMachine.AddTransition(moveToTargetState, searchTargetState, _npcStateTransition.HasNoTarget);
            // CheckAttack and CheckAssault split in-range rolls by AttackRandomValue; out of range
            // neither holds. That value is rolled only in the action state, so a single roll
            // decides each approach.
            _stateMachine.AddTransition(moveToTargetState, attackState, _stateTransition.CheckAttack, false);
            _stateMachine.AddTransition(moveToTargetState, assaultState, _stateTransition.CheckAssault);
            _stateMachine.AddTransition(moveToTargetState, dodgeState, _stateTransition.IsForwardBlock);
            _stateMachine.AddTransition(attackState, actionState, _stateTransition.FinishAction);
            _stateMachine.AddTransition(assaultState, actionState, _stateTransition.FinishAction);
            _stateMachine.AddTransition(throwStoneState, actionState, _stateTransition.FinishAction);
            // After a dodge, the boss goes back to moving toward the target, not to the action
            // state.
            _stateMachine.AddTransition(dodgeState, moveToTargetState, _npcStateTransition.FinishDodge, false);
            _stateMachine.SetState(readyState);
        }
    }
}
