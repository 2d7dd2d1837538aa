/*
 * Applies a keyed stat buff from BuffData for a fixed duration and heals over time. The
 * constructor adds increment modifiers for attack, defence, speed and dodge, and Tick either ends
 * the effect after Duration or heals once per interval. Remove strips the same keyed modifiers.
 * Refresh restarts the duration clock without adding the modifiers again.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class BuffStateEffect : IStateEffect, IDurationEffect
    {
        private const float HEAL_INTERVAL = 1;

        private readonly Character _character;
        private readonly BuffData _data;

        /// <summary>
        /// The same key is used in Apply and Remove, so Remove targets exactly what Apply added for
        /// this buff.
        /// </summary>
        private readonly string _modifierKey;

        private float _startTime;
        private float _nextHealTime;


        public StateEffectType Type => StateEffectType.Buff;
        public bool IsFinished { get; set; }
        public float Duration => _data.Duration;

        public string Key => _data.Key;


        public Sprite Icon => _data.Icon;


        public BuffStateEffect(Character character, BuffData data)
        {
            _character = character;
            _data = data;
            _modifierKey = "Buff_" + data.Key;

            _startTime = Time.time;
            _nextHealTime = _startTime + HEAL_INTERVAL;
            IsFinished = false;

            Apply();
        }

        public void Refresh()
        {
            _startTime = Time.time;
            IsFinished = false;
            // _nextHealTime 保留上次的值，不重置，讓回血節奏延續
        }

        public void Tick()
        {
            // The check is strictly greater. With Duration 5 started at 10.0, a tick at 15.0 still
            // heals and the first tick after 15.0 finishes the effect; Tick never calls Remove
            // itself.
            if (Time.time - _startTime > Duration)
            {
                IsFinished = true;
                return;
            }

            Heal();
        }

        public void Remove()
        {
            _character.AttackMultiplier.RemoveIncrementModifier(_modifierKey);
            _character.DefenceMultiplier.RemoveIncrementModifier(_modifierKey);
            _character.Movement.SpeedMultiplier.RemoveIncrementModifier(_modifierKey);
            _character.DodgeMultiplier.RemoveIncrementModifier(_modifierKey);
        }

        private void Heal()
        {
            if (Time.time < _nextHealTime) return;

            // The schedule advances by one interval from the previous heal time, not from now, so
            // heals missed during a long frame fire on the following ticks. For example,
            // HealPerSecond 5, MaxHealth 300 and HealPctPerSecond 0.01 heal 5 + CeilToInt(3) = 8.
            _nextHealTime += HEAL_INTERVAL;
            int healAmount = _data.HealPerSecond + Mathf.CeilToInt(_character.Health.MaxHealth * _data.HealPctPerSecond);
            _character.RestoreHealth(healAmount);
        }

        private void Apply()
        {
            Apply(_character.AttackMultiplier, _data.Attack);
            Apply(_character.DefenceMultiplier, _data.Defence);
            Apply(_character.Movement.SpeedMultiplier, _data.Speed);
            Apply(_character.DodgeMultiplier, _data.Dodge);
        }

        private void Apply(CharacterStatMultiplier multiplier, float value)
        {
            // A stat whose value is approximately zero gets no modifier, but Remove still calls
            // RemoveIncrementModifier on all four multipliers.
            if (!Mathf.Approximately(value, 0))
            {
                multiplier.AddIncrementModifier(_modifierKey, value);
            }
        }
    }
}
