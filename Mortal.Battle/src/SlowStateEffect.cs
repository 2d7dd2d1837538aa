/*
 * Slows a character's movement for a duration by setting a decrement on its speed multiplier. The
 * rate and duration are exposed through IDecrementEffect and IDurationEffect.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class SlowStateEffect : IStateEffect, IDecrementEffect, IDurationEffect
    {
        private readonly Character _character;

        public StateEffectType Type => StateEffectType.Slow;
        public bool IsFinished { get; set; }
        public float DecrementRate { get; private set; }
        public float Duration { get; private set; }

        private float _currentTime;

        public SlowStateEffect(Character character, float slowRate, float duration)
        {
            _character = character;
            Duration = duration;
            DecrementRate = slowRate;
            _currentTime = Time.time;
            IsFinished = false;
        }

        public void Tick()
        {
            float diffTime = Time.time - _currentTime;

            // Nothing happens while the character stands still, so the effect can only apply or
            // expire on a tick where the character is moving.
            if (_character.Movement.CurrentSpeed > 0)
            {
                if (diffTime <= Duration)
                {
                    // Only a stronger slow overwrites the current decrement; for example, a 0.3
                    // slow leaves an existing 0.5 in place.
                    if (DecrementRate > _character.Movement.SpeedMultiplier.Decrement)
                    {
                        _character.Movement.SpeedMultiplier.SetDecrement(DecrementRate);
                    }
                }
                else
                {
                    IsFinished = true;
                    _character.Movement.SpeedMultiplier.ResetDecrement();
                }
            }
        }

        public void Remove()
        {
        }
    }
}
