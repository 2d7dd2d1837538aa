/*
 * Builds the boss's state graph once the animator has loaded. The boss searches for a target,
 * walks to it and opens with the first attack, returning to the action state after each attack.
 * From the action state it either sprints into the second attack, walks back toward the target or
 * searches again. A blocked path while walking sends it to dodge, and losing all health in any
 * state leads to death.
 */
using System.Collections;
using UnityEngine;

namespace Mortal.Battle
{
    public class BossNpc_05_StateMachine : CharacterStateMachine
    {
        private CharacterStateTransition     _characterStateTransition;
        private NpcStateTransition           _npcStateTransition;
        private BossNpc_05_StateTransition   _stateTransition;
        private NpcCharacter                 _npcCharacter;
        private BossNpc_05                   _bossNpc;

        /// <summary>
        /// Creates the transition helpers here so that Start, which runs later, can register their
        /// predicates. The shared NPC helper is also given this boss as its melee character.
        /// </summary>
        internal override void OnAwake()
        {
            base.OnAwake();
            _bossNpc                  = GetComponent<BossNpc_05>();
            _npcCharacter             = GetComponent<NpcCharacter>();
            _characterStateTransition = new CharacterStateTransition(_character, _stateMachine);
            _npcStateTransition       = new NpcStateTransition(_npcCharacter);
            _stateTransition          = new BossNpc_05_StateTransition(_npcCharacter, _bossNpc);
            _npcStateTransition.SetMeleeCharacter(_bossNpc);
        }
        
        /// <summary>
        /// Runs as a coroutine so that no state is created until LoadAnimator has finished.
        /// </summary>
        private IEnumerator Start()
        {
            yield return LoadAnimator();
            NpcDeathState         deathState     = new NpcDeathState(_npcCharacter);
            ReadyState            readyState     = new ReadyState(_character);
            SearchTargetState     searchState    = new SearchTargetState(_npcCharacter);
            MoveToTargetState     moveState      = new MoveToTargetState(_npcCharacter);
            BossNpc_05_Attack_1_State attackState    = new BossNpc_05_Attack_1_State(_npcCharacter, _bossNpc);
            BossNpc_05_Attack_2_State attack_2_State = new BossNpc_05_Attack_2_State(_npcCharacter, _bossNpc);
            BossNpc_05_ActionState    actionState   = new BossNpc_05_ActionState(_npcCharacter, _bossNpc);
            DodgeState            dodgeState     = new DodgeState(_npcCharacter);

            //Any
            _stateMachine.AddAnyTransition(deathState, _characterStateTransition.NoHealth);

            _stateMachine.AddTransition(readyState, searchState, _characterStateTransition.ReachReadyPoint);
            
            _stateMachine.AddTransition(searchState, moveState, _npcStateTransition.HasTarget);

            _stateMachine.AddTransition(moveState, searchState, _npcStateTransition.HasNoTarget, true);

            _stateMachine.AddTransition(moveState, attackState, _npcStateTransition.ReachTarget);

            _stateMachine.AddTransition(moveState, dodgeState, _stateTransition.IsForwardBlock, true);

            // The first attack hands over only when the NPC's ActionProcessing flag is false.
            _stateMachine.AddTransition(attackState, actionState, _stateTransition.FinishAction);

            // The second attack can be reached only from the action state, never directly from
            // walking.
            _stateMachine.AddTransition(actionState, attack_2_State, CheckUseAttack2);

            _stateMachine.AddTransition(actionState, moveState, _npcStateTransition.HasTarget);

            _stateMachine.AddTransition(actionState, searchState, _npcStateTransition.HasNoTarget);

            // Returning to the action state redraws the random value, so one sprint can follow
            // another.
            _stateMachine.AddTransition(attack_2_State, actionState, _stateTransition.FinishAction);

            _stateMachine.AddTransition(dodgeState, moveState, _npcStateTransition.FinishDodge);

            // Every fight begins in the ready state, which moves on to searching once the ready
            // point is reached.
            _stateMachine.SetState(readyState);
        }
        
        /// <summary>
        /// True when the value drawn on entering the action state is at least the configured rate
        /// and a target exists. With a rate of 0.5, a draw of 0.62 picks the second attack and a
        /// draw of 0.41 does not.
        /// </summary>
        private bool CheckUseAttack2()
        {
            bool result = _bossNpc.UseAttack_2_Rate <= _bossNpc.ActionRandomValue && _npcStateTransition.HasTarget();

            return result;
        }
    }
}
