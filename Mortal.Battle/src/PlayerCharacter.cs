/*
 * Drives the player's combat actions: animation events raised by _animationEvent call the handlers
 * here, and the handlers do the hit tests, hand off to the three weapons, or adjust the two
 * progress flags. Awake gathers the sibling Character, PlayerController, CharacterMana and
 * CharacterHealth components and subscribes every handler; OnDestroy removes the same
 * subscriptions. Start then sets up the weapons and radius effects, which is why it must run after
 * Awake. The special attacks and block test a facing cone worked out from the animation root's X
 * scale. The CanX checks only compare mana with a cost and never subtract it.
 */
using NaughtyAttributes;
using Mortal.Core;
using System.Collections;
using UnityEngine;

namespace Mortal.Battle {
    public class PlayerCharacter : MonoBehaviour, IMeleeCharacter {
        /// <summary>
        /// Subtracted from _progressLevel_02 on every hit the character reports through
        /// OnTakeDamage; with the default of 20, three hits lower the state by 60.
        /// </summary>
        [SerializeField, Label("被攻擊消耗反相積極度")]
        private int _takeDamageProgressValue = 20;

        /// <summary>
        /// Its summary value is what SetActionSpeed pushes to the character's animation.
        /// </summary>
        [SerializeField] private StatConvertCollectionData _actionSpeed;
        /// <summary>
        /// Source of the animation events that drive every attack, talk, shield, block and
        /// end-of-action handler below.
        /// </summary>
        [SerializeField] private PlayerAnimationEvent _animationEvent;

        /// <summary>
        /// Not read or written anywhere in this class; only _progressLevel_02 is changed here.
        /// </summary>
        [SerializeField, Label("正向積極度")] private FlagData _progressLevel_01;
        /// <summary>
        /// Raised by TalkHandler and lowered by TakeDamageHandler, with no clamping in this class.
        /// </summary>
        [SerializeField, Label("反向積極度")] private FlagData _progressLevel_02;

        #region 動作相關
        [Header("近戰"), SerializeField] private WarriorWeapon _warriorWeapon;
        [SerializeField, Label("衝刺消耗氣力")] private int _costDodge = 25;
        [SerializeField, Label("衝刺時間")] private float _maxDashSeconds = 1f;
        [SerializeField, Label("近戰消耗氣力")] private int _costAttack1 = 10;
        [SerializeField, Label("近戰攻擊時間")] private float _meleeAttackSeconds = 1f;
        [SerializeField, Label("攻擊範圍角度")] private float _attackRangeAngle = 15f;
        [SerializeField, Label("攻擊半徑")] private float _attackRadius = 1f;

        [Header("平射"), SerializeField] private RangerWeapon _rangerWeapon;
        [SerializeField, Label("平射消耗氣力")] private int _costAttack2 = 10;
        [SerializeField, Label("平射攻擊時間")] private float _rangerAttackSeconds = 1f;

        [Header("拋射"), SerializeField] private HunterWeapon _hunterWeapon;
        [SerializeField, Label("拋射偵測特效")] private DropEffectVFX _hunterRadiusVFX;
        [SerializeField, Label("集氣特效")] private ParticleSystem _chargeVFX;
        [SerializeField, Label("拋射消耗氣力")] private int _costAttack3 = 10;
        [SerializeField, Label("拋射攻擊時間")] private float _hunterAttackSeconds = 1f;
        [SerializeField, Label("拋射偵測角度")] private float _hunterSearchAngle = 75f;
        [SerializeField, Label("拋射偵測半徑")] private float _hunterSearchRadius = 10f;

        [SerializeField, Label("嘴攻範圍特效")] private DropEffectVFX _talkRadiusVFX;
        [SerializeField, Label("嘴攻粒子")] private ParticleSystem _talkParticleVFX;
        [Header("嘴攻"), SerializeField, Label("嘴攻消耗氣力")] private int _costTalk = 20;
        [SerializeField, Label("提升正向積極度")] private int _talkProgressValuePerEnemy = 3;
        [SerializeField, Label("嘴攻範圍半徑")] private float _talkRadius = 5f;
        [SerializeField, Label("嘴功碰撞層級")] private LayerMask _talkLayerMask;

        /// <summary>
        /// Base damage for both special attack handlers before the attack multiplier is applied and
        /// the result is rounded up.
        /// </summary>
        [Header("奮力一擊"), SerializeField, Label("傷害")] private int _specialAttackDamage = 50;
        [SerializeField, Label("攻擊煙塵1")] private ParticleSystem _attackDustVFX_1;
        [SerializeField, Label("聚氣")] private ParticleSystem _chargeVFX_2;
        [SerializeField, Label("刀光1")] private ParticleSystem _bladeVFX_1;
        [SerializeField, Label("刀光2")] private ParticleSystem _bladeVFX_2;
        /// <summary>
        /// Passed to WeaponUtils.GetDamage as the critical chance for both special attack handlers.
        /// </summary>
        [SerializeField, Label("爆擊率")] private float _specialAttackCritical = 0.3f;
        [SerializeField, Label("碰撞層級")] private LayerMask _specialAttackLayer;
        [SerializeField, Label("攻擊半徑")] private float _specialAttackRadius = 2f;
        [SerializeField, Label("攻擊角度")] private float _specialAttackAngle = 90f;
        [SerializeField, Label("打擊特效")] private GameObject _specialAttackHitVFX;

        /// <summary>
        /// Total shield time, split by StartShieldSkill into a steady phase and a fixed 3-second
        /// fade phase.
        /// </summary>
        [Header("護體氣罩"), SerializeField, Label("持續時間")] private float _shieldDuration = 5f;
        [SerializeField, Label("特效")] private ParticleSystem _shieldVFX_1;
        [SerializeField, Label("淡化消失")] private ParticleSystem _shieldVFX_2;

        [Header("防禦"), SerializeField, Label("碰撞層級")] private LayerMask _blockLayer;
        [SerializeField, Label("半徑")] private float _blockRadius = 1f;
        [SerializeField, Label("角度")] private float _blockAngle = 90f;
        /// <summary>
        /// Strength passed to AddImpact for each target pushed by Block_Handler.
        /// </summary>
        [SerializeField, Label("擊退力道")] private float _blockForce = 1f;
        [SerializeField, Label("打擊特效")] private GameObject _blockHitVFX;
        [SerializeField, Label("發動特效")] private ParticleSystem _blockCastVFX;
        [SerializeField, Label("煙塵特效1")] private ParticleSystem _blockDustVFX_1;
        [SerializeField, Label("煙塵特效2")] private ParticleSystem _blockDustVFX_2;
        #endregion

        #region 音效
        [Header("聲音"), SerializeField] private SoundData _hurtSoundData;
        [SerializeField] private SoundData _dashSoundData;
        #endregion

        private Character _character;
        private CharacterMana _characterMana;
        private PlayerController _playerController;
        private float _currentDashTime;
        /// <summary>
        /// Holds only the most recent shield coroutine, so OnDestroy can stop that run.
        /// </summary>
        private Coroutine _shieldSkillCoroutine;

        /// <summary>
        /// Delegates to the Character component, so it and anything else reading
        /// Character.ActionProcessing see the same flag. AnimationEndHandler clears it.
        /// </summary>
        public bool ActionProcessing { get { return _character.ActionProcessing; } set { _character.ActionProcessing = value; } }
        public bool IsDash { get; set; }
        public bool TriggerSpecialAttack1 { get; set; }
        public bool TriggerShield { get; set; }
        public bool TriggerBlock { get; set; }

        #region 型態設定
        public Vector3 DashDirection { get; set; }
        /// <summary>
        /// Multiplied by Time.timeScale, not divided: with a time scale of 0.5 the default of 1
        /// second reports 0.5. The three attack timings below follow the same rule.
        /// </summary>
        public float MaxDashSeconds { get { return _maxDashSeconds * Time.timeScale; } }
        public float MeleeAttackSeconds { get { return _meleeAttackSeconds * Time.timeScale; } }
        public float RangerAttackSeconds { get { return _rangerAttackSeconds * Time.timeScale; } }
        public float HunterAttackSeconds { get { return _hunterAttackSeconds * Time.timeScale; } }
        public int CostDodge { get { return _costDodge; } }
        public int CostAttack1 { get { return _costAttack1; } }
        public int CostAttack2 { get { return _costAttack2; } }
        public int CostAttack3 { get { return _costAttack3; } }
        public int CostTalk { get { return _costTalk; } }
        public CharacterHealth Health { get; private set; }
        public CharacterMana Mana { get { return _characterMana; } }
        public PlayerController Controller { get { return _playerController; } }
        public Character Character { get { return _character; } }
        public SoundData DashSound { get { return _dashSoundData; } }
        #endregion

        public float AttackRadius { get { return _attackRadius; } }

        public float AttackRangeAngle { get { return _attackRangeAngle; } }

        public Vector3 CurrentDirection { get; set; }

        #region Unity事件

        /// <summary>
        /// Components are fetched from the same GameObject. They must exist before Start, which
        /// hands _character to the weapons.
        /// </summary>
        private void Awake() {
            _character = GetComponent<Character>();
            _playerController = GetComponent<PlayerController>();
            _characterMana = GetComponent<CharacterMana>();
            Health = GetComponent<CharacterHealth>();

            _character.OnTakeDamage += TakeDamageHandler;

            _animationEvent.OnAttack1 += Attack1Handler;
            _animationEvent.OnAttack2 += Attack2Handler;
            _animationEvent.OnAttack3 += Attack3Handler;
            _animationEvent.OnTalk += TalkHandler;
            _animationEvent.OnEnd += AnimationEndHandler;
            _animationEvent.OnSpecialAttack1 += SpecialAttack1_Handler;
            _animationEvent.OnSpecialAttack2 += SpecialAttack2_Handler;
            _animationEvent.OnShield += Shield_Handler;
            _animationEvent.OnBlock += Block_Handler;
        }

        /// <summary>
        /// The damage pass sits between Begin and End calls on the accessibility runtime. Targets
        /// are found in a sphere of _specialAttackRadius, then kept only if they lie within
        /// _specialAttackAngle of the facing direction.
        /// </summary>
        private void SpecialAttack1_Handler() {
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.BeginRealtimePlayerDamage();
            _bladeVFX_1.Play();

            // The facing comes from a probe point 5 units along X, scaled by RootScaleX. With a
            // scale of -1 the probe lies to the left, so the direction's x is negative and the
            // cone faces Vector3.left. Any other result picks Vector3.right.
            var center = transform.position;
            var characterScaleX = _character.Animation.RootScaleX;
            var direction = center;
            direction.x += characterScaleX * 5;
            var direction2 = direction.DirectionIgnoreUpAxis(transform.position);
            var characterDirection = direction2.x < 0 ? Vector3.left : Vector3.right;

            var colliders = Physics.OverlapSphere(center, _specialAttackRadius, _specialAttackLayer);
            foreach (var collider in colliders) {
                var entity = collider.GetComponent<Entity>();
                var direction3 = Vector3.Normalize(collider.transform.position - transform.position);
                var angle = direction3.GetAngle(characterDirection);

                // A hit needs an Entity other than the player's own, one the player's entity
                // reports as attackable, and a direction within the cone angle.
                if (entity != null && entity != _character.Entity &&
                    _character.Entity.CheckAttackableEntity(entity) && angle <= _specialAttackAngle) {
                    var character = entity.GetComponent<Character>();
                    // The damage is rounded up after scaling. For example, 50 × a rate of 1.25 =
                    // 62.5, which becomes 63 before GetDamage applies the critical chance and the
                    // defence rate.
                    var result = WeaponUtils.GetDamage(Mathf.CeilToInt(_specialAttackDamage * _character.AttackMultiplier.Rate), _specialAttackCritical, character.DefenceRate);
                    // If TakeDamage reports the hit did not land, the hit effect and progress
                    // credit are skipped for that target.
                    if (!character.TakeDamage(result.Damage, result.IsCriticalHit, false, null)) continue;

                    EffectManager.Instance.PlayVFX(_specialAttackHitVFX, character.EffectPoint.position, direction3);

                    // Credit is given only while the level is not over. Health at or below zero
                    // right after the hit counts as a kill; otherwise it counts as a hit.
                    if (!GameLevelManager.Instance.IsGameOver) {
                        if (character.CurrentHealth <= 0) {
                            GameLevelManager.Instance.AddKillProgressLevel01();
                        } else {
                            GameLevelManager.Instance.AddHitProgressLevel01();
                        }
                    }
                }
            }
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.EndRealtimePlayerDamage();
        }

        /// <summary>
        /// Same hit pass as SpecialAttack1_Handler, with the same damage, radius and angle; only
        /// the effects played first differ.
        /// </summary>
        private void SpecialAttack2_Handler() {
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.BeginRealtimePlayerDamage();
            _attackDustVFX_1.Play();
            _bladeVFX_2.Play();

            var center = transform.position;
            var characterScaleX = _character.Animation.RootScaleX;
            var direction = center;
            direction.x += characterScaleX * 5;
            var direction2 = direction.DirectionIgnoreUpAxis(transform.position);
            var characterDirection = direction2.x < 0 ? Vector3.left : Vector3.right;

            var colliders = Physics.OverlapSphere(center, _specialAttackRadius, _specialAttackLayer);
            foreach (var collider in colliders) {
                var entity = collider.GetComponent<Entity>();
                var direction3 = Vector3.Normalize(collider.transform.position - transform.position);
                var angle = direction3.GetAngle(characterDirection);

                if (entity != null && entity != _character.Entity &&
                    _character.Entity.CheckAttackableEntity(entity) && angle <= _specialAttackAngle) {
                    var character = entity.GetComponent<Character>();
                    var result = WeaponUtils.GetDamage(Mathf.CeilToInt(_specialAttackDamage * _character.AttackMultiplier.Rate), _specialAttackCritical, character.DefenceRate);
                    if (!character.TakeDamage(result.Damage, result.IsCriticalHit, false, null)) continue;

                    EffectManager.Instance.PlayVFX(_specialAttackHitVFX, character.EffectPoint.position, direction3);

                    if (!GameLevelManager.Instance.IsGameOver) {
                        if (character.CurrentHealth <= 0) {
                            GameLevelManager.Instance.AddKillProgressLevel01();
                        } else {
                            GameLevelManager.Instance.AddHitProgressLevel01();
                        }
                    }
                }
            }
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.EndRealtimePlayerDamage();
        }

        /// <summary>
        /// Mirrors every subscription made in Awake, so the Character and animation event sources
        /// keep no references to a destroyed player.
        /// </summary>
        private void OnDestroy() {
            _character.OnTakeDamage -= TakeDamageHandler;
            _animationEvent.OnAttack1 -= Attack1Handler;
            _animationEvent.OnAttack2 -= Attack2Handler;
            _animationEvent.OnAttack3 -= Attack3Handler;
            _animationEvent.OnTalk -= TalkHandler;
            _animationEvent.OnEnd -= AnimationEndHandler;
            _animationEvent.OnSpecialAttack1 -= SpecialAttack1_Handler;
            _animationEvent.OnSpecialAttack2 -= SpecialAttack2_Handler;
            _animationEvent.OnShield -= Shield_Handler;
            _animationEvent.OnBlock -= Block_Handler;

            if (_shieldSkillCoroutine != null) {
                StopCoroutine(_shieldSkillCoroutine);
            }
        }

        /// <summary>
        /// Runs after Awake, so _character is already set. The two radius effects are sized to
        /// match the hunter search radius and the talk radius used in the hit tests.
        /// </summary>
        private void Start() {
            _warriorWeapon.Setup(this, _character);
            _rangerWeapon.Setup(_character);
            _hunterWeapon.Setup(_character);

            _hunterRadiusVFX.Setup(_hunterSearchRadius);
            _talkRadiusVFX.Setup(_talkRadius);
        }

        /// <summary>
        /// Editor-only outline of the talk radius, drawn while the object is selected.
        /// </summary>
        private void OnDrawGizmosSelected() {
            Gizmos.DrawWireSphere(transform.position, _talkRadius);
        }

        #endregion

        /// <summary>
        /// Each shield event starts a new coroutine and overwrites the stored handle.
        /// </summary>
        private void Shield_Handler() {
            _shieldSkillCoroutine = StartCoroutine(StartShieldSkill());
        }

        /// <summary>
        /// Uses the same facing cone as the special attacks but with its own radius, angle and
        /// layer mask. Targets are pushed away from the player along direction3 instead of damaged.
        /// </summary>
        private void Block_Handler() {
            _blockCastVFX.Play();
            _blockDustVFX_1.Play();
            _blockDustVFX_2.Play();

            var center = transform.position;
            var characterScaleX = _character.Animation.RootScaleX;
            var direction = center;
            direction.x += characterScaleX * 5;
            var direction2 = direction.DirectionIgnoreUpAxis(transform.position);
            var characterDirection = direction2.x < 0 ? Vector3.left : Vector3.right;

            var colliders = Physics.OverlapSphere(center, _blockRadius, _blockLayer);
            foreach (var collider in colliders) {
                var entity = collider.GetComponent<Entity>();
                var direction3 = Vector3.Normalize(collider.transform.position - transform.position);
                var angle = direction3.GetAngle(characterDirection);

                if (entity != null && entity != _character.Entity &&
                    _character.Entity.CheckAttackableEntity(entity) && angle <= _blockAngle) {
                    var character = entity.GetComponent<Character>();
                    character.AddImpact(direction3, _blockForce);

                    EffectManager.Instance.PlayVFX(_blockHitVFX, character.EffectPoint.position, direction3);
                }
            }
        }

        #region 動作處理
        /// <summary>
        /// Called at the end of an action animation. It clears the shared processing flag.
        /// </summary>
        private void AnimationEndHandler() {
            ActionProcessing = false;
        }

        /// <summary>
        /// Reads the collection's summary each time it is called, so it must be called again after
        /// the underlying stats change.
        /// </summary>
        public void SetActionSpeed() {
            var speed = _actionSpeed.GetSummary();
            _character.Animation.SetActionSpeed(speed);
        }

        /// <summary>
        /// Gives the warrior weapon the flattened direction toward a point 5 units ahead on the
        /// facing side.
        /// </summary>
        private void Attack1Handler() {
            var center = transform.position;
            var characterScaleX = _character.Animation.RootScaleX;
            var direction = center;
            direction.x += characterScaleX * 5;

            _warriorWeapon.Attack(direction.DirectionIgnoreUpAxis(transform.position));
        }

        /// <summary>
        /// Unlike Attack1Handler, this passes the probe point itself rather than a direction,
        /// together with the multiplier's ModifierRate.
        /// </summary>
        private void Attack2Handler() {
            var center = transform.position;
            var characterScaleX = _character.Animation.RootScaleX;
            var direction = center;
            direction.x += characterScaleX * 5;

            _rangerWeapon.Attack(direction, _character.AttackMultiplier.ModifierRate);
        }

        /// <summary>
        /// Facing is a bare X vector from RootScaleX. The scan starts half a unit above the
        /// character's position.
        /// </summary>
        private void Attack3Handler() {
            var forward = new Vector3(Character.Animation.RootScaleX, 0f, 0f);

            // Filters raycast hits to entities the player is allowed to attack; other colliders
            // are ignored by the detection.
            bool func(RaycastHit castHit) {
                var target = castHit.collider.GetComponent<Entity>();
                return target != null && Character.Entity.CheckAttackableEntity(target);
            }

            var isSuccess = PhysicsUtils.AngleRaycastDetection(_character.transform.position + Vector3.up * 0.5f, forward,
                _hunterSearchRadius, _hunterSearchAngle, out var hit, func);
            // If no valid target lies within _hunterSearchRadius and _hunterSearchAngle, nothing
            // is fired and no target is chosen.
            if (isSuccess) {
                var position = hit.collider.transform.position;
                // Aims at the hit collider's transform position, not at the raycast hit point.
                _hunterWeapon.Attack(position, _character.AttackMultiplier.ModifierRate);
            }
        }

        /// <summary>
        /// Every DetectPlayer found in range has its detect time set to the maximum.
        /// </summary>
        private void TalkHandler() {
            var colliders = Physics.OverlapSphere(transform.position, _talkRadius, _talkLayerMask);
            if (colliders.Length > 0) {
                foreach (var collider in colliders) {
                    var detectPlayer = collider.GetComponent<DetectPlayer>();
                    if (detectPlayer != null) {
                        detectPlayer.SetDetectTimeToMax();
                    }
                }

                // The gain counts every collider returned by the layer-masked overlap, including
                // those without DetectPlayer. For example, 4 colliders × 3 = 12 added to the
                // state.
                var progressValue = colliders.Length * _talkProgressValuePerEnemy;
                _progressLevel_02.State += progressValue;
            }
        }

        /// <summary>
        /// Shakes the camera and lowers _progressLevel_02 by _takeDamageProgressValue for each
        /// damage event.
        /// </summary>
        private void TakeDamageHandler() {
            CameraShake.Instance.Shake(1f);
            _progressLevel_02.State -= _takeDamageProgressValue;
        }

        /// <summary>
        /// Moves the music low-pass to 90 quickly, holds for 1 second of scaled time, then fades it
        /// back to 0 over the longer fade-out value passed to SoundManager.
        /// </summary>
        private IEnumerator FadeMusicLowpass() {
            int fadeIn = 100;
            int fadeOut = 2000;
            float time = 1f;
            SoundManager.Instance.FadeMusicLowPass(90, fadeIn);
            yield return new WaitForSeconds(time);
            SoundManager.Instance.FadeMusicLowPass(0, fadeOut);
        }

        #endregion

        private void Update() {
          
        }

        #region 能力判斷
        /// <summary>
        /// Each check passes when mana equals the cost: 10 mana with a cost of 10 returns true.
        /// Mana is not deducted here.
        /// </summary>
        public bool CanDodge() {
            return Mana.CurrentMana >= _costDodge;
        }

        public bool CanAttack1() {
            return Mana.CurrentMana >= _costAttack1;
        }

        public bool CanAttack2() {
            return Mana.CurrentMana >= _costAttack2;
        }

        public bool CanAttack3() {
            return Mana.CurrentMana >= _costAttack3;
        }

        public bool CanTalk() {
            return Mana.CurrentMana >= _costTalk;
        }
        #endregion

        #region 角色視覺特效
        /// <summary>
        /// Plays the particle burst and the radius ring that Start sized to _talkRadius.
        /// </summary>
        public void PlayTalkVFX() {
            _talkParticleVFX.Play();
            _talkRadiusVFX.PlayEffect();
        }
        
        public void PlayCharge2_VFX() {
            _chargeVFX_2.Play();
        }

        public void StartChargeVFX() {
            _chargeVFX.Play();
        }

        /// <summary>
        /// Stop is called only while the charge effect is playing.
        /// </summary>
        public void StopChargeVFX() {
            if (_chargeVFX.isPlaying) {
                _chargeVFX.Stop();
            }
        }

        public void StartHunterRadiusVFX() {
        }

        public void StopHunterRadiusVFX() {
        }

        /// <summary>
        /// The steady phase lasts _shieldDuration minus 3 seconds, and the fade phase lasts 3
        /// seconds. The default 5 gives 2 seconds steady, then 3 seconds fading, with Ignore set on
        /// the character for the whole span. A duration of 3 or less makes the first wait
        /// non-positive, so the fade starts almost at once but still lasts 3 seconds.
        /// </summary>
        private IEnumerator StartShieldSkill() {
            var finalDuration = 3f;
            var firstDuration = _shieldDuration - finalDuration;
            _shieldVFX_1.Play();
            _character.Ignore = true;
            yield return new WaitForSeconds(firstDuration);
            _shieldVFX_1.Stop();
            _shieldVFX_2.Play();
            yield return new WaitForSeconds(finalDuration);
            _shieldVFX_2.Stop();
            // Cleared only when the coroutine finishes. A run stopped in OnDestroy never reaches
            // this line.
            _character.Ignore = false;
        }
        #endregion
    }
}
