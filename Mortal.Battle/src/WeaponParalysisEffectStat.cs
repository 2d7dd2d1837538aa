/*
 * Paralysis settings add a slow rate and a stiffness rate to the shared value and trigger rate.
 * The inspector limits each to 0–1.
 */
using NaughtyAttributes;
using System;
using System.ComponentModel.Design.Serialization;
using UnityEngine;

namespace Mortal.Battle
{
    [Serializable]
    public class WeaponParalysisEffectStat : WeaponEffectStat
    {
        [SerializeField]
        [LabelAttribute("減速率")]
        [MinValue(0)]
        [MaxValue(1)]
        [AllowNesting]
        private float _slowRate;

        [SerializeField]
        [LabelAttribute("硬直率")]
        [MinValue(0)]
        [MaxValue(1)]
        [AllowNesting]
        private float _stiffRate;

        public float SlowRate => _slowRate;

        public float StiffRate => _stiffRate;
    }
}
