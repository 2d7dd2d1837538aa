/*
 * Builds the boss's state graph once the animator has loaded. From the ready state it searches for
 * a target, then enters an action state that randomly routes either to approaching and
 * melee-attacking or to the fishing ultimate, and both routes return to the action state when
 * FinishAction holds. Losing the target sends it back to searching, a blocked path while
 * approaching diverts to dodging, and running out of health leads to death from any state.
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

        /// <summary>
        /// The transition helpers are created here, before Start builds the states that use them,
        /// and the boss is registered as the melee character for the shared NPC checks.
        /// </summary>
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
            // The machine gets no states or transitions until LoadAnimator has finished.
            yield return LoadAnimator();

            var npcDeathState = new NpcDeathState(_npcCharacter);
            //進入準備點
            var readyState = new ReadyState(_character);
            //進入巡邏狀態
            var searchTargetState = new SearchTargetState(_npcCharacter);
            //尋找敵人並向敵人移動
            var moveToTargetState = new MoveToTargetState(_npcCharacter);
            //攻擊敵人
            var attackState = new BossNpc_02_AttackState(_npcCharacter, _bossNpc);
            var ultimateState = new BossNpc_02_UltimateState(_npcCharacter, _bossNpc);
            var actionState = new BossNpc_02_ActionState(_npcCharacter, _bossNpc);
            var dodgeState = new DodgeState(_npcCharacter);

            _stateMachine.AddAnyTransition(npcDeathState, _characterStateTransition.NoHealth, false);

            _stateMachine.AddTransition(readyState, searchTargetState, _characterStateTransition.ReachReadyPoint, false);

            _stateMachine.AddTransition(searchTargetState, actionState, _npcStateTransition.HasTarget, false);
            _stateMachine.AddTransition(actionState, searchTargetState, _npcStateTransition.HasNoTarget, false);

            // CheckAction1 and CheckAction2 test the same roll against one threshold, so exactly
            // one of these two transitions holds in the action state.
            _stateMachine.AddTransition(actionState, moveToTargetState, _stateTransition.CheckAction1, true);
            _stateMachine.AddTransition(actionState, ultimateState, _stateTransition.CheckAction2, true);

            _stateMachine.AddTransition(moveToTargetState, searchTargetState, _npcStateTransition.HasNoTarget, true); //沒有目標 回去找敵人
            _stateMachine.AddTransition(moveToTargetState, attackState, _npcStateTransition.ReachTarget, false); //到達目標 攻擊
            _stateMachine.AddTransition(moveToTargetState, dodgeState, _stateTransition.IsForwardBlock, true);

            // Both action states return here only after ActionProcessing is cleared; each of them
            // sets it on entry.
            _stateMachine.AddTransition(attackState, actionState, _stateTransition.FinishAction, true);
            _stateMachine.AddTransition(ultimateState, actionState, _stateTransition.FinishAction, true);

            _stateMachine.AddTransition(dodgeState, moveToTargetState, _npcStateTransition.FinishDodge, false);

            _stateMachine.SetState(readyState);
        }
    }
}
