/*
 * Player shield. Entry marks an action in progress, moves the character to the dodge layer, plays
 * the shield animation and locks transitions. Exit restores the layer, unlocks and clears the
 * shield flag read by the TriggerShield guard.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class PlayerShield_State : State
    {
        private Character _character;
        private readonly PlayerCharacter _player;
        private int _originLayer;

        public PlayerShield_State(Character character, PlayerCharacter player)
        {
            _character = character;
            _player = player;
        }

        public override void OnEnter()
        {
            _player.ActionProcessing = true;
            _originLayer = _character.gameObject.layer;
            _character.gameObject.layer = LayersConfig.Dodge;
            _character.Animation.TriggerShield();
            // Locked here, so only a guard that unlocks the state or other code can end the shield
            // early.
            CanTransition = false;
        }

        public override void OnExit()
        {
            _character.gameObject.layer = _originLayer;
            CanTransition = true;
            _player.TriggerShield = false;
        }
    }
}
