/*
 * Manages a character's status effects. Timed IStateEffect objects are ticked every frame, and
 * poison, paralysis and weakness meters turn into effects when they cross thresholds. Each public
 * Add*Effect method returns early when the character has Ignore set, and some refuse an effect
 * whose type is already active. AddEffect stores the effect and registers its type with a
 * StateEffectHolder. Update ticks the effects while the character is alive and removes finished
 * ones. A coroutine drains the poison and paralysis meters every second, and when one empties it
 * marks that meter's effects finished and resets related character state.
 */
using Mortal.Core;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// 角色狀態效果
    /// </summary>
    public class CharacterStateEffect : MonoBehaviour
    {
        #region Parameters

        /// <summary>
        /// Found on this same GameObject; the weapon launcher is searched for among the children.
        /// </summary>
        private Character _character;

        /// <summary>
        /// NPC專用腳本
        /// </summary>
        private NpcCharacter _npcCharacter;

        /// <summary>
        /// 武器發射器
        /// </summary>
        private IWeaponLauncher _weaponLauncher;

        /// <summary>
        /// 魔法類相關效果
        /// </summary>
        private List<IStateEffect> _stateEffects;

        /// <summary>
        /// 最大效果值
        /// </summary>
        private float _maxEffectValue = 100f;

        /// <summary>
        /// 晉升最大效果值
        /// </summary>
        private float _advMaxEffectValue = 150f;

        /// <summary>
        /// 毒積值
        /// </summary>
        private float _poisonValue;

        /// <summary>
        /// 恢復積值
        /// </summary>
        [SerializeField]
        private StateEffectRecoveryData _poisonRecoveryData;

        /// <summary>
        /// 麻痺積值
        /// </summary>
        private float _paralysisValue;

        /// <summary>
        /// 恢復積值
        /// </summary>
        [SerializeField]
        private StateEffectRecoveryData _paralysisRecoveryData;

        /// <summary>
        /// 衰積值
        /// </summary>
        private float _weakValue;

        /// <summary>
        /// 為狀態效果增減做準備
        /// </summary>
        [SerializeField]
        private StateEffectHolder _stateEffectHolder;

        /// <summary>
        /// 啟用除錯模式
        /// </summary>
        [SerializeField]
        private bool _debug = false;

        /// <summary>
        /// 恢復中
        /// </summary>
        private Coroutine _recoverCorotine;

        #endregion

        #region Getter

        private float _poisonRecovery
        {
            get
            {
                // The base amount drained from the poison meter each second, read from recovery
                // data that Start sets up.
                return _poisonRecoveryData.CurrentData;
            }
        }

        private float _paralysisRecovery
        {
            get
            {
                return _paralysisRecoveryData.CurrentData;
            }
        }

        #endregion

        #region MonoBehaviour

        private void Awake()
        {
            _character = GetComponent<Character>();
            // May be null, and AddChaosEffect acts only when it is present.
            _npcCharacter = GetComponent<NpcCharacter>();
            _weaponLauncher = GetComponentInChildren<IWeaponLauncher>();
            _stateEffects = new List<IStateEffect>();
        }

        private void Start()
        {
            // 開始恢復效果
            _recoverCorotine = StartCoroutine(RecoverEffectValue());
            // Both recovery data sets are prepared here, alongside starting the drain loop.
            _poisonRecoveryData.Setup();
            _paralysisRecoveryData.Setup();
        }

        private void Update()
        {
            // 角色未死亡
            if (!_character.IsDead)
            {
                // A dead character's effects stop ticking and are not removed.
                UpdateState();
            }

            // debug
            DebugMode();
        }

        private void OnDestroy()
        {
            // Stops the meter drain loop.
            StopCoroutine(_recoverCorotine);
        }
        #endregion

        #region Public Method

        /// <summary>
        /// 緩速效果
        /// </summary>
        /// <param name="slowRate"></param>
        /// <param name="duration"></param>
        public void AddSlowEffect(float slowRate, float duration)
        {
            if (_character.Ignore)
            {
                return;
            }

            // There is no duplicate check, so slows stack as separate entries.
            SlowStateEffect state = new SlowStateEffect(_character, slowRate, duration);
            AddEffect(state);
        }

        /// <summary>
        /// 聖光對特定對象造成的效果
        /// </summary>
        /// <param name="duration"></param>
        public void AddStiffEffect(float duration = 0.15f)
        {
            if (_character.Ignore)
            {
                return;
            }

            // 角色未死亡
            if (!_character.IsDead)
            {
                // Built before the duplicate check and discarded if a stiff is already present, so
                // the existing stiff keeps its own duration.
                StiffStateEffect state = new StiffStateEffect(_character, duration);

                // 已擁有效果
                if (ExistEffect(state.Type))
                {
                    return;
                }

                AddEffect(state);
            }
        }

        /// <summary>
        /// 暈眩效果
        /// </summary>
        /// <param name="duration">暈眩時間</param>
        public void AddStunEffect(float duration)
        {
            if (_character.Ignore)
            {
                return;
            }

            // While a stun is active, a new stun neither extends nor replaces it.
            StunStateEffect state = new StunStateEffect(_character, duration);

            // 已擁有效果
            if (ExistEffect(state.Type))
            {
                return;
            }

            AddEffect(state);
        }

        /// <summary>
        /// 狂化效果
        /// </summary>
        public void AddChaosEffect()
        {
            if(_character.Ignore)
            {
                return;
            }

            // NPC
            if (_npcCharacter && _character.Entity.CurrentType != EntityType.Neutral)
            {
                // 中立陣營
                _character.Entity.ChangeToNeutral();
                // Applies only to an NPC that is not already neutral: it switches the side to
                // Neutral, tints the sprite black, clears the target and lets the weapon hit
                // everything. Chaos is not stored as an IStateEffect, so UpdateState never reverts
                // it.
                _character.Animation.SetColor(Color.black);
                _npcCharacter.SetTarget(null);
                
                if(_weaponLauncher != null)
                {
                    // Null when no launcher was found among the children.
                    _weaponLauncher.SetWeaponTarget(WeaponTarget.All);
                }
            }
        }

        /// <summary>
        /// 憤怒效果
        /// </summary>
        public void AddAngryEffect()
        {
            if (_character.Ignore)
            {
                return;
            }

            AngryStateEffect state = new AngryStateEffect(_character);
            // Like slow, angry effects stack without a duplicate check.
            AddEffect(state);
        }

        /// <summary>
        /// 朝向特定目標移動
        /// </summary>
        /// <param name="duration"></param>
        /// <param name="target"></param>
        /// <param name="speed"></param>
        public void AddMagnetEffect(float duration, Vector3 target, float speed)
        {
            if (_character.Ignore)
            {
                return;
            }

            // Refused if a magnet effect is already active, as with stun.
            MagnetStateEffect state = new MagnetStateEffect(_character, duration, target, speed);
            
            // 已擁有效果
            if (ExistEffect(state.Type))
            {
                return;
            }

            AddEffect(state);
        }

        #endregion

        #region Private Method
        
        /// <summary>
        /// 新增效果
        /// </summary>
        /// <param name="newEffect"></param>
        private void AddEffect(IStateEffect newEffect)
        {
            _stateEffects.Add(newEffect);
            // The holder counts types. UpdateState and RemoveEffect undo this registration when an
            // effect leaves the list.
            _stateEffectHolder.AddEffect(newEffect.Type);
            Debug.Log($"Add effect: {newEffect.Type}");
            
        }

        /// <summary>
        /// 移除效果
        /// </summary>
        /// <param name="type"></param>
        private void RemoveEffect(StateEffectType type)
        {
            // Loops over a separate list from GetEffects, so removing from _stateEffects does not
            // change the loop's collection. Unlike UpdateState, this does not call effect.Remove.
            List<IStateEffect> effects = GetEffects(type);

            foreach (IStateEffect effect in effects)
            {
                _stateEffects.Remove(effect);
                _stateEffectHolder.RemoveEffect(effect.Type);
                Debug.Log($"Remove effect: {effect.Type}");
            }
        }

        /// <summary>
        /// 毒
        /// </summary>
        public void AddPoisonValue(float value, float damageRate, float damageMultiplier, float dieRate)
        {
            _poisonValue += value;

            // 劣勢時
            // 屬性值存取大於晉升屬性的最大值
            if (_poisonValue > _advMaxEffectValue)
            {
                // The meter is capped at the advanced maximum of 150, so 140 + 30 stores 150.
                _poisonValue = _advMaxEffectValue;
            }

            // A basic Poison is added only when neither AdvancePoison nor Poison is active and the
            // meter is at least 100. 80 + 30 = 110 adds one, and later hits add none while it
            // runs.
            if (!ExistEffect(StateEffectType.AdvancePoison))    // 劣勢時
            {
                if (_poisonValue >= _maxEffectValue && !ExistEffect(StateEffectType.Poison))
                {
                    AddEffect(new PoisonStateEffect(_character, damageRate));
                }
            }
        }

        /// <summary>
        /// 麻痺
        /// </summary>
        public void AddParalysisValue(float value, float slowRate, float stiffRate)
        {
            _paralysisValue += value;

            // 劣勢時
            // 屬性值存取大於晉升屬性的最大值
            if (_paralysisValue > _advMaxEffectValue)
            {
                _paralysisValue = _advMaxEffectValue;
            }

            if (!ExistEffect(StateEffectType.AdvanceParalysis)) // 劣勢時
            {
                // Uses the same gate as poison: the meter reaches 100, and neither
                // AdvanceParalysis nor Paralysis is active.
                if (_paralysisValue >= _maxEffectValue && !ExistEffect(StateEffectType.Paralysis))
                {
                    AddEffect(new ParalysisStateEffect(_character, slowRate, stiffRate));
                }
            }
        }

        /// <summary>
        /// 混亂值
        /// </summary>
        /// <param name="value"></param>
        public void AddChaosValue(float value)
        {
            // Applies chaos immediately.
            AddChaosEffect();
        }

        /// <summary>
        /// 虛弱值
        /// </summary>
        public void AddWeakValue(int value, float attackRate, float defenceRate, float speedRate, float duration)
        {
            _weakValue += value;

            // Reaching 100 adds a weak effect and empties the meter, dropping the overshoot: 60 +
            // 60 = 120 adds one effect and leaves 0. There is no duplicate check, so weak effects
            // can stack.
            if (_weakValue >= 100)
            {
                AddEffect(new WeakStateEffect(_character, attackRate, defenceRate, speedRate, duration));
                _weakValue = 0;
            }
        }

        /// <summary>
        /// 檢查效果狀態
        /// </summary>
        public void UpdateState()
        {
            // Finished effects are collected first and removed after the loop, so the list is not
            // changed while it is being indexed.
            List<IStateEffect> removeEffects = new List<IStateEffect>();

            // 每幀更新
            for (int i = 0; i < _stateEffects.Count; i++)
            {
                IStateEffect effect = _stateEffects[i];
                // Tick runs before the finish check, so an effect marked by FinishEffect gets one
                // more Tick before it is removed.
                effect.Tick();

                // 效果結束
                if (effect.IsFinished)
                {
                    removeEffects.Add(effect);
                }
            }

            // 需移除效果
            foreach (IStateEffect effect in removeEffects)
            {
                // Remove lets the effect undo itself before the holder and the list drop it.
                effect.Remove();
                _stateEffectHolder.RemoveEffect(effect.Type);
                _stateEffects.Remove(effect);
            }
        }

        private bool ExistEffect(StateEffectType type)
        {
            foreach (IStateEffect effect in _stateEffects)
            {
                if (effect.Type == type)
                {
                    return true;
                }
            }

            return false;
        }

        private List<IStateEffect> GetEffects(StateEffectType type)
        {
            List<IStateEffect> items = new List<IStateEffect>();

            foreach (IStateEffect effect in _stateEffects)
            {
                if (effect.Type == type)
                {
                    items.Add(effect);
                }
            }

            return items;
        }

        private IEnumerator RecoverEffectValue()
        {
            // A single wait object is reused every second.
            WaitForSeconds wait = new WaitForSeconds(1.0f);

            while (true)
            {
                // 狀態值未歸零
                if (_poisonValue > 0)
                {
                    // Each second drains the base recovery plus a random 1 to 3. A meter at 10
                    // with recovery 2 and a roll of 1.5 drops to 6.5.
                    float recoveryValue = _poisonRecovery + UnityEngine.Random.Range(1f, 3f);

                    _poisonValue -= recoveryValue;

                    // 狀態值已歸零
                    if (_poisonValue <= 0)
                    {
                        _poisonValue = 0;
                        // The effects are only marked finished here; UpdateState removes them on
                        // the next frame the character is alive.
                        FinishEffect(StateEffectType.Poison);
                        FinishEffect(StateEffectType.AdvancePoison);
                    }
                }

                if (_paralysisValue > 0)
                {
                    float recoveryValue = _paralysisRecovery + UnityEngine.Random.Range(1f, 3f);

                    _paralysisValue -= recoveryValue;

                    // 狀態值已歸零
                    if (_paralysisValue < 0)
                    {
                        _paralysisValue = 0;
                        FinishEffect(StateEffectType.Paralysis);
                        FinishEffect(StateEffectType.AdvanceParalysis);
                        // Restores the speed decrement, base speed, max-damage flag and shake to
                        // their defaults, whichever effect changed them.
                        _character.Movement.SpeedMultiplier.ResetDecrement();
                        _character.Movement.ResetSpeed();
                        _character.SetTakeMaxDamage(false);
                        _character.Animation.StopShake();
                    }
                }

                // 每秒更新
                yield return wait;
            }
        }

        /// <summary>
        /// 完成效果
        /// </summary>
        /// <param name="type"></param>
        public void FinishEffect(StateEffectType type)
        {
            List<IStateEffect> effects = GetEffects(type);

            foreach (IStateEffect effect in effects)
            {
                // This only sets the flag; removal and the Remove call happen in UpdateState.
                effect.IsFinished = true;
            }
        }

        /// <summary>
        /// Debug
        /// </summary>
        private void DebugMode()
        {
            if (!_debug)
            {
                return;
            }
        }
        #endregion
    }
}
