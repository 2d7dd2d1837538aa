/*
 * Exposes the ball's current-level stats from a serialized stat asset through several weapon stat
 * interfaces, so the weapon on the same GameObject can read radius, damage, critical, effect and
 * area-damage values. Every property reads CurrentData again on each access instead of caching it.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class Ball1 : MonoBehaviour, IBallGeneralStat, IWeaponGeneralStat, IWeaponDamageStat, IWeaponEffectStat, IAreaDamageStat
    {
        [SerializeField] private BallStatData1 _statData;
        [SerializeField] private AreaEffectDamage _areaEffectPrefab;
        private BallStat1 CurrentStat => _statData.CurrentData;
        public float AttackRadius => CurrentStat.Radius;
        public int Level => _statData.Level;
        public int Damage => CurrentStat.Damage;
        public float CriticalRate => CurrentStat.CriticalHitRate;
        public int EffectCount => CurrentStat.EffectCount;
        public float EffectRate => CurrentStat.EffectRate;
        public bool IsTriggerAreaDamage => CurrentStat.TriggerAreaEffect;
        /// <summary>
        /// AreaDamageRadius returns the same Radius as AttackRadius, so the area damage covers the
        /// same circle as the direct hit.
        /// </summary>
        public float AreaDamageRadius => CurrentStat.Radius;
        public int AreaDamage => CurrentStat.AreaEffectDamage;
        public float AreaDamageDuration => CurrentStat.AreaEffectDuration;
        public AreaEffectDamage AreaDamageObject => _areaEffectPrefab;
    }
}
