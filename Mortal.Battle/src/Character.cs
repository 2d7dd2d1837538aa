/*
 * Runs a battle character. Awake gathers the sibling components. Defence, dodge and reflect rates
 * are computed from level data plus stat multipliers. TakeDamage runs a fixed sequence: the ignore
 * check, the zero-HP check, an optional dodge roll and the max-damage override, then the popup,
 * the flash, the damage event, the accessibility notice, the health change and reflection back to
 * the attacker. Knockback builds up in an impact vector that Update moves through the
 * CharacterController and decays every frame. A coroutine started in Start heals once per second
 * through RestoreHealth, which stays idle until Start has cached the level manager.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Mortal.Battle
{
    public class Character : MonoBehaviour
    {
        public readonly float ReachDistance = 0.3f;
        /// <summary>
        /// Both events start with an empty handler, so they can be invoked with no subscribers
        /// without a null check.
        /// </summary>
        public event Action OnRemove = () => { };
        public event Action OnTakeDamage = () => { };

        [Header("Ready Setting")]
        [SerializeField]
        protected Transform _readyPoint;
        [SerializeField]
        private Vector3 _outsidePosition = Vector3.zero;

        [SerializeField]
        private DefenceLevelData _defenceLevel;
        [SerializeField]
        [NaughtyAttributes.Label("閃避等級(可不設定)")]
        private DodgeLevelData _dodgeLevel;
        [SerializeField]
        [NaughtyAttributes.Label("反傷等級(可不設定)")]
        private ReflectLevelData _reflectLevel;

        [Header("Stat Multiplier")]
        [SerializeField]
        private CharacterStatMultiplier _attackMultiplier;
        [SerializeField]
        private CharacterStatMultiplier _defenceMultiplier;
        [SerializeField]
        private CharacterStatMultiplier _dodgeMultiplier = new();
        [SerializeField]
        private CharacterStatMultiplier _reflectMultiplier = new();

        [Header("回血")]
        [SerializeField]
        [NaughtyAttributes.Label("數值轉換來源")]
        private Core.StatConvertCollectionData _restoreHpConvertData;
        [SerializeField]
        [NaughtyAttributes.Label("預設值")]
        private int _defaultRestoreHealth;

        [SerializeField]
        private Transform _effectPoint;
        [SerializeField]
        private CharacterAnimation _characterAnimation;
        [SerializeField]
        private CharacterAnimationEvent _characterAnimationEvent;

        /// <summary>
        /// When set, TakeDamage replaces whatever damage it is given with Health.MaxHealth.
        /// </summary>
        private bool _takeMaxDamage;
        /// <summary>
        /// Divides knockback force in AddImpact: a unit direction with force 6 adds a length of 2
        /// to the impact.
        /// </summary>
        private float _mass = 3f;
        private Vector3 _currentImpact = Vector3.zero;

        // 元件
        private Entity _entity;
        private CharacterHealth _characterHealth;
        private CharacterMovement _characterMovement;
        private CharacterController _characterController;
        private CharacterUI _characterUI;
        private CharacterStateEffect _characterStateEffect;

        // Manager
        private GameLevelManager _gameLevelManager;

        // 狀態
        public bool ActionProcessing { get; set; }
        public bool LoseControl { get; set; }
        public bool IsDead { get; set; }
        private bool _ignore;
        public bool Ignore
        {
            // Reads true while EventInvincible is set, so assigning Ignore = false does not end
            // event invincibility.
            get { return _ignore || EventInvincible; }
            set { _ignore = value; }
        }
        public bool EventInvincible { get; set; }

        // 取得
        public Transform ReadyPoint { get => _readyPoint; }
        public Vector3 OutsidePosition { get => _outsidePosition; }
        public Transform EffectPoint { get => _effectPoint; }
        public CharacterHealth Health { get => _characterHealth; }
        public CharacterMovement Movement { get => _characterMovement; }
        public CharacterAnimation Animation { get => _characterAnimation; }
        public CharacterUI CharacterUI { get => _characterUI; }
        public CharacterStateEffect StateEffect { get => _characterStateEffect; }
        public Entity Entity { get => _entity; }
        // 防禦率
        public float DefenceRate
        {
            get
            {
                // Defence is only floored at 0, while dodge and reflect are clamped to 0..1: level
                // 0.5 plus increment 0.8 gives 1.3. _defenceLevel has no null check and must be
                // assigned.
                return Mathf.Max(_defenceLevel.Current + _defenceMultiplier.TotalIncrement - _defenceMultiplier.TotalDecrement, 0f);
            }
        }
        public float DodgeRate
        {
            get
            {
                // The dodge level is optional; without it only the multipliers give a chance: 0 +
                // 0.2 − 0.05 = 0.15.
                var baseRate = _dodgeLevel != null ? _dodgeLevel.Current : 0f;
                return Mathf.Clamp01(baseRate + _dodgeMultiplier.TotalIncrement - _dodgeMultiplier.TotalDecrement);
            }
        }
        public float ReflectRate
        {
            get
            {
                var baseRate = _reflectLevel != null ? _reflectLevel.Current : 0f;
                // The clamp caps reflection at the full incoming damage.
                return Mathf.Clamp01(baseRate + _reflectMultiplier.TotalIncrement - _reflectMultiplier.TotalDecrement);
            }
        }
        public int CurrentHealth { get => _characterHealth.CurrentHealth; }
        public CharacterStatMultiplier AttackMultiplier { get => _attackMultiplier; }
        public CharacterStatMultiplier DefenceMultiplier { get => _defenceMultiplier; }
        public CharacterStatMultiplier DodgeMultiplier { get => _dodgeMultiplier; }
        public CharacterStatMultiplier ReflectMultiplier { get => _reflectMultiplier; }

        private Coroutine _restoreHpCoroutine;

        private void Awake()
        {
            // Each of these is looked up on this same GameObject; a missing component leaves its
            // field and accessor null.
            _entity = GetComponent<Entity>();
            _characterHealth = GetComponent<CharacterHealth>();
            _characterMovement = GetComponent<CharacterMovement>();
            _characterController = GetComponent<CharacterController>();
            _characterUI = GetComponent<CharacterUI>();
            _characterStateEffect = GetComponent<CharacterStateEffect>();

            // Death is driven by the animation event; this handler is removed again in OnDestroy,
            // and _characterAnimationEvent must be assigned in the inspector.
            _characterAnimationEvent.OnDie += CharacterDieHandler;

            // The defence level is set up unconditionally, while dodge and reflect levels are set
            // up only when present.
            _defenceLevel.Setup();
            if (_dodgeLevel != null)
            {
                _dodgeLevel.Setup();
            }
            if (_reflectLevel != null)
            {
                _reflectLevel.Setup();
            }
            // Resets each multiplier's base values and clears its keyed modifiers, so every
            // instance starts from its configured defaults.
            _attackMultiplier.Init();
            _defenceMultiplier.Init();
            _dodgeMultiplier.Init();
            _reflectMultiplier.Init();

            IsDead = false;
            Ignore = false;
        }

        private void Start()
        {
            // RestoreHealth returns early while this is null, so no healing happens before Start.
            _gameLevelManager = GameLevelManager.Instance;
            // The handle is kept so OnDestroy can stop the healing loop.
            _restoreHpCoroutine = StartCoroutine(StartRestoreHp());
        }

        private void Update()
        {
            OnImpact();
        }

        private void OnEnable()
        {
            if (_restoreHpConvertData != null)
            {
                // Recomputed on every enable, overwriting the inspector default heal; for example,
                // a summary of 2.6 heals 3 per second.
                _defaultRestoreHealth = Mathf.RoundToInt(_restoreHpConvertData.GetSummary());
            }
        }

        private void OnDestroy()
        {
            _characterAnimationEvent.OnDie -= CharacterDieHandler;
            _gameLevelManager = null;

            if (_restoreHpCoroutine != null)
            {
                StopCoroutine(_restoreHpCoroutine);
                _restoreHpCoroutine = null;
            }
        }

        /// <summary>
        /// Die and Remove do the same thing: notify OnRemove listeners, then destroy the
        /// GameObject.
        /// </summary>
        public void Die()
        {
            OnRemove();
            Destroy(gameObject);
        }

        public void Remove()
        {
            OnRemove();
            Destroy(gameObject);
        }

        public void AddImpact(Vector3 direction, float force)
        {
            // Ignored characters receive no knockback.
            if (Ignore) return;

            // Impacts add up, so several hits in a row push harder until OnImpact decays them.
            _currentImpact += direction * force / _mass;
        }

        public void SetTakeMaxDamage(bool status)
        {
            _takeMaxDamage = status;
        }

        public void SetReadyPoint(Transform point)
        {
            _readyPoint = point;
        }

        /// <summary>
        /// 扣血。回傳 false 代表本次攻擊被閃避（閃避等級判定成功時）。
        /// </summary>
        public bool TakeDamage(int damage, bool isCriticalHit = false, bool canDodge = false, Character attacker = null)
        {
            // Ignored hits still return true. A dodge, or a body already at 0 HP, returns false.
            if (Ignore) return true;

            // A body already at 0 HP returns false, the same value a dodge returns, so callers
            // cannot tell the two apart.
            if (_characterHealth.CurrentHealth <= 0) return false;

            // A dodge roll happens only when the caller allows it; reflected hits and
            // TakeMaxDamage never allow one.
            if (canDodge && TryDodge()) return false;

            if (_takeMaxDamage)
            {
                damage = Health.MaxHealth;
            }

            // 傷害處理
            var inGameOver = GameLevelManager.Instance.IsGameOver;
            var displayUI = GameLevelManager.Instance.DisplayUI;
            // Negated because ModifyHealth adds its argument; damage popups therefore show
            // negative numbers and heals positive ones.
            var modifyDamage = damage * -1;

            // During game over nothing changes, yet the method still reports the hit as landed.
            if (!inGameOver)
            {
                if (displayUI)
                    DisplayDamagePopup(modifyDamage, isCriticalHit);

                // White has alpha 1, so CharacterAnimation fades the flash out over the following
                // frames.
                Animation.SetFlashColor(Color.white);
                OnTakeDamage();
                LegendOfMortalAccessibilityMod.AccessibilityRuntime.NotifyRealtimePlayerDamage(this, damage, attacker);
                _characterHealth.ModifyHealth(modifyDamage);

                // Runs after this character's health has changed, so reflection cannot undo the
                // hit it answers.
                ReflectDamage(damage, attacker);
            }
            return true;
        }

        /// <summary>
        /// Every exit path closes the accessibility reflection bracket that the first line opens.
        /// The reflected hit carries no attacker, so the attacker's own reflection stops at the
        /// null check and damage never bounces back and forth.
        /// </summary>
        private void ReflectDamage(int damage, Character attacker)
        {
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.BeginRealtimeReflection(this);
            if (attacker == null || attacker == this || attacker.IsDead)
            {
                LegendOfMortalAccessibilityMod.AccessibilityRuntime.EndRealtimeReflection(this);
                return;
            }

            // Damage 40 with ReflectRate 0.25 reflects 10.
            var reflectDamage = Mathf.RoundToInt(damage * ReflectRate);
            // Small hits can round to nothing: 3 × 0.1 = 0.3 rounds to 0, and nothing is
            // reflected.
            if (reflectDamage <= 0)
            {
                LegendOfMortalAccessibilityMod.AccessibilityRuntime.EndRealtimeReflection(this);
                return;
            }
            attacker.TakeDamage(reflectDamage, false);
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.EndRealtimeReflection(this);
        }

        private bool TryDodge()
        {
            var rate = DodgeRate;
            // Random.value falls in 0..1, so a rate of 0.3 dodges about 30% of hits; a zero rate
            // never rolls.
            if (rate <= 0f || UnityEngine.Random.value >= rate) return false;
            if (!GameLevelManager.Instance.IsGameOver && GameLevelManager.Instance.DisplayUI) DisplayDodgePopup();
            return true;
        }

        public void TakeMaxDamage(bool isCriticalHit = false)
        {
            // No attacker is passed and dodging stays off, so this hit is never dodged and never
            // reflected.
            var damage = Health.MaxHealth;
            TakeDamage(damage, isCriticalHit);
        }

        private void CharacterDieHandler()
        {
            Die();
        }

        private void OnImpact()
        {
            // The controller moves only while control is kept and the impact is longer than 0.2,
            // but the decay below runs every frame regardless.
            if (!LoseControl && _currentImpact.magnitude > 0.2f)
                _characterController.Move(_currentImpact * Time.deltaTime);

            // At 60 frames per second, 5 × deltaTime removes about 8% of the remaining impact per
            // frame.
            _currentImpact = Vector3.Lerp(_currentImpact, Vector3.zero, 5 * Time.deltaTime);
        }

        private IEnumerator StartRestoreHp()
        {
            // A single WaitForSeconds is reused to avoid allocating one per tick.
            var waitForSeconds = new WaitForSeconds(1f);
            while (true)
            {
                // The first heal attempt happens immediately at Start, then once per second until
                // the coroutine is stopped or the object is destroyed.
                RestoreHealth(_defaultRestoreHealth);
                yield return waitForSeconds;
            }
        }

        public void RestoreHealth(int amount)
        {
            // Heals nothing for non-positive amounts, dead characters, game over, a level that is
            // not ready, or full health, so a full character shows no popup.
            if (amount <= 0) return;
            if (IsDead) return;
            if (_gameLevelManager == null || _gameLevelManager.IsGameOver) return;
            if (!_gameLevelManager.IsReady) return;
            if (_characterHealth.CurrentHealthPct >= 1f) return;

            Debug.Log($"{name} restore HP");

            if (_gameLevelManager.DisplayUI) DisplayDamagePopup(amount, false);
            _characterHealth.ModifyHealth(amount);
        }

        private void DisplayDamagePopup(int value, bool critical)
        {
            // Popups appear slightly right of and above the character's origin.
            var position = transform.position;
            position.x += 0.1f;
            position.y += 1.5f;

            Core.GenericObjectPool<DamagePopup>.Instance.Get()
            .Setup(position, value, critical);
        }

        private void DisplayDodgePopup()
        {
            // Accessibility: announce the dodge before the visual popup.
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.NotifyRealtimeDodge(this);

            var position = transform.position;
            position.x += 0.1f;
            position.y += 1.5f;

            // The dodge popup shows localized text instead of a number.
            var localeResolver = Core.LocalizationManager.Instance.LocaleResolver;
            var text = localeResolver.GetString("System/BattleDodge");
            Core.GenericObjectPool<DamagePopup>.Instance.Get()
            .SetupText(position, text);
        }
    }
}
