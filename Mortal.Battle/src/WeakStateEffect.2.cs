/*
 * Weakens a character for a duration. The constructor hands the speed part to AddSlowEffect with
 * the same duration, and each Tick inside the duration reapplies the attack and defence
 * decrements. The first Tick after it resets both and sets IsFinished.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class WeakStateEffect : IStateEffect
    {
        public StateEffectType Type => StateEffectType.Weak;
        public bool IsFinished { get; set; }

        private readonly Character _character;
        private float _duration;
        private float _attackRate;
        private float _defenceRate;
        private float _speedRate;
        private float _currentTime;

        public WeakStateEffect(Character character, float attackRate, float defenceRate, float speedRate, float duration)
        {
            _character = character;
            _duration = duration;
            _attackRate = attackRate;
            _defenceRate = defenceRate;
            _speedRate = speedRate;
            _currentTime = Time.time;
            IsFinished = false;
            _character.StateEffect.AddSlowEffect(_speedRate, duration);
        }

        public void Tick()
        {
            var diffTime = Time.time - _currentTime;
            if (diffTime <= _duration)
            {
                // Set on every Tick rather than once. For example, if the effect is created at
                // Time.time 10 with duration 3, the decrements hold through 13 and are reset on
                // the first tick after.
                _character.AttackMultiplier.SetDecrement(_attackRate);
                _character.DefenceMultiplier.SetDecrement(_defenceRate);
            }
            else
            {
                _character.AttackMultiplier.ResetDecrement();
                _character.DefenceMultiplier.ResetDecrement();
                IsFinished = true;
            }
        }

        public void Remove()
        {
        }
    }
}
