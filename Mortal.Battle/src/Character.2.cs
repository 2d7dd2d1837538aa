/*
 * Runs one battle character: it tracks impact knockback, takes damage, regenerates health and
 * removes itself on death. Awake gathers the sibling components and links the animation's death
 * event to Die. Start begins a one-second health regen loop that depends on GameLevelManager
 * state. Update applies and decays the accumulated impact every frame. TakeDamage and the regen
 * loop both change health through CharacterHealth.ModifyHealth and show their signed amount
 * through pooled popups. The Ignore flag blocks impacts and damage.
 */
using Mortal.Core;
using System;
using System.Collections;
using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// 負責角色行為
    /// </summary>
    public class Character : MonoBehaviour
    {
        #region Parameter

        /// <summary>
        /// Starts with an empty handler so it can be raised without a null check. Die and Remove
        /// raise it just before the GameObject is destroyed.
        /// </summary>
        public event Action OnRemove = () => { };

        /// <summary>
        /// Raised inside TakeDamage before health is reduced, so handlers still read the pre-hit
        /// CurrentHealth.
        /// </summary>
        public event Action OnTakeDamage = () => { };

        [HeaderAttribute("Ready Setting")]
        [SerializeField]
        protected Transform _readyPoint;

        /// <summary>
        /// 防禦等級
        /// </summary>
        [SerializeField]
        private DefenceLevelData _defenceLevel;

        [HeaderAttribute("Stat Multiplier")]
        // 攻擊加成
        [SerializeField]
        private CharacterStatMultiplier _attackMultiplier;

        // 防禦加成
        [SerializeField]
        private CharacterStatMultiplier _defenceMultiplier;

        [HeaderAttribute("回血")]
        /// <summary>
        /// 數值轉換加成資料庫
        /// </summary>
        [SerializeField]
        [NaughtyAttributes.Label("數值轉換來源")]
        private StatConvertCollectionData _restoreHpConvertData;

        /// <summary>
        /// 恢復血量
        /// </summary>
        [SerializeField]
        [NaughtyAttributes.Label("預設值")]
        private int _defaultRestoreHealth;

        /// <summary>
        /// 特效點
        /// </summary>
        [SerializeField]
        private Transform _effectPoint;

        /// <summary>
        /// Returned through OutsidePosition. It stays at the world origin unless it is set in the
        /// inspector.
        /// </summary>
        [SerializeField]
        private Vector3 _outsidePosition = Vector3.zero;

        /// <summary>
        /// 角色動畫播放
        /// </summary>
        [SerializeField]
        private CharacterAnimation _characterAnimation;

        /// <summary>
        /// 角色動畫播放 event 處理
        /// </summary>
        [SerializeField]
        private CharacterAnimationEvent _characterAnimationEvent;

        /// <summary>
        /// 衝擊重量
        /// </summary>
        private float _mass = 3.0f;

        /// <summary>
        /// 目前衝擊值
        /// </summary>
        private Vector3 _currentImpact = Vector3.zero;

        /// <summary>
        /// While true, TakeDamage replaces every incoming amount with MaxHealth.
        /// CharacterStateEffect clears it when the paralysis meter empties.
        /// </summary>
        private bool _takeMaxDamage = false;

        private Entity _entity;

        private CharacterHealth _characterHealth;

        private CharacterMovement _characterMovement;

        private CharacterController _characterController;

        private CharacterUI _characterUI;

        private CharacterStateEffect _characterStateEffect;

        private GameLevelManager _gameLevelManager;

        /// <summary>
        /// Kept so OnDestroy can stop the once-per-second regen loop.
        /// </summary>
        private Coroutine _restoreHpCoroutine;
        #endregion

        #region Getter
        /// <summary>
        /// 行為進行中
        /// </summary>
        public bool ActionProcessing { get; set; }

        /// <summary>
        /// 不能動
        /// </summary>
        public bool LoseControl { get; set; }

        /// <summary>
        /// 角色已死亡
        /// </summary>
        public bool IsDead { get; set; }

        /// <summary>
        /// 免疫攻擊
        /// </summary>
        public bool Ignore { get; set; }

        /// <summary>
        /// 待機位置
        /// </summary>
        public Transform ReadyPoint
        {
            get
            {
                return _readyPoint;
            }
        }

        /// <summary>
        /// 客死異鄉棲身處
        /// </summary>
        public Vector3 OutsidePosition
        {
            get
            {
                return _outsidePosition;
            }
        }

        /// <summary>
        /// 可攻擊距離
        /// </summary>
        public readonly float ReachDistance = 0.3f;

        /// <summary>
        /// 特效點
        /// </summary>
        public Transform EffectPoint
        {
            get
            {
                return _effectPoint;
            }
        }

        /// <summary>
        /// 角色血量
        /// </summary>
        public CharacterHealth Health
        {
            get
            {
                return _characterHealth;
            }
        }
        /// <summary>
        /// 角色移動
        /// </summary>
        public CharacterMovement Movement
        {
            get
            {
                return _characterMovement;
            }
        }
        /// <summary>
        /// 角色動畫
        /// </summary>
        public CharacterAnimation Animation
        {
            get
            {
                return _characterAnimation;
            }
        }
        /// <summary>
        /// UI 相關
        /// </summary>
        public CharacterUI CharacterUI
        {
            get
            {
                return _characterUI;
            }
        }

        /// <summary>
        /// 狀態效果
        /// </summary>
        public CharacterStateEffect StateEffect
        {
            get
            {
                return _characterStateEffect;
            }
        }

        /// <summary>
        /// 角色狀態
        /// </summary>
        public Entity Entity
        {
            get
            {
                return _entity;
            }
        }

        /// <summary>
        /// 防禦倍率
        /// </summary>
        public float DefenceRate
        {
            get
            {
                // 防禦等級
                float levelRate = (_defenceLevel.Current + _defenceMultiplier.Increment) - _defenceMultiplier.Decrement;
                // Floored at 0 rather than going negative. For example, level 2 with increment 0.5
                // and decrement 1 gives 1.5, while a decrement of 3 gives -0.5 and returns 0.
                if (levelRate > 0)
                {
                    return levelRate;
                }
                else
                {
                    return 0;
                }
            }
        }

        public int CurrentHealth
        {
            get
            {
                return _characterHealth.CurrentHealth;
            }
        }

        public CharacterStatMultiplier AttackMultiplier
        {
            get
            {
                return _attackMultiplier;
            }
        }

        public CharacterStatMultiplier DefenceMultiplier
        {
            get
            {
                return _defenceMultiplier;
            }
        }

        #endregion

        #region MonoBehaviour

        private void Awake()
        {
            // Every lookup is on this same GameObject, and any component that is missing leaves
            // its getter returning null.
            _entity = GetComponent<Entity>();
            _characterHealth = GetComponent<CharacterHealth>();
            _characterMovement = GetComponent<CharacterMovement>();
            _characterController = GetComponent<CharacterController>();
            _characterUI = GetComponent<CharacterUI>();
            _characterStateEffect = GetComponent<CharacterStateEffect>();
            // Death is driven by the animation event, so the object is destroyed when the death
            // animation raises OnDie. OnDestroy removes this subscription.
            _characterAnimationEvent.OnDie += CharacterDieHandler;

            _defenceLevel.Setup();

            // Init replaces the multipliers' live values with their defaults, so values set before
            // Awake do not survive.
            _attackMultiplier.Init();
            _defenceMultiplier.Init();

            IsDead = false;
            Ignore = false;
        }

        private void Start()
        {
            // The regen loop reads this reference on every tick, so it must be assigned before the
            // coroutine starts.
            _gameLevelManager = GameLevelManager.Instance;
            _restoreHpCoroutine = StartCoroutine(StartRestoreHp());
        }

        private void Update()
        {
            // Impact is applied and decayed once per frame.
            OnImpact();
        }

        private void OnEnable()
        {
            // 設定回血量
            if (_restoreHpConvertData != null)
            {
                // OnEnable runs before Start, so this amount is ready before the regen loop first
                // reads it. It is recomputed on every re-enable and rounded to the nearest int, so
                // 2.6 becomes 3.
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

        #endregion

        #region Public Method
        /// <summary>
        /// Die and Remove behave the same: they raise OnRemove so listeners can drop their
        /// references, then destroy the GameObject at the end of the frame.
        /// </summary>
        public void Die()
        {
            OnRemove();
            Destroy(gameObject);
        }

        /// <summary>
        /// 移除
        /// </summary>
        public void Remove()
        {
            OnRemove();
            Destroy(gameObject);
        }

        /// <summary>
        /// 增加衝擊
        /// </summary>
        /// <param name="direction"></param>
        /// <param name="force"></param>
        public void AddImpact(Vector3 direction, float force)
        {
            // An ignored impact is dropped, not stored for later.
            if (Ignore)
            {
                return;
            }

            // Impact accumulates as force divided by a mass of 3. For example, direction (1,0,0)
            // with force 6 adds (2,0,0), and repeated hits add up until OnImpact decays them.
            _currentImpact += direction * force / _mass;
        }

        /// <summary>
        /// 無條件扣除血量
        /// </summary>
        /// <param name="status"></param>
        public void SetTakeMaxDamage(bool status)
        {
            // The flag stays set until it is explicitly cleared, and every hit in the meantime
            // deals MaxHealth.
            _takeMaxDamage = status;
        }

        public void SetReadyPoint(Transform point)
        {
            _readyPoint = point;
        }

        /// <summary>
        /// 收到傷害
        /// </summary>
        /// <param name="damage"></param>
        public void TakeDamage(int damage, bool isCriticalHit)
        {
            // An immune character gets no popup, flash, event or health change.
            if (Ignore)
            {
                return;
            }

            // 血量已歸0
            if (_characterHealth.CurrentHealth <= 0)
            {
                // Once health is 0, later hits raise no popups or OnTakeDamage events.
                return;
            }

            // 無條件扣血
            if (_takeMaxDamage)
            {
                // This replaces even small hits. With MaxHealth 100, damage of 5 becomes 100.
                damage = Health.MaxHealth;
            }

            bool isGameOver = GameLevelManager.Instance.IsGameOver;
            bool displayUI = GameLevelManager.Instance.DisplayUI;

            // Damage arrives as a positive number and becomes a negative delta for ModifyHealth
            // and the popup, so 30 becomes -30.
            int newValue = damage * -1;

            // 遊戲未結束
            if (!isGameOver)
            {
                // 顯示傷害跳字
                if (displayUI)
                {
                    // Shows the negative value, for example -30.
                    DisplayDamagePopup(newValue, isCriticalHit);
                }

                // 播放閃色
                Animation.SetFlashColor(Color.white);

                // 受傷事件處理
                OnTakeDamage();

                // 血量增減
                LegendOfMortalAccessibilityMod.AccessibilityRuntime.NotifyRealtimePlayerDamage(
                    this,
                    damage);
                // Health changes last, after the flash and the event. ModifyHealth clamps the
                // result, so 30 damage against 20 health leaves 0. None of this block runs once
                // the game is over.
                _characterHealth.ModifyHealth(newValue);
            }
        }

        /// <summary>
        /// 無條件扣除當前血量
        /// </summary>
        /// <param name="isCriticalHit"></param>
        public void TakeMaxDamage(bool isCriticalHit)
        {
            // Passes MaxHealth as ordinary damage without setting _takeMaxDamage, so the Ignore
            // check and the zero-health check still apply.
            int health = Health.MaxHealth;
            TakeDamage(health, isCriticalHit);
        }
        #endregion

        #region Private Method

        private void CharacterDieHandler()
        {
            // Subscribed to the animation's OnDie in Awake.
            Die();
        }

        /// <summary>
        /// 衝擊
        /// </summary>
        private void OnImpact()
        {
            // 移動時不被衝擊
            if (!LoseControl && _currentImpact.magnitude > .2f)
            {
                // The character only moves when LoseControl is false and the impact is stronger
                // than 0.2. The Lerp decay below runs every frame regardless, so impact gathered
                // while LoseControl is true fades without moving the character. At a deltaTime of
                // 0.02, about 90% of the impact remains after each frame.
                _characterController.Move(_currentImpact * Time.deltaTime);
            }
            //consumes the impact energy each cycle
            _currentImpact = Vector3.Lerp(_currentImpact, Vector3.zero, 5 * Time.deltaTime);
        }

        private IEnumerator StartRestoreHp()
        {
            // A single wait object is reused for every tick.
            WaitForSeconds waitForSeconds = new WaitForSeconds(1.0f);

            while (true)
            {
                // The flags are read fresh on each tick, so regen pauses and resumes with the game
                // state.
                bool isGameOver = _gameLevelManager.IsGameOver;
                bool displayUI = _gameLevelManager.DisplayUI;
                bool isReady = _gameLevelManager.IsReady;

                // 遊戲未結束
                // 角色未死亡
                // 已準備
                if (!isGameOver && !IsDead && isReady)
                {
                    // Healing happens only when the amount is positive and health is below full. A
                    // restore of 5 at 98/100 is clamped to 100 by ModifyHealth, but the popup
                    // still shows +5.
                    int value = _defaultRestoreHealth;
                    float currHpPct = _characterHealth.CurrentHealthPct;

                    if (value > 0 && currHpPct < 1)
                    {
                        Debug.Log($"{name} restore HP");

                        if (displayUI)
                        {
                            DisplayDamagePopup(value, false);
                        }

                        // 血量增減
                        _characterHealth.ModifyHealth(value);
                    }
                }

                // The loop never exits on its own; OnDestroy stops it.
                yield return waitForSeconds;
            }
        }

        private void DisplayDamagePopup(int value, bool critical)
        {
            // The popup appears 0.1 to the right of and 1.5 above the pivot. Positive values are
            // heals and negative values are damage.
            Vector3 pos = transform.position;
            pos.x += 0.1f;
            pos.y += 1.5f;
            // Each popup is taken from a shared generic pool.
            GenericObjectPool<DamagePopup>.Instance.Get().Setup(pos, value, critical);
        }

        #endregion
    }
}
