/*
 * Base for pooled weapons. Awake forwards to OnAwake, and Start prepares the effect data before
 * OnStart. The owner assigns the target filter, damage multiplier, pool and owning Character.
 * Subclasses use the shared helpers for target filtering, cohesion-based critical chance, status
 * effects and rolled knockback.
 */
using NaughtyAttributes;
using System;
using UnityEngine;

namespace Mortal.Battle
{
    public abstract class Weapon : MonoBehaviour, IWeapon
    {
        [Header("General")]
        [SerializeField]
        private string _description = "";

        [SerializeField]
        protected WeaponEffectCollectionData _effectData;

        [SerializeField]
        protected CohesionData _cohesionData;        

        public abstract void Attack(Vector3 target);

        public WeaponTarget WeaponTarget { get; set; }

        public float DamageMultiplier { get; set; }

        public BattleWeaponPool Pool { get; set; }

        public Character Character { get; set; }

        #region System Function

        private void Awake()
        {
            OnAwake();            
        }

        private void Start()
        {
            // Effect data is prepared here, after Awake-time caching and before any subclass
            // OnStart.
            _effectData.Setup();
            OnStart();
        }

        #endregion

        #region Weapon Function

        protected virtual void OnAwake() { }

        protected virtual void OnStart() { }

        public bool CanAttackEntity(EntityType entityType)
        {
            return WeaponUtils.CanAttackEntity(WeaponTarget, entityType);
        }

        protected bool CheckPlayerCharacter()
        {
            // False when no owner is assigned, so unowned weapons never record player quest
            // progress.
            return Character != null && Character.Entity.CurrentType == EntityType.Player;
        }

        protected WeaponDamageResult GetDamage(int damage, float criticalHitRate, float defenceRate)
        {
            // 0%      = 3%
            // 50%     = 6.5%
            // 100%    = 10%
            var weaponConhesionRate = _cohesionData.Value / 100f;
            var criticalHitRateLevel01 = 0.03f + weaponConhesionRate * 0.07f;
            // The passed rate is added on top, e.g. cohesion 50 gives 0.065, and a 0.1 passive
            // makes 0.165.
            var criticalHitRateWithPassiveSkill = criticalHitRateLevel01 + criticalHitRate;
            return WeaponUtils.GetDamage(damage, criticalHitRateWithPassiveSkill, defenceRate);
        }

        protected void HandleCharacterEffectState(WeaponEffectStatData[] effectData, Character character, float weaponEffectRate)
        {
            WeaponUtils.HandleCharacterEffectState(effectData, character, weaponEffectRate);
        }

        /// <summary>
        /// Returns true only when an impact was applied. KnifeWeapon uses that result to skip its
        /// stiffness roll.
        /// </summary>
        protected bool TryKnockback(Character target, Vector3 flightDirection, Vector3 sourcePosition)
        {
            var knockbackStat = GetComponent<IKnockbackEffectStat>();
            if (knockbackStat == null ||
                !knockbackStat.IsTriggerKnockback ||
                target.Ignore)
            {
                return false;
            }

            // Fails when Random.value >= KnockbackRate, so a rate of 0 never knocks back.
            if (UnityEngine.Random.value >= knockbackStat.KnockbackRate)
            {
                return false;
            }

            var direction = WeaponUtils.GetKnockbackDirection(
                knockbackStat.Direction,
                flightDirection,
                sourcePosition,
                target.transform.position);
            target.AddImpact(direction, knockbackStat.KnockbackForce);
            return true;
        }

        #endregion
    }
}
