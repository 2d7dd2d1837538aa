/*
 * Flies a knife in a straight horizontal line and damages entities it passes through.
 * Attack(Vector3) only records the flat direction and resets counters. Update moves the object
 * each frame and returns it to the pool after _lifeTime seconds, while OnTriggerEnter hands each
 * attackable entity to the private Attack(Collider). That hit path applies damage, hit and blood
 * effects, status and stiffness effects and optional cone-shaped splash damage, then checks
 * IPierceEffectStat to decide whether the knife keeps flying.
 */
using UnityEngine;
using DG.Tweening;
using LegendOfMortalAccessibilityMod;
using NaughtyAttributes;

namespace Mortal.Battle
{
    // 飛行刀
    public class KnifeWeapon : Weapon, IAttackableWeapon
    {
        [SerializeField, Label("圖片")] SpriteRenderer _render;
        [SerializeField] private float _speed = 10;
        [SerializeField] private float _lifeTime = 5;
        [SerializeField, Label("旋轉時間")] float _rotateDuration;
        [SerializeField, Header("特效")] GameObject _attackEffectPrefab;

        private IWeaponDamageStat _damageStat;
        private IWeaponEffectStat _effectStat;
        private WeaponAnimation _weaponAnimation;

        private SpriteRenderer _spriteRenderer;
        private bool _isFiring = false;
        private float _currentLifeTime = 0;
        protected Vector3 _direction;
        private int _attackCount = 0;
        Tween _rotateTween;

        public bool CanAttack { get; protected set; } = true;

        private void Update()
        {
            if (_isFiring)
            {
                _currentLifeTime += Time.deltaTime;
                Vector3 direction = _direction;
                // Constant speed along the flat direction, with no gravity or steering.
                transform.position += direction * _speed * Time.deltaTime;
                Flip(direction.x);
                // Lifetime runs out even with no hit, and the knife goes back to the pool.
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
            Entity entity = collider.GetComponent<Entity>();
            // Only entities allowed by WeaponTarget trigger a hit; other colliders are ignored.
            if (entity && CanAttackEntity(entity.CurrentType))
            {
                Attack(collider);
            }
        }

        private void OnEnable()
        {
            if (_rotateDuration > 0)
            {
                // Spins the sprite the opposite way to the ball weapon. Rotation is reset first so
                // a pooled knife starts each spin from zero.
                Vector3 rotateAngle = new Vector3(0, 0, -360);
                _render.transform.localRotation = Quaternion.Euler(0, 0, 0);
                _rotateTween = _render.transform.DOLocalRotate(rotateAngle, _rotateDuration, RotateMode.FastBeyond360).SetLoops(10, LoopType.Restart);
            }
        }

        #region Attack
        private void Attack(Collider collider)
        {
            AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            // Counted before the pierce check at the end, so the first hit already counts as 1.
            _attackCount += 1;
            // Rounded up, e.g. 12 × 1.1 = 13.2 gives 14.
            int damage = Mathf.CeilToInt(_damageStat.Damage * DamageMultiplier);
            Character target = collider.GetComponent<Character>();
            WeaponDamageResult damageResult = GetDamage(damage, _damageStat.CriticalRate, target.DefenceRate);
            target.TakeDamage(damageResult.Damage, damageResult.IsCriticalHit);

            Vector3 position = target.EffectPoint.position;
            GameObject effectPrefab = EffectManager.Instance.CreateVFX(_attackEffectPrefab, position);
            effectPrefab.SetActive(true);

            var particleSystem = effectPrefab.GetComponent<ParticleSystem>();
            // Hit effect is mirrored to face the side the knife came from, and the blood spawns
            // one unit back on that side.
            float direction = _direction.x > 0 ? -1f : 1f;
            Vector3 scale = particleSystem.transform.localScale;
            scale.x = 1.0f * direction;
            particleSystem.transform.localScale = scale;
            particleSystem.Play();

            Vector3 bloodPosition = target.transform.position;
            bloodPosition.x += _direction.x > 0 ? -1f : 1f;
            EffectManager.Instance.CreateVFX(EffectManager.Instance.BloodEffect, bloodPosition).SetActive(true);

            // Characters flagged Ignore take damage but get no status or stiffness effects.
            if (!target.Ignore)
            {
                if (_effectStat != null)
                {
                    WeaponEffectStatData[] array = _effectData.Get(_effectStat.EffectCount);
                    HandleCharacterEffectState(array, target, _effectStat.EffectRate);
                }

                IStiffEffectStat stiffEffectStat = GetComponent<IStiffEffectStat>();
                if (stiffEffectStat != null)
                {
                    // Chance per hit, e.g. a StiffRate of 0.3 stiffens about 30% of hits for a
                    // fixed 0.15 s.
                    if (Random.value <= stiffEffectStat.StiffRate)
                    {
                        float stiffTime = 0.15f;
                        target.StateEffect.AddStiffEffect(stiffTime);
                    }
                }
            }

            IDiffusionEffectStat diffusionEffectStat = GetComponent<IDiffusionEffectStat>();
            if (diffusionEffectStat != null && diffusionEffectStat.IsTriggerDiffusion)
            {
                Vector3 origin = transform.position;
                // Cone axis is only left or right, from the sign of the flight direction's x.
                Vector3 diffusionDirection = _direction.x < 0 ? Vector3.left : Vector3.right;

                var colliders = Physics.OverlapSphere(origin, diffusionEffectStat.DiffusionRadius);
                foreach (var dc in colliders)
                {
                    Character character = dc.GetComponent<Character>();
                    // The directly hit target is excluded so it is not damaged twice.
                    if (character && CanAttackEntity(character.Entity.CurrentType) && character != target)
                    {
                        Vector3 attackDirection = character.transform.position.DirectionIgnoreUpAxis(origin);
                        float angle = attackDirection.GetAngle(diffusionDirection);
                        if (angle <= diffusionEffectStat.DiffusionAngle)
                        {
                            // Splash uses the already multiplied damage, rounded to nearest: 15 ×
                            // 0.5 = 7.5 gives 8. A weapon crit rate of 0 is passed, but GetDamage
                            // still adds the base and cohesion crit chance.
                            int diffusionDamage = Mathf.RoundToInt(damage * diffusionEffectStat.DiffusionDamageRate);
                            WeaponDamageResult diffusionDamageResult = GetDamage(diffusionDamage, 0, character.DefenceRate);
                            character.TakeDamage(diffusionDamageResult.Damage, diffusionDamageResult.IsCriticalHit);
                        }
                    }
                }
            }

            IPierceEffectStat stat = GetComponent<IPierceEffectStat>();
            // The knife stays only while piercing is on and hits are fewer than PierceCount. With
            // a count of 2, the first hit passes through and the second returns it to the pool.
            if (stat == null || stat.IsTriggerPierce == false || _attackCount >= stat.PierceCount)
            {
                DestroyWeapon();
                AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
            }
        }
        #endregion

        private void DestroyWeapon()
        {
            // Stops the spin before the object is pooled.
            if (_rotateTween != null)
            {
                _rotateTween.Kill();
            }
            Pool.ReturnToPool(this);
        }

        private void GameObjectRotation(Vector3 direction)
        {
            // Tilts the object around Z by the angle between the left or right axis and the
            // direction. The sign comes from which side of z it points to, and the sprite is
            // flipped and set to ±45°.
            Vector3 leftOrRight = direction.x > 0 ? Vector3.right : Vector3.left;
            float upDirection = 1;
            if (direction.x > 0) upDirection = direction.z > 0 ? 1 : -1;
            else upDirection = direction.z > 0 ? -1 : 1;
            float angle = Vector3.Angle(leftOrRight, direction) * upDirection;
            transform.localRotation = Quaternion.Euler(transform.eulerAngles.x, 0, angle);
            _spriteRenderer.flipX = direction.x < 0;
            if (_spriteRenderer.flipX)
                _spriteRenderer.transform.localRotation = Quaternion.Euler(0, 0, 45);
            else
                _spriteRenderer.transform.localRotation = Quaternion.Euler(0, 0, -45);
        }

        public override void Attack(Vector3 target)
        {
            AccessibilityRuntime.MarkRealtimePlayerDamageSourceIfActive(this);
            StartFire(target);
        }

        protected override void OnAwake()
        {
            base.OnAwake();
            _spriteRenderer = GetComponentInChildren<SpriteRenderer>(true);
            _damageStat = GetComponent<IWeaponDamageStat>();
            _effectStat = GetComponent<IWeaponEffectStat>();
            _weaponAnimation = GetComponentInChildren<WeaponAnimation>();
        }

        private void StartFire(Vector3 target)
        {
            // A pooled knife is reused, so lifetime and hit count are reset for each throw.
            Vector3 direction = target.DirectionIgnoreUpAxis(transform.position);
            _direction = direction;
            _isFiring = true;
            _currentLifeTime = 0;
            _attackCount = 0;
            Flip(_direction.x);
        }

        private void Flip(float x)
        {
            Vector3 scale = transform.localScale;
            // x greater than zero faces right, and zero or less faces left. Only the sign of
            // scale.x changes.
            float direction = x > 0 ? 1f : -1f;
            scale.x = Mathf.Abs(scale.x) * direction;

            transform.localScale = scale;
        }

        public void Change()
        {
            // Makes the knife hit every entity type, reverses its flight and turns it 45° about Y.
            // For example, (1, 0, 0) becomes about (-0.71, 0, 0.71).
            WeaponTarget = WeaponTarget.All;
            _direction *= -1;
            _direction = Quaternion.Euler(0, 45, 0) * _direction;
        }
    }
}
