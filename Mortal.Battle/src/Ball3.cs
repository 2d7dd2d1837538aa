/*
 * Exposes the current ball stats through the weapon interfaces, plus an expanding ring attack and
 * an area effect that applies a state. All values except the prefab reference are read from
 * CurrentData on access.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class Ball3 : MonoBehaviour, IBallGeneralStat, IWeaponGeneralStat, IWeaponDamageStat, IWeaponEffectStat, IExpendEffectStat, IAreaEffectDamageStat
    {
        [SerializeField] private BallStatData3 _statData;
        [SerializeField] private AreaEffectState _areaEffectPrefab;
        private BallStat3 CurrentStat => _statData.CurrentData;
        public float AttackRadius => CurrentStat.Radius;
        public int Level => _statData.Level;
        public int Damage => CurrentStat.Damage;
        public float CriticalRate => CurrentStat.CriticalHitRate;
        public int EffectCount => CurrentStat.EffectCount;
        public float EffectRate => CurrentStat.EffectRate;
        public bool IsTriggerExpendEffect => CurrentStat.TriggerExpandAttack;
        /// <summary>
        /// The outer radius is always one unit beyond the inner one. With Radius 2, the ring spans
        /// 2 to 3.
        /// </summary>
        public float ExpendOuterRadius => CurrentStat.Radius + 1f;
        public float ExpandInnerRadius => CurrentStat.Radius;
        public int ExpandDamage => CurrentStat.ExpandAttackDamage;
        public float ExpandEffectRate => CurrentStat.ExpandEffectRate;
        public bool IsTriggerAreaEffectDamage => CurrentStat.TriggerAreaEffect;
        /// <summary>
        /// The area effect radius reuses Radius, the same value as AttackRadius and
        /// ExpandInnerRadius.
        /// </summary>
        public float AreaEffectDamageRadius => CurrentStat.Radius;
        public int AreaEffectDamage => CurrentStat.AreaEffectValue;
        public float AreaEffectDamageDuration => CurrentStat.AreaEffectDuration;
        public AreaEffectState AreaEffectObject => _areaEffectPrefab;
    }
}
