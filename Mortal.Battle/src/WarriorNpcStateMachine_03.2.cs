/*
 * Drives this warrior npc's behaviour as a state machine. OnAwake fetches the warrior and npc
 * components and builds the transition helpers, and Start needs those helpers to register its
 * conditions. Start creates each state, adds a death transition from any state, the
 * ready-to-search-to-action loop and the move, attack, forced-attack and dodge branches, then
 * enters the ready state. On entry the action state draws ActionRandomValue, which CheckAttack and
 * CheckForceAttack compare against UseActionRate1 to choose one of the two attacks.
 */
namespace Mortal.Battle
{
    public class WarriorNpcStateMachine_03 : CharacterStateMachine
    {
        private CharacterStateTransition _characterStateTransition;

        private NpcStateTransition _npcStateTransition;

        private WarriorNpcStateTransition_03 _stateTransition;
        
        private NpcCharacter _npcCharacter;

        private WarriorNpc_03 _warriorNpc;

        internal override void OnAwake()
        {
            base.OnAwake();
            _warriorNpc = GetComponent<WarriorNpc_03>();
            _npcCharacter = GetComponent<NpcCharacter>();

            _characterStateTransition = new CharacterStateTransition(_character, _stateMachine);
            _npcStateTransition = new NpcStateTransition(_npcCharacter);
            _stateTransition = new WarriorNpcStateTransition_03(_npcCharacter, _warriorNpc);
            // Gives the npc transition helper this warrior as its melee character before Start
            // wires any condition that uses the helper.
            _npcStateTransition.SetMeleeCharacter(_warriorNpc);
        }

        void Start()
        {
            var deathState = new NpcDeathState(_npcCharacter);

            var readyState = new ReadyState(_character);

            var searchTargetState = new SearchTargetState(_npcCharacter);

            var moveToTargetState = new MoveToTargetState(_npcCharacter);
            
            // The plain attack state is a shared class given this warrior, while the action and
            // forced-attack states are specific to this npc.
            var attackState = new AttackState(_npcCharacter, _warriorNpc);
            var actionState = new WarriorNpc_03_ActionState(_npcCharacter, _warriorNpc);
            var forceAttackState = new WarriorNpc_03_ForceAttackState(_npcCharacter, _warriorNpc);
            var dodgeState = new DodgeState(_npcCharacter);

            // Any Transition
            _stateMachine.AddAnyTransition(deathState, _characterStateTransition.NoHealth);

            // condition transition
            _stateMachine.AddTransition(readyState, searchTargetState, _characterStateTransition.ReachReadyPoint);
            _stateMachine.AddTransition(searchTargetState, actionState, _npcStateTransition.HasTarget);
            // The action state is the hub: it returns to search when no target remains, goes on to
            // moving when one exists, and the attack, forced-attack and dodge states all come back
            // to it.
            _stateMachine.AddTransition(actionState, searchTargetState, _npcStateTransition.HasNoTarget);
            _stateMachine.AddTransition(actionState, moveToTargetState, _npcStateTransition.HasTarget, true);
            
            _stateMachine.AddTransition(moveToTargetState, searchTargetState, _npcStateTransition.HasNoTarget);
            // Once the target is reached these two conditions are complementary, so exactly one of
            // them holds for a given ActionRandomValue.
            _stateMachine.AddTransition(moveToTargetState, attackState, CheckAttack);
            _stateMachine.AddTransition(moveToTargetState, forceAttackState, CheckForceAttack);
            
            _stateMachine.AddTransition(moveToTargetState, dodgeState, _npcStateTransition.IsForwardBlock, true);

            // Both attack kinds go back to the action state once FinishAction reports completion,
            // and that entry draws a new roll.
            _stateMachine.AddTransition(attackState, actionState, _npcStateTransition.FinishAction);
            _stateMachine.AddTransition(forceAttackState, actionState, _npcStateTransition.FinishAction);

            _stateMachine.AddTransition(dodgeState, actionState, _npcStateTransition.FinishDodge);

            // init
            _stateMachine.SetState(readyState);
        }

        /// <summary>
        /// Example with UseActionRate1 0.7: a roll of 0.4 passes, 0.7 also passes because only
        /// rolls above the rate are rejected, and 0.85 fails.
        /// </summary>
        private bool CheckAttack()
        {
            if(!_npcStateTransition.ReachTarget()) return false;

            if(_warriorNpc.ActionRandomValue > _warriorNpc.UseActionRate1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Mirror of CheckAttack: with rate 0.7 a roll of 0.85 passes, while 0.4 or exactly 0.7
        /// fails.
        /// </summary>
        private bool CheckForceAttack()
        {
            if(!_npcStateTransition.ReachTarget()) return false;

            if(_warriorNpc.ActionRandomValue <= _warriorNpc.UseActionRate1)
            {
                return false;
            }

            return true;
        }
    }
}
