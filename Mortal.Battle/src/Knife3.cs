/*
 * Exposes a serialized stat asset's current damage, critical, effect and level values through the
 * weapon stat interfaces. Weapon components on the same GameObject, such as KnifeWeapon, can then
 * read them via GetComponent.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Mortal.Battle
{
    public class Knife3 : MonoBehaviour, IWeaponGeneralStat, IWeaponDamageStat, IWeaponEffectStat
    {
        [SerializeField]
        private KnifeStatData3 _statData;

        private KnifeStat3 CurrentStat => _statData.CurrentData;

        public int Damage => CurrentStat.Damage;

        public float CriticalRate => CurrentStat.CriticalHitRate;

        public int EffectCount => CurrentStat.EffectCount;

        public float EffectRate => CurrentStat.EffectRate;

        public int Level => _statData.Level;
    }
}
