/*
 * Provides an effect count and an effect rate. Each is an inspector default that OnEnable replaces
 * with its StatConvertCollectionData summary when assigned.
 */
using NaughtyAttributes;
using Mortal.Core;
using UnityEngine;

namespace Mortal.Battle
{
    public class WeaponEffectStatController : MonoBehaviour,IWeaponEffectStat
    {

        [Header("異常狀態數量")]
        [SerializeField, Label("數值轉換")]
        private StatConvertCollectionData _effectCountData;

        [SerializeField, MinValue(0), Label("預設值")]
        private int _defaultEffectCount;

        [Header("異常狀態發生率")]
        [SerializeField, Label("數值轉換")]
        private StatConvertCollectionData _effectRateData;

        [SerializeField, MinValue(0), MaxValue(1), Label("預設值")]
        private float _defaultEffectRate;

        public int EffectCount => _defaultEffectCount;

        public float EffectRate => _defaultEffectRate;

        /// <summary>
        /// Runs on each enable, so the values refresh whenever the component is re-enabled.
        /// </summary>
        private void OnEnable()
        {
            if(_effectCountData != null)
            {
                // Rounded half to even by Mathf.RoundToInt: 2.5 gives 2 and 3.5 gives 4.
                _defaultEffectCount =  Mathf.RoundToInt(_effectCountData.GetSummary());
            }
            if( _effectRateData != null)
            {
                _defaultEffectRate = _effectRateData.GetSummary();
            }
        }
    }
}
