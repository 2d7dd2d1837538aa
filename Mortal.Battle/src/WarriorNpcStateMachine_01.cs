/*
 * Builds the first warrior's state machine once its animator has loaded. OnAwake gathers the NPC
 * components and transition helpers, and Start creates the states and wires their transitions. The
 * machine then loops through ready, search, action and move. From move it goes to attack, jump
 * attack or dodge, and afterwards returns to action. Death can interrupt any state once health is
 * gone. Each entry into the action state re-rolls ActionRandomValue, which CheckAttack and
 * CheckJumpAttack split on UseActionRate1.
 */
using System.Collections;
using UnityEngine;

namespace Mortal.Battle
{
    public class WarriorNpcStateMachine_01 : CharacterStateMachine
    {
        #region property
        #endregion

        #region field
        private CharacterStateTransition _characterStateTransition;
        private NpcStateTransition _npcStateTransition;
        private WarriorNpcStateTransition_01 _stateTransition;

        private NpcCharacter _npcCharacter;
        private WarriorNpc_01 _warriorNpc;
        #endregion

        #region unity event method
        internal override void OnAwake()
        {
            base.OnAwake();

            _warriorNpc = GetComponent<WarriorNpc_01>();
            _npcCharacter = GetComponent<NpcCharacter>();

            _characterStateTransition = new CharacterStateTransition(_character, _stateMachine);
            _npcStateTransition = new NpcStateTransition(_npcCharacter);
            _stateTransition = new WarriorNpcStateTransition_01(_npcCharacter, _warriorNpc);
            _npcStateTransition.SetMeleeCharacter(_warriorNpc);
        }

        private IEnumerator Start()
        {
            // Waits for LoadAnimator to finish before any state is created or SetState runs.
            yield return LoadAnimator();

            /* 建立 FSM */
            var death = new NpcDeathState(_npcCharacter);
            var ready = new ReadyState(_character);
            var searchTarget = new SearchTargetState(_npcCharacter);
            var moveToTarget = new MoveToTargetState(_npcCharacter);
            var attack = new AttackState(_npcCharacter, _warriorNpc);
            var action = new WarriorNpc_01_ActionState(_npcCharacter, _warriorNpc);
            var jumpAttack = new WarriorNpc_01_JumpAttackState(_npcCharacter, _warriorNpc);
            var backJump = new WarriorNpc_01_BackJumpState(_npcCharacter, _warriorNpc);
            var dodge = new DodgeState(_npcCharacter);


            _stateMachine.AddAnyTransition(death, _characterStateTransition.NoHealth);

            #region add transition
            _stateMachine.AddTransition(ready, searchTarget, _characterStateTransition.ReachReadyPoint); 
            _stateMachine.AddTransition(searchTarget, action, _npcStateTransition.HasTarget);
            _stateMachine.AddTransition(action, searchTarget, _npcStateTransition.HasNoTarget);
            _stateMachine.AddTransition(action, moveToTarget, _npcStateTransition.HasTarget, true);
            _stateMachine.AddTransition(moveToTarget, searchTarget, _npcStateTransition.HasNoTarget);
            _stateMachine.AddTransition(moveToTarget, attack, CheckAttack);
            _stateMachine.AddTransition(moveToTarget, jumpAttack, CheckJumpAttack);
            _stateMachine.AddTransition(moveToTarget, dodge, _npcStateTransition.IsForwardBlock, true);
            _stateMachine.AddTransition(attack, action, _npcStateTransition.FinishAction);
            // A jump attack always chains into a back jump before returning to action, each step
            // gated by FinishAction.
            _stateMachine.AddTransition(jumpAttack, backJump, _npcStateTransition.FinishAction);        
            _stateMachine.AddTransition(backJump, action, _npcStateTransition.FinishAction);        
            _stateMachine.AddTransition(dodge, action, _npcStateTransition.FinishDodge);

            #endregion

            _stateMachine.SetState(ready);
        }

        #endregion

        #region private method
        /// <summary>
        /// A plain attack needs the target in reach and a roll at or under UseActionRate1; with the
        /// default rate 0.7, a roll of 0.5 attacks once reach is met.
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
        /// A jump attack needs the target within MaxJumpDistance and a roll above UseActionRate1,
        /// so it never shares a roll with CheckAttack. With the defaults 2 and 0.7, a roll of 0.9
        /// jumps at distance 1.5 but keeps moving at 2.5.
        /// </summary>
        private bool CheckJumpAttack()
        {
            if (Vector3.Distance(_warriorNpc.transform.position, _npcCharacter.CurrentTarget.position) <= _warriorNpc.MaxJumpDistance
                && _warriorNpc.ActionRandomValue > _warriorNpc.UseActionRate1)
            {
                return true;
            }
            return false;
        }
        #endregion
    }
}
