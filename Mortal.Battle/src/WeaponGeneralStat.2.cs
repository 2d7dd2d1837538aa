/*
 * Base that every weapon stat class extends: non-negative damage and status-effect count, plus
 * critical-hit and status-effect rates from 0 to 1. The fields are private and serialized, so
 * subclasses and callers only read them through these getters.
 */
using NaughtyAttributes;
using System;
using UnityEngine;

namespace Mortal.Battle
{
    [Serializable]
    public abstract class WeaponGeneralStat
    {
		[SerializeField, MinValue(0), Label("傷害"), AllowNesting] private int _damage;
        [SerializeField, MinValue(0), MaxValue(1), Label("爆擊率"), AllowNesting] private float _criticalHitRate;

        [SerializeField, MinValue(0), Label("附加異常狀態數量"), AllowNesting] private int _effectCount;
        [SerializeField, MinValue(0), MaxValue(1), Label("異常屬性率"), AllowNesting] private float _effectRate;

        public int Damage => _damage;
        public float EffectRate => _effectRate;
        public float CriticalHitRate => _criticalHitRate;
        public int EffectCount => _effectCount;
    }
}
