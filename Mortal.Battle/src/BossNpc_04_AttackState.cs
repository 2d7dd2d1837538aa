/*
 * Starts a boss melee attack when the state is entered. It marks the NPC as busy with an action;
 * if there is a current target, it turns the NPC toward it and fires the boss's first attack.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class BossNpc_04_AttackState : State
    {
        private readonly NpcCharacter _character;
        private BossNpc_04             _npc;
        private CharacterHealth        _targetHealth;

        public BossNpc_04_AttackState(NpcCharacter character, BossNpc_04 npc) { _character = character; _npc = npc; }

        public override void OnEnter()
        {
            _character.ActionProcessing = true;

            if (_character.CurrentTarget != null)
            {
                _targetHealth = _character.CurrentTarget.GetComponent<CharacterHealth>();

                _character.TowardTarget();

                _npc.Attack1();
            }
        }
    }
}
