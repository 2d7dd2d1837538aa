/*
 * Spawns damage-only AreaEffectState traps. On enable it resolves radius, duration and per-tick
 * damage from optional conversion data. Setup shifts the spawn point along the configured
 * direction by the offset, instantiates the prefab, and starts it with no effect stat.
 */
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Battle
{
    public class TrapAreaStatController : MonoBehaviour, ITrapAreaStat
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

        [SerializeField, Label("偏移量")] private float _offset;
        [SerializeField, Label("施放方向")] Vector2 _direction = Vector2.zero;

        [SerializeField] private WeaponTarget _weaponTarget = WeaponTarget.All;

        [SerializeField] WeaponEffectType _effectType;

        [SerializeField] private GameObject _effectObj;

        public float AreaRadius => _defaultRadius;
        public float Duration => _defaultDuration;
        public int DealDamage => _defaultDamage;
        public float Offset => _offset;

        public void OnEnable()
        {
            if (_radiusData != null)
            {
                _defaultRadius = _radiusData.GetSummary();
            }

            if (_durationData != null)
            {
                _defaultDuration = _durationData.GetSummary();
            }

            if (_damageData != null)
            {
                // The float from conversion data is rounded to the nearest whole number of damage.
                _defaultDamage = Mathf.RoundToInt(_damageData.GetSummary());
            }
        }

        public void Setup(Vector3 position)
        {
            // The shift is offset + 1 along the normalized direction. For example, direction (1,0)
            // with offset 2 moves x by 3, and a zero direction gives no shift. Only x and y
            // change; z is left as it is.
            Vector2 v = (_direction.normalized) * (_offset + 1);
            position.x += v.x;
            position.y += v.y;

            var areaEffectState = Instantiate(_effectObj, position, Quaternion.identity).GetComponent<AreaEffectState>();
            // A null effect stat means the zone only deals its flat per-tick damage.
            areaEffectState.Setup(AreaRadius, Duration, DealDamage, _weaponTarget, null);
            areaEffectState.StartEffect();
        }
    }
}
