/*
 * Player dash. Entry sets the dash flag, adds speed, takes the prepared dash direction, moves the
 * player to the dodge layer, plays the dash animation for MaxDashSeconds and plays the dash sound.
 * Each unpaused update moves along that direction. Exit clears the flag, speed and layer and
 * resets the controller's dodge press.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class PlayerDashState : State
    {
        private Character _character;
        private readonly PlayerCharacter _player;
        private int _originLayer;
        private Vector3 _direction = Vector3.zero;
        private float _currentTime;

        public PlayerDashState(Character character, PlayerCharacter player)
        {
            _character = character;
            _player = player;
        }

        public override void OnEnter()
        {
            // While IsDash is set, CanDash returns false, so a second dash cannot start until this
            // one exits.
            _player.IsDash = true;
            _player.ActionProcessing = true;
            _currentTime = Time.time;
            _character.Movement.SpeedMultiplier.SetIncrement(0.5f);
            // Filled by CanDash from move input, or +x when there is none.
            _direction = _player.DashDirection;
            _originLayer = _player.gameObject.layer;
            _player.gameObject.layer = LayersConfig.Dodge;
            _character.Animation.TriggerDash(_player.MaxDashSeconds);

            Mortal.Core.SoundManager.Instance.PlaySound(_player.DashSound.Key);
            CanTransition = true;
        }

        public override void OnExit()
        {
            _player.IsDash = false;
            _character.Movement.SpeedMultiplier.ResetIncrement();
            _player.gameObject.layer = _originLayer;
            _player.Controller.SetPressDodge(false);
        }

        public override void OnUpdate()
        {
            // While paused the player holds still, but the state and its layer stay as they are.
            if (!GameLevelManager.Instance.IsPause)
            {
                _character.Movement.Move(_direction);
            }
        }
    }
}
