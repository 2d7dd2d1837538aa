/*
 * Builds the state graph for the two-attack NPC. It cycles ready, search, action, move, then kick,
 * jump or dodge. The action state idles and rolls a random value. While moving, that value
 * together with range decides between kick and jump. Both attacks return to the action state,
 * which rolls again. Death can be reached from any state. Start waits for the animator before
 * creating states and entering ready.
 */
using System.Collections;

namespace Mortal.Battle
{
    /// <summary>
    /// 大唐Npc狀態機
    /// </summary>
    public class BigTangNpcStateMachine : CharacterStateMachine
    {
        /// <summary>
        /// 角色狀態轉換類
        /// </summary>
        private CharacterStateTransition _characterStateTransition;

        /// <summary>
        /// Npc狀態轉換類
        /// </summary>
        private NpcStateTransition _npcStateTransition;

        /// <summary>
        /// 大唐Npc狀態轉換類
        /// </summary>
        private BigTangNpcStateTransition _stateTransition;

        /// <summary>
        /// NpcCharacter類
        /// </summary>
        private NpcCharacter _npcCharacter;

        /// <summary>
        /// 戰士NPC
        /// </summary>
        private BigTangNpc _bigNpc;

        /// <summary>
        /// base.OnAwake runs first. _character and _stateMachine, used below, are not assigned in
        /// this class.
        /// </summary>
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

            var npcDeathState = new NpcDeathState(_npcCharacter);
            var readyState = new ReadyState(_character);
            var searchTargetState = new SearchTargetState(_npcCharacter);
            var moveToTargetState = new MoveToTargetState(_npcCharacter);
            var attackState = new BigTangNpcAttackState(_npcCharacter, _bigNpc);
            var jumpState = new BigTangNpcJumpState(_npcCharacter, _bigNpc);
            var actionState = new BigTangNpcActionState(_npcCharacter, _bigNpc);
            var dodgeState = new DodgeState(_npcCharacter);

            _stateMachine.AddAnyTransition(npcDeathState, _characterStateTransition.NoHealth);

            _stateMachine.AddTransition(readyState, searchTargetState, _characterStateTransition.ReachReadyPoint);
            // The ready and search states lead into the action state, which rolls before any
            // movement starts.
            _stateMachine.AddTransition(searchTargetState, actionState, _npcStateTransition.HasTarget);
            
            _stateMachine.AddTransition(actionState, searchTargetState, _npcStateTransition.HasNoTarget);
            // The action state goes back to searching when there is no target, and moves toward
            // the target when there is one.
            _stateMachine.AddTransition(actionState, moveToTargetState, _npcStateTransition.HasTarget, true);

            _stateMachine.AddTransition(moveToTargetState, searchTargetState,
                _npcStateTransition.HasNoTarget, true);
            // CheckKick and CheckJump read the same ActionRandomValue, one with ≤ rate and the
            // other with > rate, so they are never both true at once.
            _stateMachine.AddTransition(moveToTargetState, attackState, _stateTransition.CheckKick);
            _stateMachine.AddTransition(moveToTargetState, jumpState, _stateTransition.CheckJump);
            // Uses this NPC's own IsForwardBlock, which also resets the dodge timer whenever it
            // reports a block.
            _stateMachine.AddTransition(moveToTargetState, dodgeState, _stateTransition.IsForwardBlock, true);
            
            // Both attacks return to the action state once ActionProcessing is cleared, so every
            // attack is followed by a fresh roll.
            _stateMachine.AddTransition(attackState, actionState, _stateTransition.FinishAction, true);
            _stateMachine.AddTransition(jumpState, actionState, _stateTransition.FinishAction, true);

            // After a dodge the NPC resumes moving directly, without a new roll.
            _stateMachine.AddTransition(dodgeState, moveToTargetState, _npcStateTransition.FinishDodge);

            // The graph starts in the ready state.
            _stateMachine.SetState(readyState);
        }
    }
}
