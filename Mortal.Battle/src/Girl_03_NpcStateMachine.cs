/*
 * Builds this NPC's state machine once the animator has loaded. The action state rolls the next
 * move. Jump starts from there directly, while move attack and kick first go through
 * MoveToTargetState until the target is within the move's trigger distance. Every move returns to
 * the action state, so each move is followed by a new roll. Losing the target returns to the
 * search state, and running out of health goes to death from any state.
 */
using System.Collections;
using UnityEngine;

namespace Mortal.Battle
{
    public class Girl_03_NpcStateMachine : CharacterStateMachine
    {
        private CharacterStateTransition _characterStateTransition;
        private NpcStateTransition _npcStateTransition;
        private Girl_03_NpcStateTransition _stateTransition;
        private NpcCharacter _npcCharacter;
        private Girl_03_Npc _girlNpc;

        internal override void OnAwake()
        {
            base.OnAwake();

            _girlNpc = GetComponent<Girl_03_Npc>();
            _npcCharacter = GetComponent<NpcCharacter>();
            // The three transition helpers hold the predicates used by the transitions built in
            // Start.
            _characterStateTransition = new CharacterStateTransition(_character, _stateMachine);
            _npcStateTransition = new NpcStateTransition(_npcCharacter);
            _stateTransition = new Girl_03_NpcStateTransition(_npcCharacter, _girlNpc);
        }

        private IEnumerator Start()
        {
            // States are built only after the animator is loaded, so no state runs before it
            // exists.
            yield return LoadAnimator();

            NpcDeathState deathState = new NpcDeathState(_npcCharacter);
            ReadyState readyState = new ReadyState(_character);
            SearchTargetState searchTargetState = new SearchTargetState(_npcCharacter);
            MoveToTargetState moveToTargetState = new MoveToTargetState(_npcCharacter);
            Girl_03_Npc_ActionState actionState = new Girl_03_Npc_ActionState(_npcCharacter, _girlNpc);
            DodgeState dodgeState = new DodgeState(_npcCharacter);
            Girl_03_Npc_MoveAttackState moveAttackState = new Girl_03_Npc_MoveAttackState(_npcCharacter, _girlNpc);
            Girl_03_Npc_KickState kickState = new Girl_03_Npc_KickState(_npcCharacter, _girlNpc);
            Girl_03_Npc_JumpState jumpState = new Girl_03_Npc_JumpState(_npcCharacter, _girlNpc);

            _stateMachine.AddAnyTransition(deathState, _characterStateTransition.NoHealth);
            _stateMachine.AddTransition(readyState, searchTargetState, _characterStateTransition.ReachReadyPoint);
            _stateMachine.AddTransition(searchTargetState, actionState, _npcStateTransition.HasTarget);
            _stateMachine.AddTransition(actionState, searchTargetState, _npcStateTransition.HasNoTarget);

            // ActionState 選到的下個招式 → 進入對應動作
            // 跳躍不需先移動到目標
            _stateMachine.AddTransition(actionState, jumpState, _stateTransition.CanJump, forcedTransition: true);
            // 移動攻擊與飛踢都需要先移動到目標附近（到定點判定）
            _stateMachine.AddTransition(actionState, moveToTargetState, _npcStateTransition.HasTarget, forcedTransition: true);

            _stateMachine.AddTransition(moveToTargetState, searchTargetState, _npcStateTransition.HasNoTarget);
            _stateMachine.AddTransition(moveToTargetState, moveAttackState, _stateTransition.CanMoveAttack);
            _stateMachine.AddTransition(moveToTargetState, kickState, _stateTransition.CanKick);
            // A blocked path while approaching switches to a dodge, which returns to the action
            // state and rolls a new move.
            _stateMachine.AddTransition(moveToTargetState, dodgeState, _npcStateTransition.IsForwardBlock, forcedTransition: true);

            // 招式結束一律回 ActionState
            _stateMachine.AddTransition(moveAttackState, actionState, _npcStateTransition.FinishAction);
            _stateMachine.AddTransition(kickState, actionState, _npcStateTransition.FinishAction);
            _stateMachine.AddTransition(jumpState, actionState, _npcStateTransition.FinishAction);
            _stateMachine.AddTransition(dodgeState, actionState, _npcStateTransition.FinishDodge);

            _stateMachine.SetState(readyState);
        }
    }
}
