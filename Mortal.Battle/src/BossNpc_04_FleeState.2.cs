/*
 * On entry, flags the character as busy with an action and hands control to the boss's Flee call;
 * this state adds no update or exit behaviour of its own.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class BossNpc_04_FleeState : State
    {
        private readonly NpcCharacter _character;
        private BossNpc_04 _npc;
        private CharacterHealth _targetHealth;
        private int _originLayer;

        public BossNpc_04_FleeState(NpcCharacter character, BossNpc_04 npc)
        {
            _character = character;
            _npc = npc;
        }

        public override void OnEnter()
        {
            _character.ActionProcessing = true;
            _npc.Flee();
        }
    }
}
