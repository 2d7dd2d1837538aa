/*
 * Supplies a projectile's attack radius, damage and critical rate through the projectile and
 * weapon damage stat interfaces. Each time the component is enabled, every conversion asset that
 * is assigned overwrites its matching default with that asset's summary. Defaults whose asset is
 * left empty keep their inspector value.
 */
using UnityEngine;
using NaughtyAttributes;
using Mortal.Core;

namespace Mortal.Battle
{
    /// <summary>
    /// ProjectileStatController
    /// </summary>
    public class ProjectileDamageStatController: MonoBehaviour,IProjectileDamageStat,IWeaponDamageStat
    {
        #region Property

        public float CriticalRate => _defaultCriticalRate;
        
        public int Damage => _defaultDamage;

        public float AttackRadius => _defaultRadius;

        #endregion
        
        #region Serialize Field

        [Header("範圍半徑")]
        [SerializeField,Label("數值轉換")]
        private StatConvertCollectionData _radiusData;
        
        /// <summary>
        /// MinValue only limits inspector edits. A value written by OnEnable from a summary is
        /// stored unclamped.
        /// </summary>
        [SerializeField, MinValue(0), Label("預設值")]
        private float _defaultRadius;

        [Header("攻擊")]
        [SerializeField,Label("數值轉換")]
        private StatConvertCollectionData _damageData;
        
        [SerializeField, MinValue(0), Label("預設值")]
        private int _defaultDamage;

        [Header("爆擊率")]
        [SerializeField,Label("數值轉換")]
        private StatConvertCollectionData _criticalRateData;
        
        /// <summary>
        /// The 0 to 1 range applies only in the inspector. OnEnable may replace this with any
        /// summary value.
        /// </summary>
        [SerializeField, MinValue(0f), MaxValue(1f), Label("預設值")]
        private float _defaultCriticalRate;

        #endregion

        #region Unity Method

        /// <summary>
        /// This runs on every enable, so values are recomputed from the assets each time the object
        /// is activated again, overriding earlier results.
        /// </summary>
        private void OnEnable() 
        {
            if (_radiusData != null) {
                _defaultRadius = _radiusData.GetSummary();
            }

            if (_damageData != null)
            {
                // Damage is an int, so the float summary is rounded by RoundToInt, which rounds
                // halves to the even number: 12.5 becomes 12 and 13.5 becomes 14.
                _defaultDamage = Mathf.RoundToInt(_damageData.GetSummary());
            }
            
            if (_criticalRateData != null)
            {
                _defaultCriticalRate = _criticalRateData.GetSummary();
            }
        }

        #endregion
    }
}
