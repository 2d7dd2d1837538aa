/*
 * Spawns AreaStiffState zones. On enable it resolves radius and duration from optional conversion
 * data, keeping the inspector defaults otherwise. Setup instantiates the prefab at a position and
 * forwards the values, the weapon target and an optional exclude collection before starting it.
 */
using System.Collections.Generic;
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Battle
{
    public class AreaStiffStateController : MonoBehaviour, IAreaStiffStateStat
    {
        [Header("範圍半徑")]
        [SerializeField, Label("數值轉換")] private StatConvertCollectionData _radiusData;
        [SerializeField, Label("預設值"), MinValue(0)] private float _defaultRadius = 0f;

        [Header("持續時間")]
        [SerializeField, Label("數值轉換")] private StatConvertCollectionData _durationData;
        [SerializeField, Label("預設值"), MinValue(0)] private float _defaultDuration = 0f;

        [SerializeField] private WeaponTarget _weaponTarget = WeaponTarget.All;

        [SerializeField] private GameObject _effectObj;

        public float AreaRadius => _defaultRadius;
        public float Duration => _defaultDuration;

        public void OnEnable()
        {
            if (_radiusData != null)
            {
                // Replaces the serialized default whenever conversion data is assigned, and again
                // on each re-enable.
                _defaultRadius = _radiusData.GetSummary();
            }

            if (_durationData != null)
            {
                _defaultDuration = _durationData.GetSummary();
            }
        }

        public void Setup(Vector3 position, ICollection<Character> exclude = null)
        {
            // The prefab root must carry AreaStiffState for GetComponent to find it.
            var areaStiffState = Instantiate(_effectObj, position, Quaternion.identity).GetComponent<AreaStiffState>();
            areaStiffState.Setup(AreaRadius, Duration, _weaponTarget, exclude);
            areaStiffState.StartEffect();
        }
    }
}
