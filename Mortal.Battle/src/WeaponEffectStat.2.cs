/*
 * Defines serializable data for a weapon's status effects. An abstract base holds the shared
 * integer value and trigger probability, and three subclasses add the parameters for paralysis,
 * poison and weakness. The classes only store values edited in the inspector and expose them as
 * read-only properties, with no logic of their own. MinValue and MaxValue limit only inspector
 * edits, and AllowNesting lets those NaughtyAttributes attributes work when these objects are
 * nested inside a component.
 */
using System;
using UnityEngine;
using NaughtyAttributes;
using Mortal.Core;

namespace Mortal.Battle
{
    /// <summary>
    /// 武器異常狀態數值資料
    /// </summary>
    [Serializable]
    public abstract class WeaponEffectStat
    {
        #region Property

        /// <summary>
        /// 異常狀態干擾程度
        /// </summary>
        public int Value => _value;

        /// <summary>
        /// 觸發機率
        /// </summary>
        public float TriggerRate => _triggerRate;

        #endregion
        
        #region Serialize Field

        /// <summary>
        /// Values must be whole numbers of zero or more when edited in the inspector.
        /// </summary>
        [SerializeField]
        [Label("累積值")]
        [MinValue(0)]
        [AllowNesting]
        private int _value;

        /// <summary>
        /// This is a probability from 0 to 1 in the inspector; for example, 0.25 means one chance
        /// in four.
        /// </summary>
        [SerializeField]
        [Label("觸發機率")]
        [MinValue(0)]
        [MaxValue(1f)]
        [AllowNesting]
        private float _triggerRate;

        #endregion
    }
    
    /// <summary>
    /// 武器麻痺異常狀態數值資料
    /// </summary>
    [Serializable]
    public class WeaponParalysisEffectStat : WeaponEffectStat
    {
        #region Property
        
        /// <summary>
        /// 減速率
        /// </summary>
        public float SlowRate => _slowRate; 

        /// <summary>
        /// 硬直率
        /// </summary>
        public float StiffRate => _stiffRate;

        #endregion

        #region Serialize Field

        /// <summary>
        /// This fraction is limited to 0 to 1 in the inspector.
        /// </summary>
        [SerializeField]
        [Label("減速率")]
        [MinValue(0)]
        [MaxValue(1f)]
        [AllowNesting]
        private float _slowRate;
        
        /// <summary>
        /// This fraction is limited to 0 to 1 in the inspector, separately from the slow rate.
        /// </summary>
        [SerializeField]
        [Label("硬直率")]
        [MinValue(0)]
        [MaxValue(1f)]
        [AllowNesting]
        private float _stiffRate;

        #endregion
    }
    
    /// <summary>
    /// 武器毒異常狀態數值
    /// </summary>
    [Serializable]
    public class WeaponPoisonEffectStat : WeaponEffectStat
    {
        #region Property
        
        /// <summary>
        /// 每秒血量傷害率
        /// </summary>
        public float DamageRate => _damageRate;
        
        /// <summary>
        /// 每秒血量傷害加成
        /// </summary>
        public float DamageRateMultiplier => _damageRateMultiplier;
        
        /// <summary>
        /// 立即死亡率
        /// </summary>
        public float DieRate => _dieRate;

        #endregion

        #region Serialize Field

        /// <summary>
        /// This per-second fraction is limited to 0 to 1 in the inspector.
        /// </summary>
        [SerializeField]
        [Label("每秒血量傷害率")]
        [MinValue(0)]
        [MaxValue(1f)]
        [AllowNesting]
        private float _damageRate;
        
        /// <summary>
        /// This multiplier is also limited to 0 to 1 in the inspector.
        /// </summary>
        [SerializeField]
        [Label("每秒血量傷害加成")]
        [MinValue(0)]
        [MaxValue(1f)]
        [AllowNesting]
        private float _damageRateMultiplier;
        
        /// <summary>
        /// This is a probability from 0 to 1, for example 0.1 for one chance in ten.
        /// </summary>
        [SerializeField]
        [Label("立即死亡率")]
        [MinValue(0)]
        [MaxValue(1f)]
        [AllowNesting]
        private float _dieRate;

        #endregion
    }
    
   /// <summary>
   /// 武器虛弱異常狀態數值
   /// </summary>
    [Serializable]
    public class WeaponWeakEffectStat : WeaponEffectStat
    {
        #region Property
        
        /// <summary>
        /// 降低攻擊率
        /// </summary>
        public float AttackRate => _attackRate;

        /// <summary>
        /// 降低防禦率
        /// </summary>
        public float DefenceRate => _defenceRate;
        
        /// <summary>
        /// 降低速度率
        /// </summary>
        public float SpeedRate => _speedRate;
        
        /// <summary>
        /// 持續時間
        /// </summary>
        public float Duration => _duration;

        #endregion

        #region Serialize Field

        /// <summary>
        /// Each reduction below is a fraction limited to 0 to 1 in the inspector.
        /// </summary>
        [SerializeField]
        [Label("降低攻擊率")]
        [MinValue(0)]
        [MaxValue(1f)]
        [AllowNesting]
        private float _attackRate;
        
        [SerializeField]
        [Label("降低防禦率")]
        [MinValue(0)]
        [MaxValue(1f)]
        [AllowNesting]
        private float _defenceRate;
        
        /// <summary>
        /// This is bounded to 0 to 1 in the same way as the attack and defence reductions.
        /// </summary>
        [SerializeField]
        [Label("降低速度率")]
        [MinValue(0)]
        [MaxValue(1f)]
        [AllowNesting]
        private float _speedRate;

        /// <summary>
        /// Only a lower bound of 0 is set here, so any non-negative duration can be entered.
        /// </summary>
        [SerializeField]
        [MinValue(0)]
        [Label("持續時間")]
        [AllowNesting]
        private float _duration;

        #endregion
    }
}
