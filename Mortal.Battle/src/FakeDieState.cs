/*
 * Plays a fake death for an NPC. Entry marks an action in progress, moves the character to the
 * dodge layer, triggers the fake-die animation and sets AlreadyTriggerFakeDie on the character.
 * Exit restores the layer and goes idle.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class FakeDieState : State
    {
        private readonly NpcCharacter _character;
        private IFakeDieCharacter _fakeDieCharacter;
        /// <summary>
        /// Layer saved on entry and restored on exit.
        /// </summary>
        private int _originLayer;

        public FakeDieState(NpcCharacter character, IFakeDieCharacter fakeDieCharacter)
        {
            _character = character;
            _fakeDieCharacter = fakeDieCharacter;
        }

        public override void OnEnter()
        {
            CanTransition = true;
            _character.ActionProcessing = true;
            _originLayer = _character.gameObject.layer;
            _character.gameObject.layer = LayersConfig.Dodge;
            _character.Character.Animation.TriggerFakeDie();
            _fakeDieCharacter.AlreadyTriggerFakeDie = true;
        }

        public override void OnExit()
        {
            _character.gameObject.layer = _originLayer;
            _character.Character.Animation.TriggerIdle();
        }
    }
}
