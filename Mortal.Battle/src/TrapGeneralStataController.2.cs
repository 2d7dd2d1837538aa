/*
 * Supplies a trap's damage, critical rate, trigger radius, attack radius and lifetime through the
 * trap and weapon damage stat interfaces. Each enable lets every conversion asset that is assigned
 * overwrite its matching default with that asset's summary. Defaults with no asset keep their
 * inspector values, and each pair is handled on its own, so the order of the checks does not
 * matter.
 */
using UnityEngine;
using NaughtyAttributes;
using Mortal.Core;

namespace Mortal.Battle
{
    /// <summary>
    /// TrapGeneralStataController
    /// </summary>
    public class TrapGeneralStataController: MonoBehaviour,ITrapGeneralStat,IWeaponDamageStat
    {
        #region Property

        public int Damage => _defaultDamage;
        
        public float CriticalRate  => _defaultCriticalRate;
        
        public float TriggerRadius  => _defaultTriggerRadius;
        
        public float AttackRadius  => _defaultAttackRadius;
        
        public float LifeTime  => _defaultLifeTime;

        #endregion
        
        #region Serialize Field

        [Header("攻擊")]
        [SerializeField, Label("數值轉換")]
        private StatConvertCollectionData _damageData;
        
        [SerializeField,MinValue(0), Label("預設值")]
        private int _defaultDamage;
        
        [Header("爆擊率")]
        [SerializeField, Label("數值轉換")]
        private StatConvertCollectionData _criticalRateData;
        
        /// <summary>
        /// The 0 to 1 bounds constrain only inspector edits. A summary written during OnEnable is
        /// not clamped.
        /// </summary>
        [SerializeField,MinValue(0f), MaxValue(1f), Label("預設值")]
        private float _defaultCriticalRate;
        
        [Header("觸發半徑")]
        [SerializeField, Label("數值轉換")]
        private StatConvertCollectionData _triggerRadiusData;
        
        [SerializeField,MinValue(0f), Label("預設值")]
        private float _defaultTriggerRadius;
        
        [Header("攻擊半徑")]
        [SerializeField,Label("數值轉換")]
        private StatConvertCollectionData _attackRadiusData;
        
        [SerializeField,MinValue(0f), Label("預設值")]
        private float _defaultAttackRadius;
        
        [Header("存活時間")]
        [SerializeField, Label("數值轉換")]
        private StatConvertCollectionData _lifeTimeData;
        
        [SerializeField,MinValue(0f), Label("預設值")]
        private float _defaultLifeTime = 5;

        #endregion

        #region Unity Method

        /// <summary>
        /// This runs on every enable, so reactivating the object recomputes each converted stat
        /// from its asset again.
        /// </summary>
        private void OnEnable() 
        {
            if (_damageData != null)
            {
                // The summary is rounded to the nearest int, with halves going to the even number,
                // so 7.5 becomes 8 and 6.5 becomes 6.
                _defaultDamage = Mathf.RoundToInt(_damageData.GetSummary());
            }
            
            if (_criticalRateData != null)
            {
                _defaultCriticalRate = _criticalRateData.GetSummary();
            }

            if (_triggerRadiusData != null)
            {
                _defaultTriggerRadius = _triggerRadiusData.GetSummary();
            }
            
            if (_attackRadiusData != null)
            {
                _defaultAttackRadius = _attackRadiusData.GetSummary();
            }
            
            if (_lifeTimeData != null)
            {
                // Lifetime stays a float, so a fractional summary such as 4.5 seconds is kept as
                // it is.
                _defaultLifeTime = _lifeTimeData.GetSummary();
            }
        }

        #endregion
    }
}
