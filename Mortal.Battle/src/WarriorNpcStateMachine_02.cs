/*
 * Builds the second warrior's state machine after its animator loads. It follows the same ready,
 * search, action and move loop as the first warrior, but uses a dash attack in place of the jump
 * attack and back jump. Death can interrupt any state once health is gone. When the NPC reaches
 * its target, ActionRandomValue decides between a plain attack and a dash; that value is re-rolled
 * on each entry to the action state. The dash ends on elapsed time instead of on FinishAction.
 */
using System.Collections;
using UnityEngine;

namespace Mortal.Battle
{
    public class WarriorNpcStateMachine_02 : CharacterStateMachine
    {
        #region property
        #endregion

        #region field
        private CharacterStateTransition _characterStateTransition;
        private NpcStateTransition _npcStateTransition;
        private WarriorNpcStateTransition_02 _stateTransition;

        private NpcCharacter _npcCharacter;
        private WarriorNpc_02 _warriorNpc;
        #endregion

        #region unity event method
        internal override void OnAwake()
        {
            base.OnAwake();

            _warriorNpc = GetComponent<WarriorNpc_02>();
            _npcCharacter = GetComponent<NpcCharacter>();

            _characterStateTransition = new CharacterStateTransition(_character, _stateMachine);
            _npcStateTransition = new NpcStateTransition(_npcCharacter);
            _stateTransition = new WarriorNpcStateTransition_02(_npcCharacter, _warriorNpc);
            _npcStateTransition.SetMeleeCharacter(_warriorNpc);
        }

        private IEnumerator Start()
        {
            // Waits for LoadAnimator before creating states or calling SetState.
            yield return LoadAnimator();

            /* 建立 FSM */
            var death = new NpcDeathState(_npcCharacter);
            var ready = new ReadyState(_character);
            var searchTarget = new SearchTargetState(_npcCharacter);
            var moveToTarget = new MoveToTargetState(_npcCharacter);
            var attack = new AttackState(_npcCharacter, _warriorNpc);
            var action = new WarriorNpc_02_ActionState(_npcCharacter, _warriorNpc);
            var dashAttack = new WarriorNpc_02_DashAttackState(_npcCharacter, _warriorNpc);
            var dodge = new DodgeState(_npcCharacter);


            _stateMachine.AddAnyTransition(death, _characterStateTransition.NoHealth);

            #region add transition
            _stateMachine.AddTransition(ready, searchTarget, _characterStateTransition.ReachReadyPoint); 
            _stateMachine.AddTransition(searchTarget, action, _npcStateTransition.HasTarget);
            _stateMachine.AddTransition(action, searchTarget, _npcStateTransition.HasNoTarget);
            _stateMachine.AddTransition(action, moveToTarget, _npcStateTransition.HasTarget, true);
            _stateMachine.AddTransition(moveToTarget, searchTarget, _npcStateTransition.HasNoTarget);
            _stateMachine.AddTransition(moveToTarget, attack, CheckAttack);
            _stateMachine.AddTransition(moveToTarget, dashAttack, CheckDashAttack);
            _stateMachine.AddTransition(moveToTarget, dodge, _npcStateTransition.IsForwardBlock, true);
            _stateMachine.AddTransition(attack, action, _npcStateTransition.FinishAction);
            // The dash is left through the warrior-specific time check, not through FinishAction.
            _stateMachine.AddTransition(dashAttack, action, _stateTransition.FinishDashAttack);        
            _stateMachine.AddTransition(dodge, action, _npcStateTransition.FinishDodge);

            #endregion

            _stateMachine.SetState(ready);
        }

        #endregion

        #region private method
        /// <summary>
        /// A plain attack needs the target reached and a roll at or under UseActionRate1.
        /// </summary>
        private bool CheckAttack()
        {
            if (_npcStateTransition.ReachTarget() && _warriorNpc.ActionRandomValue <= _warriorNpc.UseActionRate1)
            {
                return true;
            }
            return false;
        } 

        /// <summary>
        /// Uses the same reach test as CheckAttack with the other side of the roll, so once the
        /// target is reached exactly one of the two passes. With rate 0.7, a roll of 0.7 attacks
        /// and a roll of 0.71 dashes.
        /// </summary>
        private bool CheckDashAttack()
        {
            if (_npcStateTransition.ReachTarget() && _warriorNpc.ActionRandomValue > _warriorNpc.UseActionRate1) 
            {
                return true;
            }
            return false;
        }
        #endregion
    }
}
