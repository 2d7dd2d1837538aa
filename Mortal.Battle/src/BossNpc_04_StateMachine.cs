/*
 * Wires this boss's states into a cycle. OnAwake builds the transition helpers, and Start waits
 * for LoadAnimator before creating any state. The cycle goes ready, then search, then action. The
 * action state's roll sends the boss either to move and then attack, or to the flee state; both
 * return to action once ActionProcessing clears. A blocked path diverts movement into dodge, and
 * losing the target sends it back to search. Death can interrupt any state.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// 紅葉靈 - 狀態機
    /// </summary>
    public class BossNpc_04_StateMachine : CharacterStateMachine
    {
        private CharacterStateTransition _characterStateTransition;

        private NpcStateTransition _npcStateTransition;

        private BossNpc_04_StateTransition _stateTransition;

        private NpcCharacter _npcCharacter;

        private BossNpc_04 _bossNpc;

        internal override void OnAwake()
        {
            base.OnAwake();

            _bossNpc = GetComponent<BossNpc_04>();
            _npcCharacter = GetComponent<NpcCharacter>();
            _characterStateTransition = new CharacterStateTransition(_character, _stateMachine);
            _npcStateTransition = new NpcStateTransition(_npcCharacter);
            _stateTransition = new BossNpc_04_StateTransition(_npcCharacter, _bossNpc);

            // Passes the boss to NpcStateTransition as its IMeleeCharacter.
            _npcStateTransition.SetMeleeCharacter(_bossNpc);
        }

        private IEnumerator Start()
        {
            yield return LoadAnimator();

            //狀態區
            NpcDeathState deathState = new NpcDeathState(_npcCharacter);
            ReadyState readyState = new ReadyState(_character);
            SearchTargetState searchTargetState = new SearchTargetState(_npcCharacter);
            MoveToTargetState moveState = new MoveToTargetState(_npcCharacter);
            BossNpc_04_AttackState attackState = new BossNpc_04_AttackState(_npcCharacter, _bossNpc);
            BossNpc_04_FleeState fleeState = new BossNpc_04_FleeState(_npcCharacter, _bossNpc);
            BossNpc_04_ActionState actionState = new BossNpc_04_ActionState(_npcCharacter, _bossNpc);
            DodgeState dodgeState = new DodgeState(_npcCharacter);

            //狀態轉移區
            _stateMachine.AddAnyTransition(deathState, _characterStateTransition.NoHealth);

            _stateMachine.AddTransition(readyState, searchTargetState, _characterStateTransition.ReachReadyPoint);

            _stateMachine.AddTransition(searchTargetState, actionState, _npcStateTransition.HasTarget);

            _stateMachine.AddTransition(actionState, searchTargetState, _npcStateTransition.HasNoTarget);

            // CheckAction1 and the CheckAction2 transition below are complementary for any roll,
            // so exactly one of them applies from the action state.
            _stateMachine.AddTransition(actionState, moveState, _stateTransition.CheckAction1, true);

            //逃跑
            _stateMachine.AddTransition(actionState, fleeState, _stateTransition.CheckAction2, true);


            _stateMachine.AddTransition(moveState, searchTargetState, _npcStateTransition.HasNoTarget, true);
            // This uses NpcStateTransition.ReachTarget, not the ReachTarget defined in
            // BossNpc_04_StateTransition.
            _stateMachine.AddTransition(moveState, attackState, _npcStateTransition.ReachTarget);
            // When IsForwardBlock returns true it has also reset the dodge time.
            _stateMachine.AddTransition(moveState, dodgeState, _stateTransition.IsForwardBlock, true);

            // Attack and flee both return to the action state, where a fresh roll is made.
            _stateMachine.AddTransition(attackState, actionState, _stateTransition.FinishAction, true);

            _stateMachine.AddTransition(fleeState, actionState, _stateTransition.FinishAction, true);

            _stateMachine.AddTransition(dodgeState, moveState, _npcStateTransition.FinishDodge);

            // Begins in ready; ReachReadyPoint then moves the boss on to search.
            _stateMachine.SetState(readyState);
        }

    }
}
