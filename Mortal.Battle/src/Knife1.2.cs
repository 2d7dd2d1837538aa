/*
 * Exposes a knife's level-based stats from KnifeStatData1 together with piercing. PierceCount is
 * fixed at 2, so a piercing KnifeWeapon returns to the pool on its second hit.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class Knife1 : MonoBehaviour, IPierceEffectStat
    {
        [SerializeField] KnifeStatData1 _statData;
        public int Damage => _statData.CurrentData.Damage;
        public float CriticalRate => _statData.CurrentData.CriticalHitRate;
        public int EffectCount => _statData.CurrentData.EffectCount;
        public float EffectRate => _statData.CurrentData.EffectRate;
        public bool IsTriggerPierce => _statData.CurrentData.Pierce;
        public int PierceCount => 2;
        public int Level => _statData.Level;
    }
}
