/*
 * Holds the stats shared by every weapon stat block: damage, status-effect rate, critical-hit rate
 * and the number of status effects to apply, all set in the inspector.
 */
using UnityEngine;
using NaughtyAttributes;
namespace Mortal.Battle
{
    [System.Serializable]
    public abstract class WeaponGeneralStat
    {
        [SerializeField]
        [Label("傷害")]
        [MinValue(0)]
        [AllowNesting]
        private int _damage;
        public int Damage => _damage;

        /// <summary>
        /// This rate and the critical-hit rate are bounded to 0–1, while damage and effect count
        /// have only a minimum of 0.
        /// </summary>
        [SerializeField]
        [Label("異常屬性率")]
        [MinValue(0)]
        [MaxValue(1)]
        [AllowNesting]
        private float _effectRate;
        public float EffectRate => _effectRate;


        [SerializeField]
        [Label("爆擊率")]
        [MinValue(0)]
        [MaxValue(1)]
        [AllowNesting]
        private float _criticalHitRate;
        public float CriticalHitRate => _criticalHitRate;

        
        [SerializeField]
        [Label("附加異常狀態數量")]
        [MinValue(0)]
        [AllowNesting]
        private int _effectCount;
        public int EffectCount => _effectCount;

    }
}
