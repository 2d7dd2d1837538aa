/*
 * Melee action state for the special 404 NPC: on entry it locks transitions, marks an action in
 * progress, turns toward the target and starts Attack1, and the lock is released from outside,
 * such as by the animation end event.
 */
using UnityEngine;


namespace Mortal.Battle
{
    public class Special_404_Npc_MeleeState : State
    {
        private readonly NpcCharacter _character;
        private readonly Special_404_Npc _npc;


        public Special_404_Npc_MeleeState(NpcCharacter character, Special_404_Npc npc)
        {
            _character = character;
            _npc = npc;
        }

        public override void OnEnter()
        {
            CanTransition = false;
            _character.ActionProcessing = true;
            _character.TowardTarget();

            _npc.Attack1();
        }
    }
}
