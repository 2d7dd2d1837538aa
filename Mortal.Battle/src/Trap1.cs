/*
 * Exposes one trap's stats by forwarding every property to the current entry of its TrapStatData1,
 * so values follow whatever CurrentData returns at read time. TrapWeapon looks up the general,
 * damage and slow interfaces on the same object.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class Trap1 : MonoBehaviour, ITrapGeneralStat, IWeaponDamageStat, ISlowEffectStat
    {
        [SerializeField]
        private TrapStatData1 _stat;

        private TrapStat1 CurrentStat => _stat.CurrentData;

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

        #region ISlowEffectStat

        public bool IsTriggerSlow => CurrentStat.TriggerSlowEffect;

        public float SlowDuration => CurrentStat.SlowDuration;

        public float SlowEffectRate => CurrentStat.SlowEffectRate;

        #endregion

        /// <summary>
        /// Level comes from the data asset itself, not from the current entry.
        /// </summary>
        public int Level => _stat.Level;
    }
}
