/*
 * Free movement for the player. Each update, unless the game is paused, speed is zero or less or
 * the character has lost control, it reads move input and records any non-zero input as the facing
 * direction. It then moves and keeps the run animation on while there is input.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class PlayerNormalState : State
    {
        private Character _character;
        private readonly PlayerCharacter _player;
        private Vector3 _moveDirection = Vector3.zero;

        public PlayerNormalState(Character character, PlayerCharacter player)
        {
            _character = character;
            _player = player;
        }

        public override void OnEnter()
        {
            CanTransition = true;
        }

        public override void OnUpdate()
        {
            // When any gate fails, the run animation is left as it was, so a pause mid-run keeps
            // the run pose.
            if (!GameLevelManager.Instance.IsPause && _character.Movement.CurrentSpeed > 0 && !_character.LoseControl)
            {
                _moveDirection = _player.Controller.GetMoveInput();
                // Zero input leaves CurrentDirection unchanged, so facing holds when input stops.
                if (_moveDirection != Vector3.zero)
                {
                    _player.CurrentDirection = _moveDirection;
                }
                _character.Movement.Move(_moveDirection);

                _character.Animation.SetRunMultiplier(_character.Movement.CurrentSpeed);
                _character.Animation.SetRun(_moveDirection != Vector3.zero);
            }
        }
    }
}
