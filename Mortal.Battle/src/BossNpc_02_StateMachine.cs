/*
 * Builds the second boss's state graph. OnAwake creates the transition helpers and hands the boss
 * to NpcStateTransition as its melee character. Start yields on LoadAnimator before building any
 * state, then wires transitions and enters ReadyState. From ActionState the roll sends the boss
 * either to move-to-target and the melee attack, or straight to the ultimate. Both return to
 * ActionState once FinishAction holds, and losing the target returns to search.
 */
using System.Collections;

namespace Mortal.Battle
{
    public class BossNpc_02_StateMachine : CharacterStateMachine
    {
        private CharacterStateTransition _characterStateTransition;
        private NpcStateTransition _npcStateTransition;
        private BossNpc_02_StateTransition _stateTransition;
        private NpcCharacter _npcCharacter;
        private BossNpc_02 _bossNpc;

        internal override void OnAwake()
        {
            base.OnAwake();
            _bossNpc = GetComponent<BossNpc_02>();
            _npcCharacter = GetComponent<NpcCharacter>();
            _characterStateTransition = new CharacterStateTransition(_character, _stateMachine);
            _npcStateTransition = new NpcStateTransition(_npcCharacter);
            _stateTransition = new BossNpc_02_StateTransition(_npcCharacter, _bossNpc);
            _npcStateTransition.SetMeleeCharacter(_bossNpc);
        }

        private IEnumerator Start()
        {
            yield return LoadAnimator();

            var deathState = new NpcDeathState(_npcCharacter);
            var readyState = new ReadyState(_character);
            var searchState = new SearchTargetState(_npcCharacter);
            var moveToTargetState = new MoveToTargetState(_npcCharacter);
            var attackState = new BossNpc_02_AttackState(_npcCharacter, _bossNpc);
            var ultimateState = new BossNpc_02_UltimateState(_npcCharacter, _bossNpc);
            var actionState = new BossNpc_02_ActionState(_npcCharacter, _bossNpc);
            var dodgeState = new DodgeState(_npcCharacter);


            // NoHealth switches to death from any state.
            _stateMachine.AddAnyTransition(deathState, _characterStateTransition.NoHealth);
            _stateMachine.AddTransition(readyState, searchState, _characterStateTransition.ReachReadyPoint);
            _stateMachine.AddTransition(searchState, actionState, _npcStateTransition.HasTarget);
            _stateMachine.AddTransition(actionState, searchState, _npcStateTransition.HasNoTarget);
            // CheckAction1 and CheckAction2 are exact opposites on the same roll, so on each visit
            // to ActionState exactly one of these two conditions holds.
            _stateMachine.AddTransition(actionState, moveToTargetState, _stateTransition.CheckAction1, true);
            _stateMachine.AddTransition(actionState, ultimateState, _stateTransition.CheckAction2, true);
            _stateMachine.AddTransition(moveToTargetState, searchState, _npcStateTransition.HasNoTarget, true);
            // The attack is entered through NpcStateTransition.ReachTarget, which was given the
            // boss in OnAwake, not through BossNpc_02_StateTransition.ReachTarget.
            _stateMachine.AddTransition(moveToTargetState, attackState, _npcStateTransition.ReachTarget);
            // A forward block found while moving diverts to dodge; finishing the dodge returns to
            // moving.
            _stateMachine.AddTransition(moveToTargetState, dodgeState, _stateTransition.IsForwardBlock, true);
            _stateMachine.AddTransition(attackState, actionState, _stateTransition.FinishAction, true);
            _stateMachine.AddTransition(ultimateState, actionState, _stateTransition.FinishAction, true);
            _stateMachine.AddTransition(dodgeState, moveToTargetState, _npcStateTransition.FinishDodge);

            _stateMachine.SetState(readyState);
        }
    }
}
