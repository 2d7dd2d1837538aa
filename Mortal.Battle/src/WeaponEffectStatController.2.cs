/*
 * Supplies a weapon's status effect count and effect probability through IWeaponEffectStat. Each
 * enable lets an assigned conversion asset overwrite the matching default with its summary, with
 * the count rounded to an int. An unassigned asset leaves the inspector value in place.
 */
using UnityEngine;
using NaughtyAttributes;
using Mortal.Core;
namespace Mortal.Battle
{
    public class WeaponEffectStatController: MonoBehaviour,IWeaponEffectStat
    {
        #region Property
        
        /// <summary>
        /// 持續異常狀態的數量
        /// </summary>
        public int EffectCount => _defaultEffectCount;

        /// <summary>
        /// 異常狀態發生的機率
        /// </summary>
        public float EffectRate => _defaultEffectRate;

        #endregion
        
        #region Serialize Field

        [Header("異常狀態數量")]
        [SerializeField,Label("數值轉換")]
        private StatConvertCollectionData _effectCountData;
        
        [SerializeField, MinValue(0), Label("預設值")]
        private int _defaultEffectCount;

        [Header("異常狀態發生率")]
        [SerializeField,Label("數值轉換")]
        private StatConvertCollectionData _effectRateData;
        
        /// <summary>
        /// The 0 to 1 bounds hold only in the inspector. OnEnable may write any summary value.
        /// </summary>
        [SerializeField, MinValue(0f), MaxValue(1f), Label("預設值")]
        private float _defaultEffectRate;
        
        #endregion
        
        #region Unity Method

        /// <summary>
        /// This runs on every enable, so reactivating the object recomputes both values from their
        /// assets.
        /// </summary>
        private void OnEnable() 
        {
            if (_effectCountData != null)
            {
                // The count is rounded with halves going to the even number, so a summary of 2.5
                // gives 2 and 3.5 gives 4.
                _defaultEffectCount = Mathf.RoundToInt(_effectCountData.GetSummary());
            }
            
            if (_effectRateData != null)
            {
                _defaultEffectRate = _effectRateData.GetSummary();
            }
        }

        #endregion
    }
}
