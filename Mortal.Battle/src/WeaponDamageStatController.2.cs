/*
 * Supplies weapon damage and critical rate through IWeaponDamageStat. Each time the component is
 * enabled, an assigned conversion asset overwrites the matching default with its summary, with
 * damage rounded to an int. An unassigned asset leaves the inspector default in place.
 */
using UnityEngine;
using NaughtyAttributes;
using Mortal.Core;

namespace Mortal.Battle
{
    public class WeaponDamageStatController: MonoBehaviour,IWeaponDamageStat
    {
        #region Property

        public int Damage => _defaultDamage;

        public float CriticalRate => _defaultCriticalRate;

        #endregion
        
        #region Serialize Field
        
        [Header("攻擊")]
        [SerializeField,Label("數值轉換")]
        private StatConvertCollectionData _damageData;
        
        [SerializeField, MinValue(0), Label("預設值")]
        private int _defaultDamage;

        [Header("爆擊率")]
        [SerializeField,Label("數值轉換")]
        private StatConvertCollectionData _criticalRateData;
        
        /// <summary>
        /// The 0 to 1 limits apply only in the inspector. A summary written in OnEnable is not
        /// clamped.
        /// </summary>
        [SerializeField, MinValue(0f), MaxValue(1f), Label("預設值")]
        private float _defaultCriticalRate;
        
        #endregion
        
        #region Unity Method

        /// <summary>
        /// This runs on every enable, so reactivating the object recomputes both values from their
        /// assets.
        /// </summary>
        private void OnEnable() 
        {
            if (_damageData != null)
            {
                // RoundToInt sends halves to the even number, so a summary of 10.5 gives 10 and
                // 11.5 gives 12.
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
