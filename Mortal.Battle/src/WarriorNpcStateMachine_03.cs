/*
 * Builds the third warrior NPC's state graph: OnAwake fetches components and creates the
 * transition helpers, and Start creates the states, registers transitions and enters the ready
 * state. The NPC cycles through search, action and move, then an attack, a forced attack or a
 * dodge, and returns to action when each finishes. Any state drops to death once health runs out.
 * The choice between normal and forced attack compares the warrior's stored random value with its
 * melee rate.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class WarriorNpcStateMachine_03 : CharacterStateMachine
    {
        private CharacterStateTransition _characterStateTransition;
        private NpcStateTransition _npcStateTransition;
        private WarriorNpcStateTransition_03 _stateTransition;

        NpcCharacter _npcCharacter;
        WarriorNpc_03 _warriorNpc;

        internal override void OnAwake()
        {
            base.OnAwake();

            _warriorNpc = GetComponent<WarriorNpc_03>();
            _npcCharacter = GetComponent<NpcCharacter>();

            // _character and _stateMachine are inherited fields; base.OnAwake is called first,
            // ahead of their use here.
            _characterStateTransition = new CharacterStateTransition(_character, _stateMachine);
            _npcStateTransition = new NpcStateTransition(_npcCharacter);
            _stateTransition = new WarriorNpcStateTransition_03(_npcCharacter, _warriorNpc);

            // Hands the warrior to the NPC transition helper as its melee character.
            _npcStateTransition.SetMeleeCharacter(_warriorNpc);
        }

        /// <summary>
        /// Building the states in Start rather than OnAwake means every component's Awake has
        /// already run, including WarriorNpc_03's.
        /// </summary>
        private void Start()
        {
            //宣告狀態
            var deadState = new NpcDeathState(_npcCharacter);
            var readyState = new ReadyState(_character);
            var searchTargetState = new SearchTargetState(_npcCharacter);
            var moveToTargetState = new MoveToTargetState(_npcCharacter);
            var attackState = new AttackState(_npcCharacter, _warriorNpc);
            var actionState = new WarriorNpc_03_ActionState(_npcCharacter, _warriorNpc);
            var forceAttackState = new WarriorNpc_03_ForceAttackState(_npcCharacter, _warriorNpc);
            var dodgeState = new DodgeState(_npcCharacter);

            //任意狀態轉換 (AnyState)
            _stateMachine.AddAnyTransition(deadState, _characterStateTransition.NoHealth);

            //註冊狀態轉換 (狀態列表、當前狀態、下個狀態、轉換條件)
            _stateMachine.AddTransition(readyState, searchTargetState, _characterStateTransition.ReachReadyPoint);
            _stateMachine.AddTransition(searchTargetState, actionState, _npcStateTransition.HasTarget);
            _stateMachine.AddTransition(actionState, searchTargetState, _npcStateTransition.HasNoTarget);
            // Action goes back to search when the target is lost, otherwise on to moving; only
            // this edge and the dodge edge pass delay: true.
            _stateMachine.AddTransition(actionState, moveToTargetState, _npcStateTransition.HasTarget, delay: true);
            _stateMachine.AddTransition(moveToTargetState, searchTargetState, _npcStateTransition.HasNoTarget);
            // Once the target is in reach, exactly one of CheckAttack and CheckForceAttack is
            // true, since they split the same random value at UseActionRate1.
            _stateMachine.AddTransition(moveToTargetState, attackState, CheckAttack);
            _stateMachine.AddTransition(moveToTargetState, forceAttackState, CheckForceAttack);
            _stateMachine.AddTransition(moveToTargetState, dodgeState, _npcStateTransition.IsForwardBlock, delay: true);
            _stateMachine.AddTransition(attackState, actionState, _npcStateTransition.FinishAction);
            _stateMachine.AddTransition(forceAttackState, actionState, _npcStateTransition.FinishAction);
            _stateMachine.AddTransition(dodgeState, actionState, _npcStateTransition.FinishDodge);

            //設定起始狀態
            _stateMachine.SetState(readyState);
        }

        /// <summary>
        /// With UseActionRate1 at 0.7, a stored value of 0.7 or less picks the normal attack and
        /// anything above picks the forced one. The value changes only when SetActionRandomValue is
        /// called.
        /// </summary>
        private bool CheckAttack()
        {
            //如果在範圍內，且亂數小於等於近戰動作機率
            if (_npcStateTransition.ReachTarget() && _warriorNpc.ActionRandomValue <= _warriorNpc.UseActionRate1)
            {
                return true;
            }

            return false;
        }

        private bool CheckForceAttack()
        {
            //如果在範圍內，且亂數大於近戰動作機率
            if (_npcStateTransition.ReachTarget() && _warriorNpc.ActionRandomValue > _warriorNpc.UseActionRate1)
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Holds the NPC character and warrior references passed at construction.
    /// </summary>
    public class WarriorNpcStateTransition_03
    {
        private NpcCharacter _character;
        private readonly WarriorNpc_03 _npc;

        public WarriorNpcStateTransition_03(NpcCharacter character, WarriorNpc_03 npc)
        {
            _character = character;
            _npc = npc;
        }
    }
}
