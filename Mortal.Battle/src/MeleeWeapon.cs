/*
 * Deals melee hits around the owning Character. Attack(target) strikes every attackable entity in
 * a sphere within an angle toward one side, while AttackOnce and AttackBox strike sphere or box
 * overlaps and skip entities already in a caller-owned hit collection. Every route ends in
 * HitTarget, which scales damage by the owner's attack multiplier and a combo bonus, applies it,
 * plays effects and sound, and pushes the target. For player owners it also maxes detection and
 * updates quest progress. Character and MeleeCharacter must be assigned before any attack.
 */
using NaughtyAttributes;
using Mortal.Core;
using System;
using System.Collections.Generic;
using UnityEngine;
using LegendOfMortalAccessibilityMod;

namespace Mortal.Battle
{
    public class MeleeWeapon : Weapon
    {
        public IMeleeCharacter MeleeCharacter { get; set; }

        [Header("設定")]
        [SerializeField] private LayerMask _laymask;
        [SerializeField] [Label("連擊提升傷害")] private int _addDamage;
        [SerializeField] private SoundData _attackSound;

        [Header("特效")]
        [SerializeField] private GameObject _attackEffectPrefab;

        private IWeaponDamageStat _damageStat;
        private IWeaponEffectStat _effectStat;
        private IMeleeForceStat _meleeForceStat;
        private SpriteRenderer _spriteRenderer;
        protected Vector3 _direction;
        private int _attackCount;

        protected override void OnAwake()
        {
            base.OnAwake();
            _spriteRenderer = GetComponentInChildren<SpriteRenderer>(true);

            _damageStat = GetComponent<IWeaponDamageStat>();
            _effectStat = GetComponent<IWeaponEffectStat>();
            _meleeForceStat = GetComponent<IMeleeForceStat>();
        }

        /// <summary>
        /// Clears the combo bonus. Only Attack increments the count; AttackOnce and AttackBox leave
        /// it unchanged.
        /// </summary>
        public void ResetAttackCount()
        {
            _attackCount = 0;
        }

        public override void Attack(Vector3 target)
        {            
            AccessibilityRuntime.MarkRealtimePlayerDamageSourceIfActive(this);
            var origin = Character.transform.position;
            // The side comes from the sign of target.x alone, so any negative x means left.
            var targetDirection = target.x < 0 ? Vector3.left : Vector3.right;
            // The sphere is centred on the owner, while each hit direction is measured from this
            // weapon's transform.
            var colliders = Physics.OverlapSphere(origin, MeleeCharacter.AttackRadius, _laymask);
            foreach (var collider in colliders)
            {
                var entity = collider.GetComponent<Entity>();
                var direction = (collider.transform.position - transform.position).normalized;
                var angle = Vector3Extensions.GetAngle(direction, targetDirection);
                if (entity != null &&
                    entity != Character.Entity &&
                    Character.Entity.CheckAttackableEntity(entity) &&
                    angle <= MeleeCharacter.AttackRangeAngle)
                {
                    HitTarget(entity, direction, 1);
                }
            }
            // Incremented once per call even if nothing was hit, so the next call gains another
            // _addDamage per target.
            _attackCount++;
        }

        /// <summary>
        /// hitEntities is filled as targets are struck, so repeated calls with the same collection
        /// hit each entity at most once.
        /// </summary>
        public void AttackOnce(float radius, float damageRate, ICollection<Entity> hitEntities)
        {
            var colliders = Physics.OverlapSphere(Character.transform.position, radius, _laymask);
            HitColliders(colliders, damageRate, hitEntities);
        }

        /// <summary>
        /// The box is axis-aligned (identity rotation). The given direction and force replace the
        /// default melee push for these hits.
        /// </summary>
        public void AttackBox(Vector3 center, Vector3 halfExtents, float damageRate, ICollection<Entity> hitEntities, Vector3 forceDirection, float force)
        {
            var colliders = Physics.OverlapBox(center, halfExtents, Quaternion.identity, _laymask);
            HitColliders(colliders, damageRate, hitEntities, forceDirection, force);
        }

        private void HitColliders(Collider[] colliders, float damageRate, ICollection<Entity> hitEntities, Vector3? forceDirection = null, float force = 0)
        {
            foreach (var collider in colliders)
            {
                var entity = collider.GetComponent<Entity>();
                // Skips missing entities, the owner, entities already hit and ones the owner
                // cannot attack.
                if (entity == null ||
                    entity == Character.Entity ||
                    hitEntities.Contains(entity) ||
                    !Character.Entity.CheckAttackableEntity(entity))
                {
                    continue;
                }

                // Recorded before damage, so an entity whose TakeDamage is rejected is still
                // treated as hit, and a second collider of the same entity in this overlap is
                // skipped.
                hitEntities.Add(entity);
                var direction = (collider.transform.position - transform.position).normalized;
                HitTarget(entity, direction, damageRate, forceDirection, force);
            }
        }

        private void HitTarget(Entity targetEntity, Vector3 direction, float damageRate, Vector3? forceDirection = null, float force = 0)
        {
            AccessibilityRuntime.BeginRealtimePlayerDamageIfPlayerMeleeWeapon(this);
            var character = targetEntity.GetComponent<Character>();
            // Example: Damage 10 × AttackMultiplier 1.2 × damageRate 0.5 = 6. With _addDamage 2
            // and _attackCount 3, the total is 6 + 6 = 12, and the combo bonus is not scaled by
            // damageRate.
            var addDamage = Mathf.CeilToInt((_damageStat.Damage * Character.AttackMultiplier.Rate * damageRate));
            var addedDamageByHit = _addDamage * _attackCount;
            var subDamage = addDamage + addedDamageByHit;
            var damageResult = GetDamage(subDamage, _damageStat.CriticalRate, character.DefenceRate);

            // Passes the owner as attacker. A rejected hit skips effects, push and progress, but
            // still closes the accessibility bracket.
            if(!character.TakeDamage(damageResult.Damage, damageResult.IsCriticalHit, true, Character))
            {
                AccessibilityRuntime.EndRealtimePlayerDamageIfPlayerMeleeWeapon(this);
                return;
            }

            // Attack Effect.
            var effectPosition = character.EffectPoint.position;
            var particleGameObject = EffectManager.Instance.CreateVFX(_attackEffectPrefab, effectPosition);
            particleGameObject.SetActive(true);
            var ps = particleGameObject.GetComponent<ParticleSystem>();
            var directionFlag = direction.x > 0 ? -1 : 1;
            var scale = ps.transform.localScale;
            scale.x = 1 * directionFlag;
            ps.transform.localScale = scale;
            ps.Play();
            SoundManager.Instance?.PlaySound(_attackSound.Key);

            // blood effect
            var bloodGameObject = EffectManager.Instance.CreateVFX(EffectManager.Instance.BloodEffect, character.transform.position);
            bloodGameObject.SetActive(true);

            // An explicit direction pushes only when force > 0, and even a 0 force suppresses the
            // _meleeForceStat fallback.
            if (forceDirection.HasValue)
            {
                if (force > 0)
                {
                    character.AddImpact(forceDirection.Value, force);
                }
            }
            else if (_meleeForceStat != null)
            {
                character.AddImpact(direction, _meleeForceStat.Force);
            }

            // Only player-owned swings max out the target's detection and count quest hits or
            // kills.
            if (Character.Entity.CurrentType == EntityType.Player)
            {
                var detectPlayer = targetEntity.GetComponent<DetectPlayer>();
                if (detectPlayer != null)
                {
                    detectPlayer.SetDetectTimeToMax();
                }

                // Level文件 關卡任務 - 命中目標.
                if (CheckPlayerCharacter() && !GameLevelManager.Instance.IsGameOver)
                {
                    if (character.CurrentHealth <= 0) GameLevelManager.Instance.AddKillProgressLevel01();
                    else GameLevelManager.Instance.AddHitProgressLevel01();
                }
            }

            AccessibilityRuntime.EndRealtimePlayerDamageIfPlayerMeleeWeapon(this);
        }
    }
}
