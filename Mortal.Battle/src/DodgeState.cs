/*
 * Dashes an NPC sideways. Entry locks transitions, switches to the dodge layer, adds speed, plays
 * the dash animation for MaxDodgeTime and picks left or right from the target. Each update moves
 * that way until the machine leaves, and exit restores the layer and speed.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class DodgeState : State
    {
        private NpcCharacter _character;
        private int _originLayer;
        /// <summary>
        /// Not reset on entry, so entering without a target reuses the previous dash direction, and
        /// the value is zero only before the first dash with a target.
        /// </summary>
        private Vector3 _direction = Vector3.zero;

        public DodgeState(NpcCharacter character)
        {
            _character = character;
        }

        public override void OnEnter()
        {
            CanTransition = false;
            _character.ActionProcessing = true;
            _originLayer = _character.gameObject.layer;
            _character.gameObject.layer = LayersConfig.Dodge;
            _character.Character.Movement.SpeedMultiplier.SetIncrement(0.4f);
            _character.Character.Animation.TriggerDash(_character.MaxDodgeTime);

            // calculate dash direction
            if (_character.CurrentTarget != null)
            {
                var direction = _character.CurrentTarget.position.DirectionIgnoreUpAxis(_character.transform.position);
                // Only the sign of x counts: any positive x gives right, whether 0.2 or 5, and
                // zero or negative gives left.
                _direction = direction.x > 0 ? Vector3.right : Vector3.left;
            }
        }

        public override void OnExit()
        {
            _character.gameObject.layer = _originLayer;
            _character.Character.Movement.SpeedMultiplier.ResetIncrement();
        }

        public override void OnUpdate()
        {
            _character.Character.Movement.Move(_direction);
        }
    }
}
