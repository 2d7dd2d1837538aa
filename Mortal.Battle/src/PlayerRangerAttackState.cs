/*
 * Player second attack: entry marks an action in progress, plays Attack2 and opens transitions,
 * and exit resets the controller's attack-2 press.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class PlayerRangerAttackState : State
    {
        private readonly Character _character;
        private PlayerCharacter _player;

        public PlayerRangerAttackState(Character character, PlayerCharacter player)
        {
            _character = character;
            _player = player;
        }

        public override void OnEnter()
        {
            // Keeps FinishAction false, so no other attack check passes while the flag stays set.
            _player.ActionProcessing = true;
            _character.Animation.TriggerAttack2();
            CanTransition = true;
        }

        public override void OnExit()
        {
            _player.Controller.SetPressAttack2(false);
        }
    }
}
