/*
 * Defines inspector-editable stat blocks for traps. The abstract base adds a trigger radius, an
 * attack radius and a lifetime to the shared weapon stats, and the concrete variants extend it.
 * The classes hold data only, exposed through read-only properties.
 */
using UnityEngine;
using NaughtyAttributes;

namespace Mortal.Battle
{
    [System.Serializable]
    public abstract class TrapGeneralStat : WeaponGeneralStat
    {
        /// <summary>
        /// The inspector bounds both radii to 0–10 independently, so the trigger radius may be
        /// larger or smaller than the attack radius.
        /// </summary>
        [SerializeField]
        [Label("觸發半徑")]
        [MinValue(0)]
        [MaxValue(10)]
        [AllowNesting]
        private float _triggerRadius;
        public float TriggerRadius => _triggerRadius;
        

        [SerializeField]
        [Label("攻擊半徑")]
        [MinValue(0)]
        [MaxValue(10)]
        [AllowNesting]
        private float _attackRadius;
        public float AttackRadius => _attackRadius;

        [SerializeField]
        [Label("生存時間")]
        [MinValue(0)]
        [AllowNesting]
        private float _lifeTime;
        public float LifeTime => _lifeTime;
    }

    [System.Serializable]
    public class TrapStat1 : TrapGeneralStat
    {
        [SerializeField]
        [Label("觸發緩速效果")]
        [AllowNesting]
        private bool _triggerSlowEffect;
        public bool TriggerSlowEffect => _triggerSlowEffect;

        /// <summary>
        /// The inspector bounds this to 0–1. Like the duration below, it is editable only while the
        /// slow toggle is on.
        /// </summary>
        [SerializeField]
        [Label("減速率")]
        [EnableIf("_triggerSlowEffect")]
        [MinValue(0)]
        [MaxValue(1)]
        [AllowNesting]
        private float _slowEffectRate;
        public float SlowEffectRate => _slowEffectRate;


        [SerializeField]
        [Label("減速時間")]
        [EnableIf("_triggerSlowEffect")]
        [MinValue(0)]
        [AllowNesting]
        private float _slowDuration;
        public float SlowDuration => _slowDuration;
    }

    /// <summary>
    /// This class adds no fields, so its stats are exactly those of the base trap.
    /// </summary>
    [System.Serializable]
    public class TrapStat2 : TrapGeneralStat
    {
    }
}
