/*
 * Defines inspector-editable stat blocks for ball-type weapons. An abstract base adds an attack
 * radius to the shared weapon stats, and three concrete variants each add their own optional
 * effects on top. The classes hold data only: values are set in the Unity inspector and read back
 * through read-only properties.
 */
using UnityEngine;
using NaughtyAttributes;
namespace Mortal.Battle
{
    [System.Serializable]
    public abstract class BallGeneralStat : WeaponGeneralStat
    {
        /// <summary>
        /// The NaughtyAttributes bounds clamp this to 0–10 in the inspector. AllowNesting lets
        /// those attributes work when this class is serialized as a field nested inside another
        /// object.
        /// </summary>
        [SerializeField]
        [Label("攻擊半徑")]
        [MinValue(0)]
        [MaxValue(10)]
        [AllowNesting]
        private float _radius;
        public float Radius => _radius;
    }

    [System.Serializable]
    public class BallStat1 : BallGeneralStat
    {
        [SerializeField]
        [Label("產生範圍效果")]
        [AllowNesting]
        private bool _triggerAreaEffect;
        public bool TriggerAreaEffect => _triggerAreaEffect;

        /// <summary>
        /// EnableIf only greys this field out in the inspector while _triggerAreaEffect is false.
        /// The stored value stays serialized and readable, so readers should check
        /// TriggerAreaEffect first.
        /// </summary>
        [SerializeField]
        [Label("範圍效果傷害")]
        [MinValue(0)]
        [EnableIf("_triggerAreaEffect")]
        [AllowNesting]
        private int _areaEffectDamage;
        public int AreaEffectDamage => _areaEffectDamage;

        [SerializeField]
        [Label("範圍效果時間")]
        [MinValue(0)]
        [EnableIf("_triggerAreaEffect")]
        [AllowNesting]
        private float _areaEffectDuration;
        public float AreaEffectDuration => _areaEffectDuration;
    }

    [System.Serializable]
    public class BallStat2 : BallGeneralStat
    {
        /// <summary>
        /// The inspector bounds this to the 0–1 range, so it reads as a probability.
        /// </summary>
        [SerializeField]
        [Label("一擊必殺率")]
        [MinValue(0)]
        [MaxValue(1)]
        [AllowNesting]
        private float _criticalDieRate;
        public float CriticalDieRate => _criticalDieRate;
    }

    [System.Serializable]
    public class BallStat3 : BallGeneralStat
    {
        [SerializeField]
        [Label("觸發濺射攻擊")]
        [AllowNesting]
        private bool _triggerExpandAttack;
        public bool TriggerExpandAttack => _triggerExpandAttack;

        /// <summary>
        /// Like the area-effect fields below, this is editable only while its toggle is on, but it
        /// keeps its value when the toggle is off.
        /// </summary>
        [SerializeField]
        [Label("濺射攻擊傷害")]
        [EnableIf("_triggerExpandAttack")]
        [MinValue(0)]
        [AllowNesting]
        private int _expandAttackDamage;
        public int ExpandAttackDamage => _expandAttackDamage;

        [SerializeField]
        [Label("濺射異常狀態發生率")]
        [EnableIf("_triggerExpandAttack")]
        [MinValue(0)]
        [MaxValue(1)]
        [AllowNesting]
        private float _expandEffectRate;
        public float ExpandEffectRate => _expandEffectRate;

        [SerializeField]
        [Label("觸發範圍效果")]
        [AllowNesting]
        private bool _triggerAreaEffect;
        public bool TriggerAreaEffect => _triggerAreaEffect;

        [SerializeField]
        [Label("範圍效果異常累積值")]
        [EnableIf("_triggerAreaEffect")]
        [MinValue(0)]
        [AllowNesting]
        private int _areaEffectValue;
        public int AreaEffectValue => _areaEffectValue;

        [SerializeField]
        [Label("範圍效果時間")]
        [EnableIf("_triggerAreaEffect")]
        [MinValue(0)]
        [AllowNesting]
        private float _areaEffectDuration;
        public float AreaEffectDuration => _areaEffectDuration;
    }
}
