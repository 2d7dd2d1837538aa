/*
 * Player special attack. Entry marks an action in progress, moves the character to the dodge
 * layer, plays Attack4 with the second charge effect and locks transitions. Exit restores the
 * layer, unlocks and clears the special-attack flag read by the TriggerSpecialAttack1 guard.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class PlayerSpecialAttack1_State : State
    {
        private Character _character;
        private readonly PlayerCharacter _player;
        private int _originLayer;

        public PlayerSpecialAttack1_State(Character character, PlayerCharacter player)
        {
            _character = character;
            _player = player;
        }

        public override void OnEnter()
        {
            _player.ActionProcessing = true;
            _originLayer = _character.gameObject.layer;
            _character.gameObject.layer = LayersConfig.Dodge;
            _character.Animation.TriggerAttack4();
            _player.PlayCharge2_VFX();
            // Locked so the special attack is not cut short by ordinary guards.
            CanTransition = false;
        }

        public override void OnExit()
        {
            _character.gameObject.layer = _originLayer;
            CanTransition = true;
            _player.TriggerSpecialAttack1 = false;
        }
    }
}
