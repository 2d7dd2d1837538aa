/*
 * Pulls a character toward a fixed point for a set time. The constructor raises its speed
 * multiplier, and each Tick within the duration moves the character toward the target on the
 * horizontal plane and keeps LoseControl on. Once time runs out, Tick only sets IsFinished; the
 * speed, control and ActionProcessing flags are restored in Remove, so restoring them relies on
 * Remove being called.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class MagnetStateEffect : IStateEffect
    {
        public StateEffectType Type => StateEffectType.Magnet;
        public bool IsFinished { get; set; }

        private readonly Character _character;
        private float _duration;
        private float _currentTime;
        private Vector3 _target;
        private bool _isTrigger;

        public MagnetStateEffect(Character character, float duration, Vector3 target, float speedIncrement)
        {
            _target = target;
            _character = character;
            _duration = duration;
            _currentTime = Time.time;
            IsFinished = false;
            //強制加回速度，不讓Npc在被推的時候能正常移動
            character.Movement.SpeedMultiplier.SetIncrement(speedIncrement);
        }

        public void Tick()
        {
            var characterPosition = _character.transform.position;
            float distance = Vector3.Distance(_target, characterPosition);
            var dir = Vector3Extensions.DirectionIgnoreUpAxis(_target, characterPosition);
            if (Time.time - _currentTime <= _duration)
            {
                // The idle animation is triggered once, on the first tick, rather than every
                // frame.
                if (!_isTrigger)
                {
                    _character.Animation.TriggerIdle();
                    _isTrigger = true;
                }
                _character.Movement.Move(dir, true);
                _character.LoseControl = true;
            }
            else
            {
                IsFinished = true;
            }
        }

        public void Remove()
        {
            _character.Movement.SpeedMultiplier.ResetIncrement();
            _character.LoseControl = false;
            _character.ActionProcessing = false;
        }
    }
}
