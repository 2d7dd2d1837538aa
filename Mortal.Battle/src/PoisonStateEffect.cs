/*
 * Deals a fixed amount of poison damage to a character about once per second, until something
 * outside marks the effect finished.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class PoisonStateEffect : IStateEffect
    {

        private readonly Character _character;

        public StateEffectType Type => StateEffectType.Poison;
        public bool IsFinished { get; set; }
        private float _currentDealTime;


        private float _dealDamageTime = 1;
        private int _damage = 10;

        public PoisonStateEffect(Character character, float damageRate)
        {
            _character = character;
            // Fixed at creation as a share of max health; for example, MaxHealth 120 × 0.05 gives
            // 6 per hit.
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
                // Restarting from the current time means a long frame yields one hit, not several.
                _currentDealTime = Time.time;
                _character.TakeDamage(_damage);
            }
        }

        public void Remove()
        {

        }
    }
}
