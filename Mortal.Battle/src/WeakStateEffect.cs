/*
 * Weakens a character for a duration. The constructor adds a slow effect of the same length, and
 * each tick within the duration sets attack and defence decrements. The first tick after the
 * duration resets those decrements before finishing.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class WeakStateEffect : IStateEffect
    {

        private readonly Character _character;

        public StateEffectType Type => StateEffectType.Weak;
        public bool IsFinished { get; set; }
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

            // Speed is reduced through a separate slow effect with the same duration, so this
            // class never changes movement directly.
            _character.StateEffect.AddSlowEffect(_speedRate, duration);
        }

        public void Tick()
        {
            if (Time.time - _currentTime <= _duration)
            {
                // The decrements are applied again every tick, so they are restored if something
                // else resets them during the effect.
                _character.AttackMultiplier.SetDecrement(_attackRate);
                _character.DefenceMultiplier.SetDecrement(_defenceRate);
                return;
            }

            _character.AttackMultiplier.ResetDecrement();
            _character.DefenceMultiplier.ResetDecrement();
            IsFinished = true;
        }

        public void Remove()
        {
        }
    }
}
