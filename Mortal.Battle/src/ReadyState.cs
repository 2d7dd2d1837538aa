/*
 * Brings a character onto the field. Entry snaps it to OutsidePosition's x while keeping y and z,
 * moves it to layer 8 and starts running. After a 0.1 second wait, each update walks toward
 * ReadyPoint until within 0.1 units on the ground plane, then unlocks the state and stops running.
 * Exit makes the character targetable and restores its layer.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class ReadyState : State
    {
        private readonly Character _character;
        private static readonly int TransitionLayer = 8;
        private Transform _target;
        private float _initialTime;
        private int _originLayer;
        /// <summary>
        /// Delay after entry before movement starts.
        /// </summary>
        private float _waitSeconds = 0.1f;

        public ReadyState(Character character)
        {
            _character = character;
        }

        public override void OnEnter()
        {
            _target = _character.ReadyPoint;
            var currentPosition = _character.transform.position;
            var position = new Vector3(_character.OutsidePosition.x, currentPosition.y, currentPosition.z);
            // The x snap happens before the layer and timer are set, so the walk always begins
            // from the outside x.
            _character.transform.position = position;

            _initialTime = Time.time;
            _originLayer = _character.gameObject.layer;
            _character.gameObject.layer = TransitionLayer;
            _character.Animation.SetRunMultiplier(_character.Movement.CurrentSpeed);
            _character.Animation.SetRun(true);
        }

        public override void OnExit()
        {
            _character.Entity.CanTargeted = true;
            _character.gameObject.layer = _originLayer;
            _character.Animation.SetRun(false);
        }

        public override void OnUpdate()
        {
            // Strictly greater: entered at t=5, every update up to and including t=5.1 does
            // nothing.
            if (Time.time - _initialTime > _waitSeconds)
            {
                // Arrival only unlocks the state, and the machine's own ReachReadyPoint guard,
                // which uses ReachDistance and the level's ready flag, decides when to leave.
                if (_target.position.DistanceIgnoreUpAxis(_character.transform.position) <= 0.1f)
                {
                    CanTransition = true;
                    _character.Animation.SetRun(false);
                    return;
                }

                var direction = _target.position.DirectionIgnoreUpAxis(_character.transform.position);
                _character.Movement.Move(direction);
            }
        }
    }
}
