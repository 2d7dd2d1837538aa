/*
 * Player third attack: entry marks an action in progress, plays Attack3, opens transitions and
 * stops the charge and hunter-radius effects. Exit resets the controller's attack-3 press.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class PlayerHunterAttackState : State
    {
        private readonly Character _character;
        private PlayerCharacter _player;

        public PlayerHunterAttackState(Character character, PlayerCharacter player)
        {
            _character = character;
            _player = player;
        }

        public override void OnEnter()
        {
            // ActionProcessing makes FinishAction false, which blocks every Can* attack check
            // until the flag is cleared.
            _player.ActionProcessing = true;
            _character.Animation.TriggerAttack3();
            CanTransition = true;
            _player.StopChargeVFX();
            _player.StopHunterRadiusVFX();
        }

        public override void OnExit()
        {
            _player.Controller.SetPressAttack3(false);
        }
    }
}
