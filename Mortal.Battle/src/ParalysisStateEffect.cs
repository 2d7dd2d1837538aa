/*
 * Paralyzes a character by keeping it slowed and rolling for brief stiffness. The constructor
 * applies a one-second slow. Once a second has passed, each Tick may add a stiff effect with
 * probability stiffRate and then reapplies the one-second slow, so the slow stays continuous while
 * this effect lives.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class ParalysisStateEffect : IStateEffect
    {

        private readonly Character _character;

        public StateEffectType Type => StateEffectType.Paralysis;
        public bool IsFinished { get; set; }
        private float _currentDealTime;


        private float _dealTime = 1;
        private float _slowRate = 0.8f;
        private float _stiffRate = 0.5f;

        public ParalysisStateEffect(Character character, float slowRate, float stiffRate)
        {
            _character = character;
            _slowRate = slowRate;
            _stiffRate = stiffRate;
            _currentDealTime = Time.time;
            IsFinished = false;
            _character.StateEffect.AddSlowEffect(_slowRate, _dealTime);
        }

        public void Tick()
        {
            DealEffect();
        }

        private void DealEffect()
        {
            float diffTime = Time.time - _currentDealTime;

            if (!IsFinished && diffTime >= _dealTime)
            {
                _currentDealTime = Time.time;

                // For example, a stiffRate of 0.5 adds a stiff effect on roughly half of the
                // once-per-second checks.
                if (Random.value <= _stiffRate)
                {
                    _character.StateEffect.AddStiffEffect();
                }

                _character.StateEffect.AddSlowEffect(_slowRate, _dealTime);
            }
        }

        public void Remove()
        {

        }
    }
}
