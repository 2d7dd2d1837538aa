/*
 * Supplies a trap's trigger and attack radii, life time, damage and critical rate, which
 * TrapWeapon reads. Each stat has an inspector default. OnEnable replaces that default with the
 * summary of the stat's StatConvertCollectionData when the asset is assigned. The properties
 * return the current field values.
 */
using UnityEngine;
using NaughtyAttributes;
using Mortal.Core;

namespace Mortal.Battle
{
    public class TrapGeneralStataController : MonoBehaviour, ITrapGeneralStat, IWeaponDamageStat
    {
        #region Life Time

        [SerializeField, MinValue(0)]
        [Label("預設值")]
        private float _defaultLifeTime = 5f;
        #endregion
  
        #region Attack

        [Header("攻擊")]
        [SerializeField, Label("數值轉換")]
        private StatConvertCollectionData _damageData;

        [SerializeField, MinValue(0), Label("預設值")]
        private int _defaultDamage;

        #endregion

        #region Critical Rate

        [Header("爆擊率")]
        [SerializeField, Label("數值轉換")]
        private StatConvertCollectionData _criticalRateData;

        /// <summary>
        /// The 0–1 range is enforced only in the inspector; a summary outside it is stored as is.
        /// </summary>
        [SerializeField, MinValue(0), MaxValue(1), Label("預設值")]
        private float _defaultCriticalRate;

        #endregion

        #region Trigger Radius

        [Header("觸發半徑")]
        [SerializeField, Label("數值轉換")]
        private StatConvertCollectionData _triggerRadiusData;

        [SerializeField, MinValue(0), Label("預設值")]
        private float _defaultTriggerRadius;

        #endregion

        #region Attack Radius

        [Header("攻擊半徑")]
        [SerializeField, Label("數值轉換")]
        private StatConvertCollectionData _attackRadiusData;

        [SerializeField, MinValue(0), Label("預設值")]
        private float _defaultAttackRadius;


        #endregion

        #region Life Time

        [Header("存活時間")]
        [SerializeField, Label("數值轉換")]
        private StatConvertCollectionData _lifeTimeData;

        #endregion

        public int Damage => _defaultDamage;

        public float CriticalRate => _defaultCriticalRate;

        public float TriggerRadius => _defaultTriggerRadius;

        public float AttackRadius => _defaultAttackRadius;

        public float LifeTime => _defaultLifeTime;

        /// <summary>
        /// Runs on every enable, so re-enabling the component picks up changed data assets.
        /// </summary>
        private void OnEnable()
        {
            if(_damageData != null)
            {
                // Rounded with Mathf.RoundToInt, which takes halves to even: 7.5 becomes 8 and 6.5
                // becomes 6.
                _defaultDamage =  Mathf.RoundToInt(_damageData.GetSummary());
            }
            if( _criticalRateData != null)
            {
                _defaultCriticalRate = _criticalRateData.GetSummary();
            }
            if( _triggerRadiusData != null)
            {
                _defaultTriggerRadius = _triggerRadiusData.GetSummary();

            }
            if( _attackRadiusData != null)
            {
                _defaultAttackRadius = _attackRadiusData.GetSummary();
            }
            if(_lifeTimeData != null)
            {
                _defaultLifeTime = _lifeTimeData.GetSummary();
            }
        }
    }
}
