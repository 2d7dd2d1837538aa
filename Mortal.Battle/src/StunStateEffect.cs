/*
 * Stuns a character for a given duration. The stun animation is triggered once with that length,
 * speed is held at zero each tick, and the first tick after the duration resets speed and finishes
 * the effect.
 */
using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// 暈眩.
    /// </summary>
    public class StunStateEffect : IStateEffect
    {

        private readonly Character _character;

        public StateEffectType Type => StateEffectType.Stun;
        public bool IsFinished { get; set; }
        private float _duration;
        private float _currentTime;
        private bool _isTrigger;

        public StunStateEffect(Character character, float duration)
        {
            _character = character;
            _duration = duration;
            _currentTime = Time.time;
            IsFinished = false;
        }

        public void Tick()
        {
            if (Time.time - _currentTime <= _duration)
            {
                if (!_isTrigger)
                {
                    _character.Animation.TriggerStun(_duration);
                    _isTrigger = true;
                }
                // Unlike the stiff effect, this does not set LoseControl, so the character is held
                // only through its speed.
                _character.Movement.SetSpeed(0);
                return;
            }

            IsFinished = true;
            _character.Movement.ResetSpeed();
        }

        public void Remove()
        {
        }
    }
}
