/*
 * Decision state for the special 404 NPC: on entry it allows transitions at once, plays idle and
 * has the NPC pick its next action, which the Special_404_NpcStateTransition checks then read.
 */
using UnityEngine;


namespace Mortal.Battle
{
    public class Special_404_Npc_ActionState : State
    {
        private readonly NpcCharacter _character;
        private readonly Special_404_Npc _npc;


        public Special_404_Npc_ActionState(NpcCharacter character, Special_404_Npc npc)
        {
            _character = character;
            _npc = npc;
        }

        public override void OnEnter()
        {
            CanTransition = true;
            _character.Character.Animation.TriggerIdle();

            _npc.SelectNextAction();
        }
    }
}
