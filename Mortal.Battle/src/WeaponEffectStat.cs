/*
 * Serializable base for status-effect settings. It holds an accumulation value with a minimum of 0
 * and a trigger rate in 0–1. These bounds come from inspector attributes only.
 */
using NaughtyAttributes;
using System;
using System.ComponentModel.Design.Serialization;
using UnityEngine;

namespace Mortal.Battle
{
    [Serializable]
    public abstract class WeaponEffectStat
    {
        [SerializeField]
        [LabelAttribute("累積值")]
        [MinValue(0)]
        [AllowNesting]
        private int _value;

        [SerializeField]
        [LabelAttribute("觸發機率")]
        [MinValue(0)]
        [MaxValue(1)]
        [AllowNesting]
        private float _triggerRate;

        public int Value => _value;

        public float TriggerRate => _triggerRate;
    }
}
