/*
 * Exposes the current knife stats and a pierce flag, each read again from CurrentData on access.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class Knife1 : MonoBehaviour, IPierceEffectStat
    {
        [SerializeField] private KnifeStatData1 _statData;
        public int Damage => _statData.CurrentData.Damage;
        public float CriticalRate => _statData.CurrentData.CriticalHitRate;
        public int EffectCount => _statData.CurrentData.EffectCount;
        public float EffectRate => _statData.CurrentData.EffectRate;
        public bool IsTriggerPierce => _statData.CurrentData.Pierce;
        /// <summary>
        /// The pierce count is always 2, whatever the level.
        /// </summary>
        public int PierceCount => 2;
        public int Level => _statData.Level;
    }
}
