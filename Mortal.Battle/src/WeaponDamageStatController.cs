/*
 * Provides a weapon's damage and critical rate. Each is an inspector default that OnEnable
 * replaces with its StatConvertCollectionData summary when assigned.
 */
using NaughtyAttributes;
using Mortal.Core;
using UnityEngine;

namespace Mortal.Battle
{
    public class WeaponDamageStatController : MonoBehaviour, IWeaponDamageStat
    {
        [Header("攻擊")]
        [SerializeField, Label("數值轉換")]
        private StatConvertCollectionData _damageData;

        [SerializeField, MinValue(0), Label("預設值")]
        private int _defaultDamage;

        [Header("爆擊率")]
        [SerializeField, Label("數值轉換")]
        private StatConvertCollectionData _criticalRateData;

        /// <summary>
        /// The 0–1 range holds only for inspector input; the data summary is not clamped.
        /// </summary>
        [SerializeField, MinValue(0), MaxValue(1), Label("預設值")]
        private float _defaultCriticalRate;

        public int Damage => _defaultDamage;

        public float CriticalRate => _defaultCriticalRate;

        private void OnEnable()
        {
            if(_damageData != null)
            {
                // Mathf.RoundToInt rounds halves to even, so a summary of 10.5 becomes 10.
                _defaultDamage =  Mathf.RoundToInt(_damageData.GetSummary());
            }
            if( _criticalRateData != null)
            {
                _defaultCriticalRate = _criticalRateData.GetSummary();
            }
        }
    }
}
