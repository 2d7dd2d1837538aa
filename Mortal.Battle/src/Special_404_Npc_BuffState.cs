/*
 * Runs the special 404 NPC's buff action. On entry it locks transitions, marks an action in
 * progress and moves the NPC to the Dodge layer; on exit it restores the original layer.
 */
using UnityEngine;


namespace Mortal.Battle
{
    public class Special_404_Npc_BuffState : State
    {
        private readonly NpcCharacter _character;
        private readonly Special_404_Npc _npc;

        private int _originLayer;

        public Special_404_Npc_BuffState(NpcCharacter character, Special_404_Npc npc)
        {
            _character = character;
            _npc = npc;
        }

        public override void OnEnter()
        {
            // The state stays locked until something sets CanTransition, such as the animation end
            // handler in CharacterStateMachine.
            CanTransition = false;
            _character.ActionProcessing = true;

            // The layer is saved on each entry, so OnExit restores whatever it was before rather
            // than a fixed value.
            _originLayer = _character.gameObject.layer;
            _character.gameObject.layer = LayersConfig.Dodge;

            _npc.Buff();
        }

        public override void OnExit()
        {
            _character.gameObject.layer = _originLayer;
        }
    }
}
