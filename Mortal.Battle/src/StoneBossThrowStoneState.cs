/*
 * On entry, blocks transitions, marks the NPC as busy, turns toward the target and starts the
 * stone throw through the boss.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class StoneBossThrowStoneState : State
    {
        private readonly NpcCharacter _character;
        private StoneBossNpc         _npc;

        public StoneBossThrowStoneState(NpcCharacter character, StoneBossNpc npc) { _character = character; _npc = npc; }

        public override void OnEnter()
        {
            CanTransition = false;
            _character.ActionProcessing = true;

            _character.TowardTarget();

            _npc.ThrowStone();
        }
    }
}
