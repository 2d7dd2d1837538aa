/*
 * Ultimate state: locks transitions, marks an action as running and, when a target exists, turns
 * toward it and starts the fishing attack; FinishAction keeps the machine here until
 * ActionProcessing is cleared.
 */
using UnityEngine;
namespace Mortal.Battle
{
    public class BossNpc_02_UltimateState : State
    {
        private readonly NpcCharacter _character;
        private BossNpc_02 _npc;
        private CharacterHealth _targetHealth;
        private int _originLayer;

        public BossNpc_02_UltimateState(NpcCharacter character, BossNpc_02 npc)
        {
            _character = character;
            _npc = npc;
        }

        public override void OnEnter()
        {
            CanTransition = false;
            _character.ActionProcessing = true;

            // Fishing() reads CurrentTarget without checking it, so this guard meets its
            // precondition.
            if (_character.CurrentTarget != null)
            {
                _targetHealth = _character.CurrentTarget.GetComponent<CharacterHealth>();
                _character.TowardTarget();
                _npc.Fishing();
            }
        }

        public override void OnExit()
        {

        }
    }

}
