/*
 * Presents a TrapStatData1 asset through the general trap, weapon damage and slow effect stat
 * interfaces. Every property re-reads the asset's CurrentData on each access instead of caching
 * it, so callers always get whatever entry the asset currently returns. Level is read from the
 * asset itself rather than from that entry.
 */
using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// Trap1
    /// </summary>
    public class Trap1: MonoBehaviour,ITrapGeneralStat,IWeaponDamageStat,ISlowEffectStat
    {
        #region Property

        /// <summary>
        /// Each public property goes through this getter, so the asset must be assigned before any
        /// stat is read.
        /// </summary>
        private TrapStat1 CurrentStat => _stat.CurrentData;
        
        public float TriggerRadius  => CurrentStat.TriggerRadius;

        public float AttackRadius  => CurrentStat.AttackRadius;

        public float LifeTime  => CurrentStat.LifeTime;
        
        public int Damage => CurrentStat.Damage;

        public float CriticalRate  => CurrentStat.CriticalHitRate;

        public int EffectCount  => CurrentStat.EffectCount;

        public float EffectRate  => CurrentStat.EffectRate;

        public bool IsTriggerSlow  => CurrentStat.TriggerSlowEffect;

        public float SlowDuration  => CurrentStat.SlowDuration;

        public float SlowEffectRate  => CurrentStat.SlowEffectRate;

        /// <summary>
        /// Level is taken from the data asset, while the other values come from its current entry.
        /// </summary>
        public int Level => _stat.Level;

        #endregion
        
        #region Serialize Field

        [SerializeField]
        private TrapStatData1 _stat;

        #endregion
    }
}
