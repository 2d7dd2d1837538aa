/*
 * Spawns configured AreaEffectState zones. On enable it resolves radius, duration and per-tick
 * damage from optional conversion data, keeping the inspector defaults where none is assigned.
 * Setup instantiates the zone prefab at a position and passes these values along with the effect
 * stat matching this controller's effect type. It then starts the zone.
 */
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Battle
{
    public class AreaEffectStateController : MonoBehaviour, IAreaEffectStateStat
    {
        [Header("範圍半徑")]
        [SerializeField, Label("數值轉換")] private StatConvertCollectionData _radiusData;
        [SerializeField, Label("預設值"), MinValue(0)] private float _defaultRadius = 0f;

        [Header("持續時間")]
        [SerializeField, Label("數值轉換")] private StatConvertCollectionData _durationData;
        [SerializeField, Label("預設值"), MinValue(0)] private float _defaultDuration = 0f;

        [Header("每次傷害")]
        [SerializeField, Label("數值轉換")] private StatConvertCollectionData _damageData;
        [SerializeField, Label("預設值"), MinValue(0)] private int _defaultDamage = 0;

        [SerializeField] WeaponEffectType _effectType;
        [SerializeField] private WeaponTarget _weaponTarget = WeaponTarget.All;

        [SerializeField] private GameObject _effectObj;

        /// <summary>
        /// These return the values resolved in the last OnEnable, which may differ from what the
        /// inspector shows.
        /// </summary>
        public float AreaRadius => _defaultRadius;
        public float Duration => _defaultDuration;
        public int DealDamage => _defaultDamage;

        public void OnEnable()
        {
            if (_radiusData != null)
            {
                // Overwrites the serialized default, so the inspector value only takes effect when
                // no conversion data is assigned.
                _defaultRadius = _radiusData.GetSummary();
            }

            if (_durationData != null)
            {
                _defaultDuration = _durationData.GetSummary();
            }

            if (_damageData != null)
            {
                // Conversion yields a float, and the damage is rounded to the nearest whole
                // number.
                _defaultDamage = Mathf.RoundToInt(_damageData.GetSummary());
            }
        }

        public void Setup(Vector3 position, WeaponEffectCollectionData effectStatData)
        {
            // The prefab needs AreaEffectState on its root object, because GetComponent is called
            // on the new instance.
            var areaEffectState = Instantiate(_effectObj, position, Quaternion.identity).GetComponent<AreaEffectState>();
            // Only the stat for this controller's own effect type is forwarded, not the whole
            // collection.
            var currentEffectStat = effectStatData.GetByType(_effectType);
            areaEffectState.Setup(AreaRadius, Duration, DealDamage, _weaponTarget, currentEffectStat);
            areaEffectState.StartEffect();
        }
    }
}
