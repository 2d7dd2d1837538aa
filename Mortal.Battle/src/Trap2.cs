/*
 * Same forwarding as Trap1, but backed by TrapStatData2 and without the slow-effect members. Each
 * property reads the current entry on every access, and Level comes from the data asset.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class Trap2 : MonoBehaviour, ITrapGeneralStat, IWeaponDamageStat
    {
        [SerializeField]
        private TrapStatData2 _stat;

        /// <summary>
        /// Evaluated on each access, so no stats are cached here.
        /// </summary>
        private TrapStat2 CurrentStat => _stat.CurrentData;

        #region  ITrapGenearlStat

        public float TriggerRadius => CurrentStat.TriggerRadius;

        public float AttackRadius => CurrentStat.AttackRadius;

        public float LifeTime => CurrentStat.LifeTime;

        #endregion

        #region IWeaponDamageStat

        public int Damage => CurrentStat.Damage;

        public float CriticalRate => CurrentStat.CriticalHitRate;



        #endregion

        #region IWeaponEffectStat

        public int EffectCount => CurrentStat.EffectCount;

        public float EffectRate => CurrentStat.EffectRate;
        #endregion

        public int Level => _stat.Level;
    }
}
