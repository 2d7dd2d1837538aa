/*
 * Slows a character for a duration by raising the shared speed decrement and keeping the strongest
 * slow. Each Tick while moving sets the decrement to DecrementRate only if that is larger; for
 * example, 0.5 replaces 0.3, but 0.2 leaves 0.3.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class SlowStateEffect : IStateEffect, IDecrementEffect, IDurationEffect
    {
        public StateEffectType Type => StateEffectType.Slow;
        public bool IsFinished { get; set; }
        public float DecrementRate { get; private set; }
        public float Duration { get; private set; }

        private readonly Character _character;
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
            var diffTime = Time.time - _currentTime;
            // The expiry check sits inside the moving check, so a character at zero speed neither
            // finishes nor has its decrement reset until it moves again.
            if (_character.Movement.CurrentSpeed > 0f)
            {
                if (diffTime <= Duration)
                {
                    if (DecrementRate > _character.Movement.SpeedMultiplier.Decrement)
                        _character.Movement.SpeedMultiplier.SetDecrement(DecrementRate);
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
