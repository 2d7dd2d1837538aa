/*
 * Adds trap-family fields to the shared weapon stats: a trigger radius and an attack radius, both
 * clamped from 0 to 10 in the inspector, and a non-negative lifetime in seconds. The two radii are
 * edited and read separately, so a trap's trigger distance and hit distance can differ.
 */
using NaughtyAttributes;
using System;
using UnityEngine;

namespace Mortal.Battle
{    
    /// <summary>陷阱類型武器的通用數值</summary>
    [Serializable]
    public abstract class TrapGeneralStat : WeaponGeneralStat
    {
        [SerializeField, Label("觸發半徑"), MinValue(0), MaxValue(10), AllowNesting] 
        private float _triggerRadius;

        [SerializeField, Label("攻擊半徑"), MinValue(0), MaxValue(10), AllowNesting]
        private float _attackRadius;

        [SerializeField, Label("生存時間"), MinValue(0), AllowNesting]
        private float _lifeTime;

        /// <summary>觸發半徑</summary>
        public float TriggerRadius => _triggerRadius;

        /// <summary>攻擊範圍</summary>
        public float AttackRadius => _attackRadius;

        /// <summary>生存時間(秒)</summary>
        public float LifeTime => _lifeTime;
    }
}
