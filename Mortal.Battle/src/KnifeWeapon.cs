/*
 * Implements a pooled thrown projectile. Attack(target) fixes a flat flight direction, and Update
 * moves the knife each frame until _lifeTime runs out and it returns to the pool. When its trigger
 * touches a Character whose entity type WeaponTarget allows, the private Attack applies damage
 * from the sibling IWeaponDamageStat scaled by DamageMultiplier. It then plays hit and blood
 * effects and may add status effects, knockback or stiffness, and cone-shaped diffusion damage.
 * Pierce settings decide whether the knife is pooled after that hit. The accessibility calls
 * bracket each hit so the damage is tagged to this source.
 */
using NaughtyAttributes;
using DG.Tweening;
using Mortal.Core;
using System;
using UnityEngine;
using LegendOfMortalAccessibilityMod;

namespace Mortal.Battle
{
    public class KnifeWeapon : Weapon, IAttackableWeapon
    {
        [SerializeField] [Label("圖片")] private SpriteRenderer _render;
        [SerializeField] private float _speed = 10f;
        [SerializeField] private float _lifeTime = 5f;
        [SerializeField] [Label("旋轉時間")] private float _rotateDuration;

        [Header("特效")]
        [SerializeField] private GameObject _attackEffectPrefab;
        [SerializeField] [Label("打擊回饋")] private WeaponHitFeedback _hitFeedback = new WeaponHitFeedback();

        private IWeaponDamageStat _damageStat;
        private IWeaponEffectStat _effectStat;
        private WeaponAnimation _weaponAnimation;
        private SpriteRenderer _spriteRenderer;
        private bool _isFiring;
        private float _currentLifeTime;
        protected Vector3 _direction;
        private int _attackCount;
        private Tween _rotateTween;

        public bool CanAttack { get; protected set; } = true;

        /// <summary>
        /// Straight-line reach over a full lifetime, e.g. the defaults give 10 × 5 = 50 units.
        /// </summary>
        public float MaxDistance => _speed * _lifeTime;

        private void Update()
        {
            // Time is counted only while firing. The flag and timer are cleared before pooling so
            // a reused instance starts idle.
            if (_isFiring)
            {
                _currentLifeTime += Time.deltaTime;
                var direction = _direction;
                transform.position += direction * _speed * Time.deltaTime;
                // Re-flipping every frame keeps the sprite facing the current _direction, which
                // Change can reverse mid-flight.
                Flip(direction.x);
                if (_currentLifeTime > _lifeTime)
                {
                    _currentLifeTime = 0;
                    _isFiring = false;
                    DestroyWeapon();
                }
            }
        }

        private void OnTriggerEnter(Collider collider)
        {
            // Colliders without an Entity are ignored. Attack then also expects a Character
            // component on the same collider.
            var entity = collider.GetComponent<Entity>();
            if (entity &&
                CanAttackEntity(entity.CurrentType))
            {
                Attack(collider);
            }
        }

        private void OnEnable()
        {
            // Local rotation is reset so every reuse spins from zero. Each loop turns a full 360°
            // clockwise, and 10 restarts mean the spin lasts 10 × _rotateDuration seconds, e.g.
            // 0.5 gives 5 s.
            if (_rotateDuration > 0)
            {
                var rotate = new Vector3(0, 0, -360);
                _render.transform.localRotation = Quaternion.Euler(0, 0, 0);
                _rotateTween = _render.transform.DOLocalRotate(rotate, _rotateDuration, RotateMode.FastBeyond360)
                    .SetLoops(10, LoopType.Restart);
            }
        }

        private void Attack(Collider collider)
        {
            // Every exit path must reach a matching End call, including the early return below.
            AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            // Rounds up, e.g. Damage 7 × multiplier 1.5 = 10.5 becomes 11.
            var addDamage = Mathf.CeilToInt(_damageStat.Damage * DamageMultiplier);

            var character = collider.GetComponent<Character>();
            var damageResult = GetDamage(addDamage, _damageStat.CriticalRate, character.DefenceRate);

            // A rejected hit stops here with no effects, no hit count and no pooling, so the knife
            // keeps flying.
            if (!character.TakeDamage(damageResult.Damage, damageResult.IsCriticalHit, true, null))
            {
                AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
                return;
            }
            // Counts only accepted hits; the pierce check below compares against it.
            _attackCount++;
            _hitFeedback.Play();

            // Attack Effect.
            var effectPosition = character.EffectPoint.position;
            var effectInstance = EffectManager.Instance.CreateVFX(_attackEffectPrefab, effectPosition);
            effectInstance.SetActive(true);
            var particle = effectInstance.GetComponent<ParticleSystem>();
            // Flying right (x > 0) mirrors the hit effect to -1 on x, flying left keeps +1.
            var directionFlag = _direction.x > 0 ? -1 : 1;
            var scale = particle.transform.localScale;
            scale.x = 1 * directionFlag;
            particle.transform.localScale = scale;
            particle.Play();

            // Blood Effect.
            var bloodPosition = character.transform.position;
            // Places the blood one unit back toward the side the knife came from.
            bloodPosition.x += _direction.x > 0 ? -1 : 1;
            var bloodParticle = EffectManager.Instance.CreateVFX(EffectManager.Instance.BloodEffect, bloodPosition);
            bloodParticle.SetActive(true);

            // Extra effect.
            if (!character.Ignore)
            {
                if (_effectStat != null)
                {
                    // Looks up the effect entries for the stat's EffectCount and rolls them with
                    // EffectRate.
                    var effectData = _effectData.Get(_effectStat.EffectCount);
                    HandleCharacterEffectState(effectData, character, _effectStat.EffectRate);
                }

                var knockbackTriggered = TryKnockback(character, _direction, transform.position);

                var stiffStat = GetComponent<IStiffEffectStat>();
                // Stiffness is only tried when knockback did not fire. It rolls Random.value
                // against StiffRate for a 0.15 s stiff.
                if (!knockbackTriggered && stiffStat != null && UnityEngine.Random.value <= stiffStat.StiffRate)
                {
                    character.StateEffect.AddStiffEffect(0.15f);
                }
            }

            // Diffusion Effect.
            var diffusionStat = GetComponent<IDiffusionEffectStat>();
            if (diffusionStat != null &&
                diffusionStat.IsTriggerDiffusion)
            {
                // The sphere is centred on the knife, not on the hit character. Targets must lie
                // within DiffusionAngle of the plain left or right flight side.
                var position = transform.position;
                var defaultDirection = _direction.x < 0 ? Vector3.left : Vector3.right;
                var targetList = Physics.OverlapSphere(position, diffusionStat.DiffusionRadius);
                foreach (var target in targetList)
                {
                    var targetCharacter = target.GetComponent<Character>();
                    if (targetCharacter &&
                        CanAttackEntity(targetCharacter.Entity.CurrentType) &&
                        targetCharacter != character)
                    {
                        var angle = Vector3Extensions.GetAngle(targetCharacter.transform.position.DirectionIgnoreUpAxis(position), defaultDirection);
                        if (angle <= diffusionStat.DiffusionAngle)
                        {
                            // Uses the pre-defence damage and rounds to nearest, e.g. 11 × 0.5 =
                            // 5.5 becomes 6. Passing 0 critical rate still leaves the
                            // cohesion-based base rate from GetDamage, so diffusion can crit.
                            var diffusionDamage = Mathf.RoundToInt(addDamage * diffusionStat.DiffusionDamageRate);
                            var diffusionDamageResult = GetDamage(diffusionDamage, 0, targetCharacter.DefenceRate);
                            targetCharacter.TakeDamage(diffusionDamageResult.Damage, diffusionDamageResult.IsCriticalHit, true, null);
                        }
                    }
                }
                
            }

            // Pierce Effect.
            var pierceStat = GetComponent<IPierceEffectStat>();
            // The knife is pooled when pierce is absent, disabled, or the hit count reaches
            // PierceCount, e.g. PierceCount 2 passes through the first target and stops on the
            // second. Execution continues after pooling so progress and the End call still run.
            if (pierceStat == null || !pierceStat.IsTriggerPierce || _attackCount >= pierceStat.PierceCount)
            {
                DestroyWeapon();
            }

            // Level文件 關卡任務 - 命中目標.
            if (CheckPlayerCharacter() && !GameLevelManager.Instance.IsGameOver)
            {
                if (character.CurrentHealth <= 0) GameLevelManager.Instance.AddKillProgressLevel01();
                else GameLevelManager.Instance.AddProjectileHitProgressLevel01();
            }

            AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
        }

        private void DestroyWeapon()
        {
            // The spin tween is killed so it does not keep rotating a pooled instance; OnEnable
            // builds a new one on reuse.
            if (_rotateTween != null)
                _rotateTween.Kill();

            Pool.ReturnToPool(this);
        }

        private void GameObjectRotation(Vector3 direction)
        {
            // 修正：計算Z軸旋轉角度
            var source = direction.x > 0 ? Vector3.right : Vector3.left;
            var directionFlag = 1f;
            if (direction.x > 0) directionFlag = direction.z > 0 ? 1 : -1;
            else directionFlag = direction.z > 0 ? -1 : 1;
            var angle = Vector3.Angle(source, direction) * directionFlag;

            // 應用Z軸旋轉
            transform.localRotation = Quaternion.Euler(transform.eulerAngles.x, 0, angle);

            // 處理Sprite翻轉
            _spriteRenderer.flipX = direction.x < 0;

            // 修正Sprite旋轉補償
            if (_spriteRenderer.flipX)
            {
                _spriteRenderer.transform.localRotation = Quaternion.Euler(0, 0, 45);
            }
            else
            {
                _spriteRenderer.transform.localRotation = Quaternion.Euler(0, 0, -45);
            }
        }

        public override void Attack(Vector3 target)
        {
            // Marks this knife as the realtime damage source before launching, so later hits can
            // open the bracket via the IfOwned calls.
            AccessibilityRuntime.MarkRealtimePlayerDamageSourceIfActive(this);
            StartFire(target);
        }

        protected override void OnAwake()
        {
            base.OnAwake();
            _spriteRenderer = GetComponentInChildren<SpriteRenderer>(true);

            // Both stats come from this GameObject. _effectStat may be missing and is
            // null-checked, while _damageStat is used without a check.
            _damageStat = GetComponent<IWeaponDamageStat>();
            _effectStat = GetComponent<IWeaponEffectStat>();

            _weaponAnimation = GetComponentInChildren<WeaponAnimation>();
        }

        private void StartFire(Vector3 target)
        {
            // The up axis is ignored so flight stays on the ground plane. The counters are reset
            // because pooled instances are reused.
            var direction = target.DirectionIgnoreUpAxis(transform.position);
            _direction = direction;
            _isFiring = true;
            _currentLifeTime = 0;
            _attackCount = 0;
            Flip(_direction.x);
        }

        private void Flip(float x)
        {
            var scale = transform.localScale;
            // An x of exactly 0 counts as facing left.
            var flipX = x > 0 ? 1f : -1f;
            scale.x = Mathf.Abs(scale.x) * flipX;
            transform.localScale = scale;
        }

        public void Change()
        {
            // Makes the knife able to hit every entity type, then reverses and turns it 45° about
            // Y, e.g. (1,0,0) becomes (-1,0,0) and then about (-0.71,0,0.71).
            WeaponTarget = WeaponTarget.All;
            _direction *= -1;
            _direction = Quaternion.Euler(0, 45, 0) * _direction;
        }
    }
}
