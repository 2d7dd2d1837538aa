/*
 * Poison: every second the character takes a fixed hit worked out at construction from its maximum
 * health. For example, MaxHealth 150 and damageRate 0.1 give 15 per second.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class PoisonStateEffect : IStateEffect
    {
        public StateEffectType Type => StateEffectType.Poison;
        public bool IsFinished { get; set; }

        private readonly Character _character;
        private float _dealDamageTime = 1f;
        private int _damage = 10;
        private float _currentDealTime;

        public PoisonStateEffect(Character character, float damageRate)
        {
            _character = character;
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
                // The first hit lands one second after construction, and Tick never sets
                // IsFinished, so hits continue until the effect is finished from outside.
                _currentDealTime = Time.time;
                _character.TakeDamage(_damage, false);
            }
        }

        public void Remove()
        {
        }
    }
}
