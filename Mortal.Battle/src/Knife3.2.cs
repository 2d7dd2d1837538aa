/*
 * Supplies level-based damage, critical and status-effect stats for a knife from KnifeStatData3;
 * it implements no piercing, splash or stiffness stats.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class Knife3 : MonoBehaviour, IWeaponGeneralStat, IWeaponDamageStat, IWeaponEffectStat
    {
        [SerializeField] KnifeStatData3 _statData;
        private KnifeStat3 CurrentStat => _statData.CurrentData;

        public int Damage => CurrentStat.Damage;
        public float CriticalRate => CurrentStat.CriticalHitRate;
        public int EffectCount => CurrentStat.EffectCount;
        public float EffectRate => CurrentStat.EffectRate;

        public int Level => _statData.Level;

    }
}
