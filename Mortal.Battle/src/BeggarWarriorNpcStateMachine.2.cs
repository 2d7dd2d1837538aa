/*
 * Builds and starts the state graph for the fake-dying melee NPC. OnAwake creates three transition
 * helpers: generic character checks, generic NPC checks, and the fake-death check specific to this
 * NPC. Start waits for the animator to load, then creates the states, wires the transitions and
 * enters the ready state. Death can be reached from any state. Fake death can be entered from
 * moving or attacking, and it returns to the normal state when its action finishes.
 */
using System.Collections;

namespace Mortal.Battle
{
    /// <summary>
    /// 丐幫戰士Npc狀態機
    /// </summary>
    public class BeggarWarriorNpcStateMachine : CharacterStateMachine
    {
        /// <summary>
        /// 角色狀態轉換
        /// </summary>
        private CharacterStateTransition _characterStateTransition;

        /// <summary>
        /// Npc狀態轉換
        /// </summary>
        private NpcStateTransition _npcStateTransition;

        /// <summary>
        /// 丐幫戰士Npc狀態轉換
        /// </summary>
        private BeggarWarriorNpcStateTransition _stateTransition;

        /// <summary>
        /// NpcCharacter
        /// </summary>
        private NpcCharacter _npcCharacter;

        /// <summary>
        /// 丐幫戰士NPC
        /// </summary>
        private BeggarWarriorNpc _warriorNpc;

        /// <summary>
        /// base.OnAwake runs first. _character and _stateMachine, used below, are not assigned in
        /// this class.
        /// </summary>
        internal override void OnAwake()
        {
            base.OnAwake();
            _warriorNpc = GetComponent<BeggarWarriorNpc>();
            _npcCharacter = GetComponent<NpcCharacter>();
            _characterStateTransition = new CharacterStateTransition(_character, _stateMachine);
            _npcStateTransition = new NpcStateTransition(_npcCharacter);
            _stateTransition = new BeggarWarriorNpcStateTransition(_npcCharacter, _warriorNpc);
            // Registers this NPC as the melee character for the shared NPC transition checks.
            _npcStateTransition.SetMeleeCharacter(_warriorNpc);
        }

        private IEnumerator Start()
        {
            // The code below does not run until LoadAnimator's enumeration finishes, so no state
            // is set before then.
            yield return LoadAnimator();

            var npcDeathState = new NpcDeathState(_npcCharacter);
            var readyState = new ReadyState(_character);
            var normalState = new NormalState(_npcCharacter);
            var searchTargetState = new SearchTargetState(_npcCharacter);
            var moveToTargetState = new MoveToTargetState(_npcCharacter);
            var attackState = new AttackState(_npcCharacter, _warriorNpc);
            var dodgeState = new DodgeState(_npcCharacter);
            var fakeDieState = new FakeDieState(_npcCharacter, _warriorNpc);

            // An any-state transition: losing all health leads to death whatever the current
            // state.
            _stateMachine.AddAnyTransition(npcDeathState, _characterStateTransition.NoHealth);

            // The ready state only leaves once the character reaches its ready point.
            _stateMachine.AddTransition(readyState, normalState, _characterStateTransition.ReachReadyPoint);
            // Once searching finds a target, control returns to the normal state, which decides
            // whether to move or attack.
            _stateMachine.AddTransition(searchTargetState, normalState, _npcStateTransition.HasTarget);

            _stateMachine.AddTransition(moveToTargetState, attackState, _npcStateTransition.ReachTarget);
            _stateMachine.AddTransition(moveToTargetState, searchTargetState, _npcStateTransition.HasNoTarget);

            // The normal state acts as a hub: no target leads to searching, out of reach leads to
            // moving, and in reach leads to attacking.
            _stateMachine.AddTransition(normalState, searchTargetState, _npcStateTransition.HasNoTarget);
            _stateMachine.AddTransition(normalState, moveToTargetState, _npcStateTransition.NotReachTarget);
            _stateMachine.AddTransition(normalState, attackState, _npcStateTransition.ReachTarget, true);

            // Fake death is only checked while moving or attacking, not from the normal, search or
            // dodge states.
            _stateMachine.AddTransition(moveToTargetState, fakeDieState, _stateTransition.CastFakeDie);
            _stateMachine.AddTransition(attackState, fakeDieState, _stateTransition.CastFakeDie);

            // Fake death and attack both hand control back to the normal state once their action
            // has finished.
            _stateMachine.AddTransition(fakeDieState, normalState, _npcStateTransition.FinishAction);
            _stateMachine.AddTransition(attackState, normalState, _npcStateTransition.FinishAction);

            // If the path forward is blocked while moving, the NPC dodges, then returns to the
            // normal state when the dodge ends.
            _stateMachine.AddTransition(moveToTargetState, dodgeState, _npcStateTransition.IsForwardBlock, true);
            _stateMachine.AddTransition(dodgeState, normalState, _npcStateTransition.FinishDodge);

            // The graph starts in the ready state.
            _stateMachine.SetState(readyState);
        }
    }
}
