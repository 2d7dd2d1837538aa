/*
 * Throws a projectile along a ballistic arc to a ground point and deals area damage where it
 * lands. Attack(Vector3) works out the horizontal speed, the launch vertical speed and a tilt
 * angle, marks the landing spot with a drop-point effect and sets _isFiring. Update then moves the
 * object each frame until it falls below the target height. At that point the private Attack()
 * plays the explosion, damages every attackable entity within AttackRadius of the landing point,
 * sets up any area effects and returns the object to its pool. Stat interfaces are read from
 * sibling components in OnAwake, and Attack(Vector3) reads AttackRadius from the
 * IProjectileDamageStat one.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using LegendOfMortalAccessibilityMod;
using Mortal.Core;
using Mortal.Utils;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Battle
{
    public class BallWeapon : Weapon
    {
        [SerializeField, Label("圖片")] SpriteRenderer _render;
        [SerializeField, Label("旋轉時間")] float _rotateDuration;
        /// <summary>
        /// When true, horizontal speed is _speed and flight time follows from distance. When false,
        /// flight time is _time and speed follows from distance.
        /// </summary>
        [SerializeField, Label("速度模式")] bool _speedMode = true;
        [SerializeField, Label("移動速度"), ShowIf("_speedMode")] float _speed = 10;
        [SerializeField, Label("飛行時間")] float _time;
        /// <summary>
        /// Tilts _bodyTransform around Z to follow the arc: it starts at the launch angle, is level
        /// at the apex and reaches the mirrored angle on landing.
        /// </summary>
        [SerializeField, Label("路徑旋轉")] bool _pathRotation = false;
        [SerializeField] GameObject _dropPointEffectPrefab;
        [SerializeField] GameObject _explosionEffectPrefab;
        [SerializeField] Transform _bodyTransform;
        [SerializeField] SoundData _hitSoundVFX; // 特效對應的音效

        /// <summary>
        /// Fixed downward acceleration in units per second squared. It picks the launch vertical
        /// speed and bends the path in Update.
        /// </summary>
        private const float _gravity = 9.8f;
        private Vector3 _targetPosition;
        /// <summary>
        /// Upward speed at launch, chosen so the arc peaks exactly halfway through the flight.
        /// </summary>
        private float _verticalSpeed;
        private float _moveSpeed;
        private float _currentTime;
        private Vector3 _direction;

        private bool _isFiring = false;
        /// <summary>
        /// Launch tilt in degrees; _angleSpeed is the rate it falls by, so the tilt reaches zero at
        /// the apex.
        /// </summary>
        private float _angle;
        private float _angleSpeed;

        private IProjectileDamageStat _projectileDamageStat;
        private IWeaponEffectStat _effectStat;
        private IAreaEffectStateStat _areaEffectStateStat;
        private IAreaStiffStateStat _areaStiffStateStat;
        private WeaponAnimation _weaponAnimation;
        private DropEffectVFX _currentDropPointEffect;
        Tween _rotateTween;

        private void Update()
        {
            if (_isFiring)
            {
                // Flight ends once the object drops below the landing height of 0.5, not when it
                // reaches the target horizontally.
                if (transform.position.y < _targetPosition.y)
                {
                    _isFiring = false;
                    Attack();
                    return;
                }
                _currentTime += Time.deltaTime;
                // Launch vertical speed minus gravity times elapsed time. For example, a launch
                // value of 4.9 gives 0 at 0.5 s and -4.9 at 1 s, which brings the object back to
                // its start height after one full travel time.
                float verticalSpeed = _verticalSpeed - _gravity * _currentTime;

                ///速度計算
                transform.Translate(transform.forward * _moveSpeed * Time.deltaTime, Space.World);
                transform.Translate(Vector3.up * verticalSpeed * Time.deltaTime, Space.World);

                if (_pathRotation)
                {
                    // Tilt shrinks linearly with time: positive before the apex, zero at it and
                    // negative after.
                    float angle = _angle - _angleSpeed * _currentTime;
                    if (_bodyTransform)
                    {
                        _bodyTransform.eulerAngles = new Vector3(_bodyTransform.eulerAngles.x, _bodyTransform.eulerAngles.y, angle);
                    }
                }
            }
        }

        protected override void OnAwake()
        {
            base.OnAwake();
            _projectileDamageStat = GetComponent<IProjectileDamageStat>();
            _effectStat = GetComponent<IWeaponEffectStat>();
            _areaEffectStateStat = GetComponent<IAreaEffectStateStat>();
            _areaStiffStateStat = GetComponent<IAreaStiffStateStat>();
            _weaponAnimation = GetComponentInChildren<WeaponAnimation>();
        }

        private void OnEnable()
        {
            // Spin runs only for a positive duration. Rotation is zeroed first so a reused pooled
            // object starts each spin from the same pose, and the tween stops after 10 full turns.
            if (_rotateDuration > 0)
            {
                Vector3 rotateAngle = new Vector3(0, 0, 360);
                _render.transform.localRotation = Quaternion.Euler(0, 0, 0);
                _rotateTween = _render.transform.DOLocalRotate(rotateAngle, _rotateDuration, RotateMode.FastBeyond360).SetLoops(10, LoopType.Restart);
            }
        }
        
        public override void Attack(Vector3 target)
        {
            AccessibilityRuntime.MarkRealtimePlayerDamageSourceIfActive(this);
            _currentTime = 0;

            _targetPosition = target;
            // Landing height is forced to 0.5 to match the check in Update, whatever height the
            // target had.
            _targetPosition.y = 0.5f;

            float distance = Vector3.Distance(transform.position, target);

            _direction = _targetPosition.DirectionIgnoreUpAxis(transform.position);
            _moveSpeed = _speed;

            float travelTime = _time;

            // Speed mode: distance 10 at speed 10 gives travelTime 1. Time mode: _time 2 over
            // distance 10 gives moveSpeed 5. If _time is not positive in time mode, _speed is kept
            // and travelTime stays at _time.
            if (_speedMode)
            {
                travelTime = distance / _speed;
            }
            else
            {
                if (_time > 0)
                {
                    _moveSpeed = distance / _time;
                }
            }

            // Time to the apex is half the travel time, and launch vertical speed equals gravity
            // times that. A 1 s flight gives 0.5 s and 4.9.
            float totalTime = travelTime / 2;
            _verticalSpeed = _gravity * totalTime;

            transform.LookAt(_targetPosition);
            if (_pathRotation)
            {
                // Local yaw cancels the parent yaw set by LookAt, leaving the body's world yaw at
                // zero so the Z tilt stays in the screen plane.
                _bodyTransform.localRotation = Quaternion.Euler(0, transform.eulerAngles.y * -1, 0);
            }
            else
            {
                _bodyTransform.rotation = Quaternion.LookRotation(Vector3.forward);
            }

            float rotationDirection = _direction.x > 0 ? 1f : -1f;
            // Launch angle from vertical and horizontal speed in degrees, negated when heading
            // left. Values of 4.9 and 10 give about 26°.
            _angle = Mathf.Atan2(_verticalSpeed, _moveSpeed) * Mathf.Rad2Deg * rotationDirection;

            if (_pathRotation && _bodyTransform)
            {
                _bodyTransform.eulerAngles = new Vector3(_bodyTransform.eulerAngles.x, _bodyTransform.eulerAngles.y, _angle);
            }

            // Rate that brings the tilt to zero at the apex and to -_angle at landing.
            _angleSpeed = _angle / totalTime;

            Flip(_direction.x);

            _isFiring = true;
            if (_weaponAnimation != null)
            {
                // Animation speed as the inverse of flight time, e.g. 2 for a half-second flight.
                float normalSpeed = 1.0f / travelTime;
                _weaponAnimation.SetNormalSpeed(normalSpeed);
            }

            // Ground marker at the landing point, sized to the damage radius.
            PlayDropPointEffect(_projectileDamageStat.AttackRadius);
        }

        private void Attack()
        {
            // Explosion and damage come first, then the marker is stopped, and the return to the
            // pool runs as a coroutine.
            PlayAttackEffect();
            OnAttack();
            StopDropPointEffect();
            StartCoroutine(DestroyWeapon());
        }

        protected IEnumerator DestroyWeapon()
        {
            // The 3-second wait for the destroy animation happens only when a WeaponAnimation
            // exists; otherwise the object goes back to the pool at once.
            if (_weaponAnimation != null)
            {
                if (_bodyTransform)
                {
                    _bodyTransform.rotation = Quaternion.identity;
                }
                _weaponAnimation.PlayDestroy();
                yield return new WaitForSeconds(3);
            }
            // Ends the spin so it does not keep running on the pooled object.
            if (_rotateTween != null)
            {
                _rotateTween.Kill();
            }
            Pool.ReturnToPool(this);
        }

        protected Entity[] GetAttackableEntity(float radius)
        {
            List<Entity> result = new();
            // Centred on the landing point, not on the projectile's current position.
            var colliders = Physics.OverlapSphere(_targetPosition, radius);
            foreach (var collider in colliders)
            {
                Entity entity = collider.GetComponent<Entity>();
                if (entity != null && CanAttackEntity(entity.CurrentType))
                {
                    result.Add(entity);
                }
            }
            return result.ToArray();
        }

        protected void PlayDropPointEffect(float radius)
        {
            // Kept so StopDropPointEffect can stop it; only the most recent marker is tracked.
            var effect = EffectManager.Instance.CreateVFX(_dropPointEffectPrefab, _targetPosition);
            effect.SetActive(true);
            _currentDropPointEffect = effect.GetComponent<DropEffectVFX>();
            _currentDropPointEffect.Setup(radius);
            _currentDropPointEffect.PlayEffect();
        }

        protected void StopDropPointEffect()
        {
            if (_currentDropPointEffect)
            {
                _currentDropPointEffect.StopEffect();
            }
        }

        private void PlayAttackEffect()
        {
            if (_explosionEffectPrefab)
            {
                var effect = EffectManager.Instance.CreateVFX(_explosionEffectPrefab, _targetPosition);
                effect.SetActive(true);

                DropEffectVFX vfx = effect.GetComponent<DropEffectVFX>();
                vfx.Setup(_projectileDamageStat.AttackRadius);
                vfx.PlayEffect();
            }
        }

        private void Flip(float x)
        {
            if (_bodyTransform)
            {
                Vector3 scale = _bodyTransform.localScale;
                // x greater than zero faces right, and zero or less faces left. Only the sign of
                // scale.x changes; its size is kept.
                float direction = x > 0 ? 1f : -1f;
                scale.x = Mathf.Abs(scale.x) * direction;

                _bodyTransform.localScale = scale;
            }
        }

        private void OnAttack()
        {
            AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            // 篩選可攻擊物件
            Entity[] attackableEntities = GetAttackableEntity(_projectileDamageStat.AttackRadius);

            // Rounded up, e.g. 10 × 1.15 = 11.5 gives 12.
            int damage = Mathf.CeilToInt(_projectileDamageStat.Damage * DamageMultiplier);
            ICriticalDieStat criticalDieStat = GetComponent<ICriticalDieStat>();
            // Hit sound plays once per landing, even when no entity is in range.
            if (_hitSoundVFX != null)
            {
                SoundManager.Instance.PlaySound(_hitSoundVFX.Key);
            }

            foreach (Entity entity in attackableEntities)
            {
                Character character = entity.GetComponent<Character>();
                WeaponDamageResult damageResult = GetDamage(damage, _projectileDamageStat.CriticalRate, character.DefenceRate);
                // A critical hit can also kill outright when a random value is below
                // CriticalDieRate. That branch skips normal damage and status effects. With no
                // ICriticalDieStat the lifted comparison with null is false, so no instant kill
                // happens.
                if (damageResult.IsCriticalHit && Random.value < criticalDieStat?.CriticalDieRate)
                {
                    character.TakeMaxDamage(true);
                    continue;
                }
                character.TakeDamage(damageResult.Damage, damageResult.IsCriticalHit);

                // Characters flagged Ignore take damage but get no status effects.
                if (!character.Ignore && _effectStat != null)
                {
                    WeaponEffectStatData[] array = _effectData.Get(_effectStat.EffectCount);
                    HandleCharacterEffectState(array, character, _effectStat.EffectRate);
                }
            }

            // Area effects are placed at the projectile's own position, flattened to the same 0.5
            // height as the landing point.
            if (_areaEffectStateStat != null)
            {
                Vector3 position = transform.position;
                position.y = 0.5f;
                _areaEffectStateStat.Setup(position, _effectData);
            }

            if (_areaStiffStateStat != null)
            {
                Vector3 position = transform.position;
                position.y = 0.5f;
                _areaStiffStateStat.Setup(position);
                AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
            }

        }

        /// <summary>
        /// Returns false only for Chaos and true for every other effect type.
        /// </summary>
        private bool HasAreaEffectDamage(WeaponEffectType type)
        {
            return type switch
            {
                WeaponEffectType.Chaos => false,
                _ => true
            };
        }
    }
}
