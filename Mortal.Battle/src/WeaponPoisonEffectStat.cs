/*
 * Poison settings add three values to the shared accumulation value and trigger rate: a per-second
 * health damage rate, a multiplier on that rate, and an instant-death rate. The inspector limits
 * each to 0–1.
 */
using NaughtyAttributes;
using System;
using System.ComponentModel.Design.Serialization;
using UnityEngine;

namespace Mortal.Battle
{
    [Serializable]
    public class WeaponPoisonEffectStat : WeaponEffectStat
    {
        [SerializeField]
        [LabelAttribute("每秒血量傷害率")]
        [MinValue(0)]
        [MaxValue(1)]
        [AllowNesting]
        private float _damageRate;

        [SerializeField]
        [LabelAttribute("每秒血量傷害加成")]
        [MinValue(0)]
        [MaxValue(1)]
        [AllowNesting]
        private float _damageRateMultiplier;

        /// <summary>
        /// Like the other bounds here, the 0–1 limit comes from inspector attributes only, so
        /// values set from code are not clamped.
        /// </summary>
        [SerializeField]
        [LabelAttribute("立即死亡率")]
        [MinValue(0)]
        [MaxValue(1)]
        [AllowNesting]
        private float _dieRate;

        public float DamageRate => _damageRate;

        public float DamageRateMultiplier => _damageRateMultiplier;

        public float DieRate => _dieRate;
    }
}
