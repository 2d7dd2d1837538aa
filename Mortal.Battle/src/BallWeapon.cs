/*
 * Runs a lobbed projectile. Attack(Vector3) sets up a ballistic arc toward a ground point, and
 * Update moves it each frame with a constant horizontal speed and a gravity-driven vertical speed.
 * Once the ball drops below the landing height, the private Attack plays the explosion, runs the
 * damage pass in OnAttack and starts the pooled teardown. OnAwake fetches the stat interfaces from
 * the same GameObject, so the components on the prefab decide whether critical-die, area state or
 * area stiff handling applies. A drop-point marker shows the landing spot during flight and is
 * stopped on impact.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Battle
{
    public class BallWeapon : Weapon
    {
        [SerializeField][Label("速度模式")] private bool _speedMode = true;
        [SerializeField][Label("移動速度")][ShowIf("_speedMode")] private float _speed = 10f;
        [SerializeField][Label("圖片")] private SpriteRenderer _render = default;
        [SerializeField][Label("旋轉時間")] private float _rotateDuration = 0f;
        [SerializeField][Label("飛行時間")] private float _time = 0f;
        [SerializeField][Label("路徑旋轉")] private bool _pathRotation = false;
        [SerializeField] private GameObject _dropPointEffectPrefab = default;
        [SerializeField] private GameObject _explosionEffectPrefab = default;
        [SerializeField] private Transform _bodyTransform = default;
        [SerializeField][Label("打擊回饋(爆炸命中任一目標時觸發一次)")] private WeaponHitFeedback _hitFeedback = new WeaponHitFeedback();
        [SerializeField][Label("爆炸音效(落地即播放，不論是否命中)")] private SoundData _hitSoundVFX;

        private const float _gravity = 9.8f;
        private Vector3 _targetPosition;
        /// <summary>
        /// Initial upward speed, chosen so that vertical speed reaches zero at half the flight
        /// time.
        /// </summary>
        private float _verticalSpeed;
        private float _moveSpeed;
        /// <summary>
        /// Elapsed flight time. Attack resets it for each throw, because pooled instances are
        /// reused.
        /// </summary>
        private float _currentTime = 0f;
        private Vector3 _direction;
        private bool _isFiring = false;
        /// <summary>
        /// Launch tilt of the body in degrees, signed by throw direction. _angleSpeed turns it
        /// linearly toward the opposite tilt during flight.
        /// </summary>
        private float _angle;
        private float _angleSpeed;
        private IProjectileDamageStat _projectileDamageStat;
        private IWeaponEffectStat _effectStat;
        private IAreaEffectStateStat _areaEffectStateStat;
        private IAreaStiffStateStat _areaStiffStateStat;
        private WeaponAnimation _weaponAnimation;
        private DropEffectVFX _currentDropPointEffect;
        private DG.Tweening.Tween _rotateTween;
        
        private void Update()
        {
            if (_isFiring)
            {
                // The landing test compares only height, and the target height is always 0.5.
                // Clearing _isFiring before the impact makes the impact run once.
                if (transform.position.y < _targetPosition.y) 
                {
                    _isFiring = false;
                    Attack();
                    return;
                }

                _currentTime += Time.deltaTime;
                // Vertical speed is v0 − g·t. With v0 9.8 it is zero at t = 1 (the peak) and −9.8
                // at t = 2, when the ball is back at launch height.
                var deltaSpeed = _verticalSpeed - _gravity * _currentTime;
                // Horizontal motion follows transform.forward, which LookAt in Attack pointed at
                // the landing point.
                transform.Translate(transform.forward * _moveSpeed * Time.deltaTime, Space.World);
                transform.Translate(Vector3.up * deltaSpeed * Time.deltaTime, Space.World);

                if(_pathRotation)
                {
                    // The tilt falls linearly from _angle, passes zero at the peak, and reaches
                    // −_angle at the end of the nominal flight time.
                    var newAngle = _angle - _angleSpeed * _currentTime;
                    if(_bodyTransform)
                        _bodyTransform.eulerAngles = new Vector3(_bodyTransform.eulerAngles.x, _bodyTransform.eulerAngles.y, newAngle);
                }
            }
        }
        
        protected override void OnAwake()
        {
            base.OnAwake();
            // Only the area stats are null-checked later (in OnAttack). _projectileDamageStat and
            // _hitFeedback are used directly.
            _projectileDamageStat = GetComponent<IProjectileDamageStat>();
            _effectStat = GetComponent<IWeaponEffectStat>();
            _areaEffectStateStat = GetComponent<IAreaEffectStateStat>();
            _areaStiffStateStat = GetComponent<IAreaStiffStateStat>();
            _weaponAnimation = GetComponentInChildren<WeaponAnimation>();
        }

        /// <summary>
        /// Pooled objects are re-enabled on reuse, so the spin restarts each time: the sprite
        /// resets to zero and turns 360° every _rotateDuration, restarting 10 times. DestroyWeapon
        /// kills the tween.
        /// </summary>
        private void OnEnable()
        {
            if(_rotateDuration > 0f)
            {
                var targetRotation = new Vector3(0f, 0f, 360f);
                _render.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
                _rotateTween = _render.transform
                                .DOLocalRotate(targetRotation, _rotateDuration, DG.Tweening.RotateMode.FastBeyond360)
                                .SetLoops(10, DG.Tweening.LoopType.Restart);
            }
        }

        public override void Attack(Vector3 target)
        {
            // Tags this projectile with the accessibility runtime. OnAttack later checks ownership
            // through the same object.
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.MarkRealtimePlayerDamageSourceIfActive(this);
            
            _currentTime = 0f;
            _targetPosition = target;
            // The landing height is forced to 0.5 whatever target.y is. This matches the 0.5
            // height used for the area setups in OnAttack.
            _targetPosition.y = .5f;
            // The distance uses the unmodified target including its height, while the direction
            // uses the flattened landing point and ignores the up axis.
            var distance = Vector3.Distance(transform.position, target);
            _direction = _targetPosition.DirectionIgnoreUpAxis(transform.position);

            _moveSpeed = _speed;
            var time = _time;
            
            // Speed mode derives flight time from distance: 20 units at speed 10 gives time 2.
            // Otherwise, a positive _time fixes the duration, and the horizontal speed becomes
            // distance / _time.
            if(_speedMode)
            {
                time = distance / _speed;
            }
            else if(_time > 0f)
            {
                _moveSpeed = distance / _time;
            }
            
            var halfTime = time * .5f;
            // v0 = g·(time/2) puts the peak at mid-flight. For time 2, v0 = 9.8.
            _verticalSpeed = _gravity * halfTime;

            transform.LookAt(_targetPosition);
            if (_pathRotation)
            {
                // Path rotation sets the body's local yaw to the negative of the root's yaw,
                // cancelling the yaw the root gained from LookAt.
                _bodyTransform.localRotation = Quaternion.Euler(0f, transform.eulerAngles.y * -1f, 0f);
            }
            else
            {
                _bodyTransform.rotation = Quaternion.LookRotation(Vector3.forward);
            }
            
            // The tilt is mirrored for throws with a non-positive x direction. atan2(9.8, 10)
            // gives about 44.4°, so a leftward throw starts at about −44.4°.
            var zSign = _direction.x > 0 ? 1 : -1;
            _angle = Mathf.Atan2(_verticalSpeed, _moveSpeed) * Mathf.Rad2Deg * zSign;
            if(_pathRotation && _bodyTransform)
                _bodyTransform.eulerAngles = new Vector3(_bodyTransform.eulerAngles.x, _bodyTransform.eulerAngles.y, _angle);
            // Dividing by the half time makes the tilt reach zero at the peak. 44.4° over 1 s
            // gives 44.4°/s.
            _angleSpeed = _angle / halfTime;

            Flip(_direction.x);
            _isFiring = true;

            if (_weaponAnimation != null)
            {
                // Animation speed is 1/time, so one normal animation cycle spans the flight. Time
                // 2 gives speed 0.5.
                var speed = 1 / time;
                _weaponAnimation.SetNormalSpeed(speed);
            }
            PlayDropPointEffect(_projectileDamageStat.AttackRadius);
        }

        /// <summary>
        /// Order on impact: explosion visual, then damage, then stop the landing marker, then start
        /// teardown.
        /// </summary>
        private void Attack()
        {
            PlayAttackEffect();
            OnAttack();
            StopDropPointEffect();
            StartCoroutine(DestroyWeapon());
        }

        /// <summary>
        /// With an animation, the body rotation is reset, the destroy animation plays, and the ball
        /// waits 3 s before returning to the pool. Without one, it returns at once.
        /// </summary>
        protected IEnumerator DestroyWeapon()
        {
            if (_weaponAnimation != null)
            {
                if(_bodyTransform)
                    _bodyTransform.rotation = Quaternion.identity;
                _weaponAnimation.PlayDestroy();
                yield return new WaitForSeconds(3f);
            }
            _rotateTween?.Kill();
            Pool.ReturnToPool(this);
        }

        /// <summary>
        /// The sphere is centred on the landing point, not the ball's current position. An entity
        /// whose GameObject has several colliders is listed once per collider. Targets are filtered
        /// by CanAttackEntity.
        /// </summary>
        protected Entity[] GetAttackableEntity(float radius)
        {
            var entities = new List<Entity>();
            var colliders = Physics.OverlapSphere(_targetPosition, radius);
            
            foreach(var collider in colliders)
            {
                var entity = collider.GetComponent<Entity>();                
                if(entity != null && CanAttackEntity(entity.CurrentType))
                    entities.Add(entity);
            }

            return entities.ToArray();
        }

        /// <summary>
        /// The marker is stored so that StopDropPointEffect can stop this instance on impact.
        /// </summary>
        protected void PlayDropPointEffect(float radius)
        {
            var vfx = EffectManager.Instance.CreateVFX(_dropPointEffectPrefab, _targetPosition);
            vfx.SetActive(true);
            _currentDropPointEffect = vfx.GetComponent<DropEffectVFX>();
            _currentDropPointEffect.Setup(radius);
            _currentDropPointEffect.PlayEffect();
        }

        protected void StopDropPointEffect()
        {
            if(_currentDropPointEffect)
                _currentDropPointEffect.StopEffect();
        }

        /// <summary>
        /// The explosion prefab is optional. It is sized to the same AttackRadius used for the
        /// damage overlap and is not stored.
        /// </summary>
        private void PlayAttackEffect()
        {
            if(_explosionEffectPrefab)
            {
                var vfx = EffectManager.Instance.CreateVFX(_explosionEffectPrefab, _targetPosition);
                vfx.SetActive(true);
                var effect = vfx.GetComponent<DropEffectVFX>();
                effect.Setup(_projectileDamageStat.AttackRadius);
                effect.PlayEffect();
            }
        }

        /// <summary>
        /// The body is mirrored by the sign of x, and x = 0 counts as negative. Abs keeps the
        /// original scale magnitude, so repeated flips do not compound.
        /// </summary>
        private void Flip(float x)
        {
            if(_bodyTransform)
            {
                var scale = _bodyTransform.localScale;
                var sign = x > 0 ? 1 : -1;
                scale.x = Mathf.Abs(scale.x) * sign;
                _bodyTransform.localScale = scale;
            }
        }

        /// <summary>
        /// The whole damage pass sits between the accessibility Begin and End calls for this
        /// projectile.
        /// </summary>
        private void OnAttack()
        {
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);

            var entities = GetAttackableEntity(_projectileDamageStat.AttackRadius);
            // Base damage is rounded up: Damage 10 with multiplier 1.25 gives 12.5, which becomes
            // 13.
            var baseDamage = Mathf.CeilToInt(_projectileDamageStat.Damage * DamageMultiplier);
            // Without an ICriticalDieStat component, the lifted comparison `rate < null` is false,
            // so critical hits never turn into instant kills.
            var criticalDieStat = GetComponent<ICriticalDieStat>();

            // The sound plays on landing even when nothing is hit.
            if(_hitSoundVFX != null)
            {
                SoundManager.Instance.PlaySound(_hitSoundVFX.Key);
            }

            var knockbackTargets = new List<Character>();
            var hasHitCharacter = false;
            foreach(var entity in entities)
            {
                var character = entity.GetComponent<Character>();
                var damage = GetDamage(baseDamage, _projectileDamageStat.CriticalRate, character.DefenceRate);
                // unmute starts true, so a critical-die kill still counts for feedback, knockback
                // and progress.
                var unmute = true;
                var isCriticalDie = false;

                // 判斷是否需要秒殺
                if (damage.IsCriticalHit)
                {
                    var rate = Random.value;
                    if (rate < criticalDieStat?.CriticalDieRate)
                    {
                        character.TakeMaxDamage(true);
                        isCriticalDie = true;
                    }
                }

                if (!isCriticalDie)
                {
                    // TakeDamage's return value decides whether this hit counts for effects,
                    // feedback, knockback and progress.
                    unmute = character.TakeDamage(damage.Damage, damage.IsCriticalHit, true);
                    if (unmute && !character.Ignore && _effectStat != null)
                    {
                        // Effects apply only to counted, non-ignored hits. A critical-die kill
                        // skips effects.
                        var effectStatDatas = _effectData.Get(_effectStat.EffectCount);
                        HandleCharacterEffectState(effectStatDatas, character, _effectStat.EffectRate);
                    }
                }

                // hasHitCharacter becomes true when at least one counted hit occurs.
                hasHitCharacter |= unmute;
                // Characters that were knocked back are collected for the area stiff setup below.
                if (unmute && TryKnockback(character, _direction, _targetPosition))
                    knockbackTargets.Add(character);

                // Progress counts only for player weapons while the game is running. A target at
                // zero or less health counts as a kill, otherwise as a projectile hit.
                if (unmute && CheckPlayerCharacter() && !GameLevelManager.Instance.IsGameOver)
                {
                    if (character.CurrentHealth <= 0)
                        GameLevelManager.Instance.AddKillProgressLevel01();
                    else
                        GameLevelManager.Instance.AddProjectileHitProgressLevel01();
                }
            }

            if(hasHitCharacter)
                _hitFeedback.Play();

            if (_areaEffectStateStat != null)
            {
                // Area setups use the ball's current position flattened to 0.5, not
                // _targetPosition. After landing, the ball sits just below that height.
                var pos = transform.position;
                pos.y = 0.5f;
                _areaEffectStateStat.Setup(pos, _effectData);
            }

            if (_areaStiffStateStat != null)
            {
                var pos = transform.position;
                pos.y = 0.5f;
                _areaStiffStateStat.Setup(pos, knockbackTargets);
            }

            LegendOfMortalAccessibilityMod.AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
        }
        
        /// <summary>
        /// Returns true for every effect type except Chaos.
        /// </summary>
        private bool HasAreaEffectDamage(WeaponEffectType type)
        {
            return type != WeaponEffectType.Chaos;
        }
    }
}
