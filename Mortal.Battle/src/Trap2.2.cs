/*
 * Presents a TrapStatData2 asset through the general trap and weapon damage stat interfaces. Each
 * property re-reads the asset's CurrentData on every access, and Level comes from the asset
 * itself. Unlike Trap1, it has no slow effect values.
 */
using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// Trap2
    /// </summary>
    public class Trap2: MonoBehaviour,ITrapGeneralStat,IWeaponDamageStat
    {
        #region Property
        
        /// <summary>
        /// Properties read through this getter with no caching, so an unassigned asset fails on the
        /// first stat read.
        /// </summary>
        private TrapStat2 CurrentStat => _stat.CurrentData;
        
        public float TriggerRadius  => CurrentStat.TriggerRadius;

        public float AttackRadius  => CurrentStat.AttackRadius;

        public float LifeTime  => CurrentStat.LifeTime;
        
        public int Damage => CurrentStat.Damage;

        public float CriticalRate  => CurrentStat.CriticalHitRate;

        public int EffectCount  => CurrentStat.EffectCount;

        public float EffectRate  => CurrentStat.EffectRate;

        public int Level => _stat.Level;

        #endregion
        
        #region Serialize Field

        [SerializeField]
        private TrapStatData2 _stat;

        #endregion
    }
}
