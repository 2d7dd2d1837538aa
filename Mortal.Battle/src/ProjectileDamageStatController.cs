/*
 * Supplies damage, critical rate and attack radius for a projectile. Each value starts from an
 * inspector default. On every OnEnable, a value is replaced by the summary of its
 * StatConvertCollectionData when one is assigned. The properties read the fields, so values read
 * before enabling are the defaults.
 */
using NaughtyAttributes;
using Mortal.Core;
using UnityEngine;

namespace Mortal.Battle
{
    public class ProjectileDamageStatController : MonoBehaviour, IProjectileDamageStat, IWeaponDamageStat
    {
        #region Range Radius

        [Header("範圍半徑")]
        [SerializeField, Label("數值轉換")]
        private StatConvertCollectionData _radiusData;

        /// <summary>
        /// MinValue only limits inspector input; values from the data are stored unclamped.
        /// </summary>
        [SerializeField, MinValue(0), Label("預設值")]
        private float _defaultRadius;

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

        [SerializeField, MinValue(0), MaxValue(1), Label("預設值")]
        private float _defaultCriticalRate;

        #endregion
        public int Damage => _defaultDamage;

        public float CriticalRate => _defaultCriticalRate;

        public float AttackRadius => _defaultRadius;

        private void OnEnable()
        {
            if(_radiusData != null)
            {
                _defaultRadius = _radiusData.GetSummary();
            }
            if(_damageData != null)
            {
                // Mathf.RoundToInt rounds halves to even, so a summary of 12.5 gives 12 and 13.5
                // gives 14.
                _defaultDamage =  Mathf.RoundToInt(_damageData.GetSummary());
            }
            if( _criticalRateData != null)
            {
                _defaultCriticalRate = _criticalRateData.GetSummary();
            }
        }
    }
}
