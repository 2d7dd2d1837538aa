/*
 * Base for pooled weapons. It shares target filtering, critical-chance calculation and
 * status-effect handling, and routes Unity's Awake and Start to the OnAwake and OnStart overrides.
 * Start sets up _effectData before OnStart, so overrides can rely on it.
 */
using Mortal.Utils;
using UnityEngine;

namespace Mortal.Battle
{
    public abstract class Weapon : MonoBehaviour, IWeapon
    {
        [Header("General")]
        [SerializeField] private string _description = "";
        [SerializeField] protected WeaponEffectCollectionData _effectData;
        [SerializeField] protected CohesionData _cohesionData;

        public WeaponTarget WeaponTarget { get; set; }
        public float DamageMultiplier { get; set; }
        public BattleWeaponPool Pool { get; set; }

        private void Awake()
        {
            OnAwake();
        }

        private void Start()
        {
            _effectData.Setup();
            OnStart();
        }

        protected virtual void OnAwake() { }
        protected virtual void OnStart() { }

        public abstract void Attack(Vector3 target);

        public bool CanAttackEntity(EntityType entityType)
        {
            return WeaponUtils.CanAttackEntity(WeaponTarget, entityType);
        }

        protected WeaponDamageResult GetDamage(int damage, float criticalHitRate, float defenceRate)
        {
            float initialCriticalRate = 0.03f;
            // Cohesion adds up to 7% crit at a value of 100. Cohesion 50 with a weapon rate of 0.1
            // gives 0.03 + 0.035 + 0.1 = 0.165.
            float cohesionRate = (_cohesionData.Value / 100f) * 0.07f;
            float totolCriticalRate = initialCriticalRate + cohesionRate + criticalHitRate;
            return WeaponUtils.GetDamage(damage, totolCriticalRate, defenceRate);
        }

        protected void HandleCharacterEffectState(WeaponEffectStatData[] effectData, Character character, float weaponEffectRate)
        {
            WeaponUtils.HandleCharacterEffectState(effectData, character, weaponEffectRate);
        }
    }

    /// <summary>
    /// Serializable subclass that adds nothing to WeaponEffectStat.
    /// </summary>
    [System.Serializable]
    public class WeaponChaosEffectStat : WeaponEffectStat
    {
    }
}
