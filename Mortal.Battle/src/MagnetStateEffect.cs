/*
 * Pulls a character toward a fixed world point for a set time. The constructor raises the movement
 * speed increment. Each Tick within the duration moves the character horizontally toward the
 * target and keeps LoseControl set. Remove restores speed, control and ActionProcessing, and lets
 * the character's state machine transition again.
 */
using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// 吸向效果.
    /// </summary>
    public class MagnetStateEffect : IStateEffect
    {
        private readonly Character _character;
        private readonly CharacterStateMachine _stateMachine;

        public StateEffectType Type => StateEffectType.Magnet;
        public bool IsFinished { get; set; }


        private float _duration;
        private float _currentTime;
        private Vector3 _target;

        private bool _isTrigger;

        /// <param name="duration">持續時間.</param>
        /// <param name="target">目標.</param>
        public MagnetStateEffect(Character character, float duration, Vector3 target, float speedIncrement)
        {
            _target = target;
            _character = character;
            // This may be null when the character has no CharacterStateMachine component, which
            // Remove checks for.
            _stateMachine = character.GetComponent<CharacterStateMachine>();
            _duration = duration;
            _currentTime = Time.time;
            IsFinished = false;

            character.Movement.SpeedMultiplier.SetIncrement(speedIncrement);
        }

        public void Tick()
        {
            Vector3 characterPos = _character.transform.position;
            float distance = Vector3.Distance(_target, characterPos);
            // The direction ignores the up axis, so the pull is horizontal only.
            Vector3 moveDir = Vector3Extensions.DirectionIgnoreUpAxis(_target, characterPos);

            // The bound is inclusive, so a tick exactly at start + duration still pulls. The first
            // later tick only marks the effect finished and leaves cleanup to Remove.
            if (Time.time - _currentTime <= _duration)
            {
                // Idle is triggered only once, on the first pulling tick.
                if (!_isTrigger)
                {
                    _character.Animation.TriggerIdle();
                    _isTrigger = true;
                }

                _character.Movement.Move(moveDir, true);
                _character.LoseControl = true;
                return;
            }

            IsFinished = true;
        }

        public void Remove()
        {
            _character.Movement.SpeedMultiplier.ResetIncrement();

            _character.LoseControl = false;
            _character.ActionProcessing = false;
            if (_stateMachine != null)
            {
                // Releases any state that locked CanTransition while the character was being
                // pulled.
                _stateMachine.CanTransition(true);
            }
        }
    }
}
