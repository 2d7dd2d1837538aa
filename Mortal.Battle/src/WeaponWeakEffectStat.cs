/*
 * Weakness settings add reductions to attack, defence and speed, each limited to 0–1 in the
 * inspector. They also add a duration, on top of the shared accumulation value and trigger rate.
 */
using NaughtyAttributes;
using System;
using System.ComponentModel.Design.Serialization;
using UnityEngine;

namespace Mortal.Battle
{
    [Serializable]
    public class WeaponWeakEffectStat : WeaponEffectStat
    {
        [SerializeField]
        [LabelAttribute("降低攻擊率")]
        [MinValue(0)]
        [MaxValue(1)]
        [AllowNesting]
        private float _attackRate;

        [SerializeField]
        [LabelAttribute("降低防禦率")]
        [MinValue(0)]
        [MaxValue(1)]
        [AllowNesting]
        private float _defenceRate;

        [SerializeField]
        [LabelAttribute("降低速度率")]
        [MinValue(0)]
        [MaxValue(1)]
        [AllowNesting]
        private float _speedRate;

        /// <summary>
        /// Unlike the three rates above, duration has only a lower bound of 0 and no upper limit.
        /// </summary>
        [SerializeField]
        [LabelAttribute("持續時間")]
        [MinValue(0)]
        [AllowNesting]
        private float _duration;

        public float AttackRate => _attackRate;

        public float DefenceRate => _defenceRate;

        public float SpeedRate => _speedRate;

        public float Duration => _duration;
    }
}
