/*
 * Player block. Entry marks an action in progress, moves the character to the dodge layer, plays
 * the block animation and locks transitions. Exit restores the layer, unlocks and clears the
 * player's block flag, which the TriggerBlock guard reads.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class PlayerBlock_State : State
    {
        private Character _character;
        private readonly PlayerCharacter _player;
        private int _originLayer;

        public PlayerBlock_State(Character character, PlayerCharacter player)
        {
            _character = character;
            _player = player;
        }

        public override void OnEnter()
        {
            _player.ActionProcessing = true;
            _originLayer = _character.gameObject.layer;
            _character.gameObject.layer = LayersConfig.Dodge;
            _character.Animation.TriggerBlock();
            // Locked here, so only a guard that unlocks the state, such as NoHealth, or other code
            // can end the block early.
            CanTransition = false;
        }

        public override void OnExit()
        {
            _character.gameObject.layer = _originLayer;
            CanTransition = true;
            _player.TriggerBlock = false;
        }
    }
}
