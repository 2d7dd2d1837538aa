using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// Flee state: moves the body to the Dodge layer and plays the flee animation. It sets
    /// `ActionProcessing`, which `NpcCharacter` clears on the animation end event.
    /// </summary>
    public class NeutralNpc_01_FleeState : State
    {
        private readonly NpcCharacter _character;
        private NeutralNpc_01 _npc;

        private int _originLayer;

        public NeutralNpc_01_FleeState(NpcCharacter character, NeutralNpc_01 npc)
        {
            _character = character;
            _npc = npc;
        }

        public override void OnEnter()
        {
            // Saved before overwriting so `OnExit` can restore it.
            _originLayer = _character.gameObject.layer;
            _character.gameObject.layer = LayersConfig.Dodge;

            CanTransition = true;
            _character.ActionProcessing = true;

            _character.Character.Animation.TriggerFlee();
        }

        public override void OnExit()
        {
            _character.gameObject.layer = _originLayer;

            _character.Character.Animation.TriggerIdle();
        }
    }
}
