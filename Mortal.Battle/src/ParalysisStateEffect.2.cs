/*
 * Paralysis is a slow applied at once and renewed every second, plus a chance each second of a
 * brief stiff. The constructor calls AddSlowEffect for one second; each later Tick that finds a
 * second gone rolls Random.value against the stiff rate for a 0.15 s stiff, then renews the
 * one-second slow.
 */
using UnityEngine;

namespace Mortal.Battle
{
    //異常效果：麻痺
    public class ParalysisStateEffect : IStateEffect
    {
        public StateEffectType Type => StateEffectType.Paralysis;
        public bool IsFinished { get; set; }

        private readonly Character _character;
        private float _currentDealTime;
        private float _dealTime = 1f;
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

        void DealEffect()
        {
            var diffTime = Time.time - _currentDealTime;
            // Tick never sets IsFinished, so the renewals continue until the effect is finished
            // from outside. For example, stiffRate 0.5 gives a stiff on about half of the seconds.
            if (!IsFinished &&
                diffTime >= _dealTime)
            {
                _currentDealTime = Time.time;

                //依機率發生僵直效果
                if (Random.value <= _stiffRate)
                {
                    _character.StateEffect.AddStiffEffect(0.15f);
                }

                _character.StateEffect.AddSlowEffect(_slowRate, _dealTime);
            }
        }


        public void Remove()
        {
        }
    }
}
