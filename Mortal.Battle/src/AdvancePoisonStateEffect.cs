/*
 * Deals periodic poison damage with a chance to kill outright. About once per second, each hit
 * either calls TakeMaxDamage with probability dieRate or deals a fixed damage amount worked out at
 * creation.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class AdvancePoisonStateEffect : IStateEffect
    {

        private readonly Character _character;

        public StateEffectType Type => StateEffectType.AdvancePoison;
        public bool IsFinished { get; set; }
        private float _currentDealTime;


        private float _dieRate = 0.1f;
        private float _dealDamageTime = 1;
        private int _damage = 10;

        public AdvancePoisonStateEffect(Character character, float damageRate, float dieRate)
        {
            _character = character;
            _dieRate = dieRate;
            // Damage is fixed at creation as a share of max health. For example, MaxHealth 250 and
            // damageRate 0.04 give RoundToInt(10) = 10 per hit, and a later change to max health
            // does not alter it.
            _damage = Mathf.RoundToInt(_character.Health.MaxHealth * damageRate);
            _currentDealTime = Time.time;
            IsFinished = false;
        }

        public void Tick()
        {
            DealDamage();
        }

        private void DealDamage()
        {
            if (Time.time - _currentDealTime >= _dealDamageTime && !IsFinished)
            {
                // Restarting from the current time, rather than adding the interval, means a long
                // frame yields one hit instead of catch-up hits.
                _currentDealTime = Time.time;

                // Random.value lies in [0,1], so a dieRate of 0.1 kills on about one hit in ten.
                if (Random.value <= _dieRate)
                {
                    _character.TakeMaxDamage();
                }
                else
                {
                    _character.TakeDamage(_damage);
                }
            }
        }

        public void Remove()
        {

        }
    }
}
