/*
 * Trap stats with an optional slow effect. The rate, from 0 to 1, and the duration can only be
 * edited while _triggerSlowEffect is checked, and they keep their stored values otherwise.
 */
using NaughtyAttributes;
using System;
using UnityEngine;

namespace Mortal.Battle
{
    [Serializable]
    public class TrapStat1 : TrapGeneralStat
    {
        [SerializeField, Label("觸發緩速效果"), AllowNesting] private bool _triggerSlowEffect;

        [SerializeField, Label("減速率"), EnableIf(nameof(_triggerSlowEffect)), MinValue(0), MaxValue(1), AllowNesting] private float _slowEffectRate;
        [SerializeField, Label("減速時間"), EnableIf(nameof(_triggerSlowEffect)), MinValue(0), AllowNesting] private float _slowDuration;

		public bool TriggerSlowEffect => _triggerSlowEffect;
        public float SlowEffectRate => _slowEffectRate;
        public float SlowDuration => _slowDuration;
    }
}
