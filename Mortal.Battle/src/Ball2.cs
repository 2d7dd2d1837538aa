/*
 * Maps the current entry of a serialized ball stat asset onto the weapon stat interfaces and adds
 * a critical-die rate. Every getter reads CurrentData again on each access.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class Ball2 : MonoBehaviour, IBallGeneralStat, IWeaponGeneralStat, IWeaponDamageStat, IWeaponEffectStat, ICriticalDieStat 
    {
        [SerializeField] private BallStatData2 _statData;
        private BallStat2 CurrentStat => _statData.CurrentData;
        public float AttackRadius => CurrentStat.Radius;
        public int Level => _statData.Level;
        public int Damage => CurrentStat.Damage;
        public float CriticalRate => CurrentStat.CriticalHitRate;
        public int EffectCount => CurrentStat.EffectCount;
        public float EffectRate => CurrentStat.EffectRate;
        /// <summary>
        /// BallWeapon reads this after a critical hit: if a Random.value roll is below this rate,
        /// the hit becomes TakeMaxDamage instead of normal damage.
        /// </summary>
        public float CriticalDieRate => CurrentStat.CriticalDieRate;
    }
}
