/*
 * Builds the boss's state graph. OnAwake creates the transition helpers, and the Start coroutine
 * waits for LoadAnimator before creating the states, wiring them and entering the ready state.
 * From ready the boss searches for a target. The action hub then rolls between approaching for a
 * strike and fleeing. Both moves return to the hub once the action finishes, a blocked approach
 * detours through dodge, and losing the target falls back to searching.
 */
using System.Collections;
using Mortal.Core;
using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// 狀態機 - BossNpc_4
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
            // Gives NpcStateTransition this boss as its IMeleeCharacter. The ReachTarget that
            // moves the approach into the attack state below belongs to NpcStateTransition, not to
            // BossNpc_04_StateTransition.
            _npcStateTransition.SetMeleeCharacter(_bossNpc);
        }

        private IEnumerator Start()
        {
            // States are created only after this finishes, so no state is set until the animator
            // has loaded.
            yield return LoadAnimator();
            
            var death = new NpcDeathState(_npcCharacter);
            var ready = new ReadyState(_character);
            var searchTarget = new SearchTargetState(_npcCharacter);
            var findTarget = new MoveToTargetState(_npcCharacter);
            var attack = new BossNpc_04_AttackState(_npcCharacter, _bossNpc);
            var flee = new BossNpc_04_FleeState(_npcCharacter, _bossNpc);
            var action = new BossNpc_04_ActionState(_npcCharacter, _bossNpc);
            var dodge = new DodgeState(_npcCharacter);

            // Death can be entered from any state whenever NoHealth holds.
            _stateMachine.AddAnyTransition(death, _characterStateTransition.NoHealth, false);
            _stateMachine.AddTransition(ready, searchTarget, _characterStateTransition.ReachReadyPoint, false);
            _stateMachine.AddTransition(searchTarget, action, _npcStateTransition.HasTarget, false);
            _stateMachine.AddTransition(action, searchTarget, _npcStateTransition.HasNoTarget, false);
            // The two roll checks are exact complements, so exactly one of them holds for any
            // roll.
            _stateMachine.AddTransition(action, findTarget, _stateTransition.CheckAction1, true);
            _stateMachine.AddTransition(action, flee, _stateTransition.CheckAction2, true);
            _stateMachine.AddTransition(findTarget, searchTarget, _npcStateTransition.HasNoTarget, true);
            _stateMachine.AddTransition(findTarget, attack, _npcStateTransition.ReachTarget, false);
            _stateMachine.AddTransition(findTarget, dodge, _stateTransition.IsForwardBlock, true);
            _stateMachine.AddTransition(attack, action, _stateTransition.FinishAction, true);
            _stateMachine.AddTransition(flee, action, _stateTransition.FinishAction, true);
            _stateMachine.AddTransition(dodge, findTarget, _npcStateTransition.FinishDodge, false);
            _stateMachine.SetState(ready);
        }
    }
}
