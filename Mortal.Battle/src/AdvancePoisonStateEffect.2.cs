/*
 * Deals poison damage once per second, with a chance each second to kill outright instead. A roll
 * of Random.value at or below the die rate calls TakeMaxDamage and skips the normal hit.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class AdvancePoisonStateEffect : IStateEffect
    {
        public StateEffectType Type => StateEffectType.AdvancePoison;
        public bool IsFinished { get; set; }

        private readonly Character _character;
        private float _dieRate = 0.1f;
        private float _dealDamageTime = 1f;
        private int _damage = 10;
        private float _currentDealTime;

        public AdvancePoisonStateEffect(Character character, float damageRate, float dieRate)
        {
            _character = character;
            _dieRate = dieRate;
            // Damage is a share of maximum health, fixed at construction. For example, MaxHealth
            // 200 and damageRate 0.05 give 10 per hit.
            _damage = Mathf.RoundToInt(_character.Health.MaxHealth * damageRate);
            _currentDealTime = Time.time;
            IsFinished = false;
        }

        public void Tick()
        {
            DealDamage();
        }

        void DealDamage()
        {
            if (Time.time - _currentDealTime >= _dealDamageTime &&
                !IsFinished)
            {
                // The timer resets before the roll, so the next hit comes a full second later on
                // either branch.
                _currentDealTime = Time.time;

                if (Random.value <= _dieRate)
                {
                    _character.TakeMaxDamage(false);
                    return;
                }

                _character.TakeDamage(_damage, false);
            }
        }

        public void Remove()
        {
        }
    }
}
