/*
 * Tracks the timed status effects on one character and the poison, paralysis and weak meters that
 * can trigger some of them. Public Add methods build an IStateEffect, usually refusing it when the
 * character is flagged Ignore or when an effect of the same type is already active, and AddEffect
 * stores it and shows its icon on the holder. Every frame while the character is alive,
 * UpdateState ticks each effect and removes the finished ones. A one-second coroutine drains the
 * poison and paralysis meters, and when a meter empties, FinishEffect marks its effects finished
 * so the next UpdateState removes them.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

namespace Mortal.Battle
{
    public class CharacterStateEffect : MonoBehaviour
    {
        /// <summary>
        /// Meter threshold: poison or paralysis at or above 100 triggers its effect.
        /// </summary>
        private float _maxEffectValue = 100;
        /// <summary>
        /// Cap for the poison and paralysis meters, so a meter never holds more than 150 however
        /// much is added.
        /// </summary>
        private float _advMaxEffectValue = 150;

        private float _poisonRecovery => _poisonRecoveryData.CurrentData;
        private float _paralysisRecovery => _paralysisRecoveryData.CurrentData;

        /// <summary>
        /// Both components are looked up on the same GameObject in Awake; _npcCharacter is null on
        /// characters without an NpcCharacter, and AddChaosEffect checks for that.
        /// </summary>
        private Character _character;
        private NpcCharacter _npcCharacter;
        private IWeaponLauncher _weaponLauncher;

        /// <summary>
        /// Active effects in the order added; the same type may appear more than once for slow,
        /// angry and weak effects, which have no duplicate check.
        /// </summary>
        private List<IStateEffect> _stateEffects;

        [SerializeField] private StateEffectRecoveryData _poisonRecoveryData;
        [SerializeField] private StateEffectRecoveryData _paralysisRecoveryData;
        [SerializeField] private StateEffectHolder _stateEffectHolder;

        [SerializeField] private bool _debug;
        [Tooltip("Debug 模式下按 8 套用的測試 BUFF")]
        [SerializeField] private BuffData _debugBuff;

        private float _poisonValue = 0;
        private float _paralysisValue = 0;
        private float _weakValue = 0;

        private Coroutine _recoverCorotine;

        private void Awake()
        {
            _character = GetComponent<Character>();
            _npcCharacter = GetComponent<NpcCharacter>();
            _weaponLauncher = GetComponentInChildren<IWeaponLauncher>();
            _stateEffects = new List<IStateEffect>();
        }

        private void Start()
        {
            // StartCoroutine runs the first pass at once, but the meters start at zero, so the
            // recovery data is not read before Setup below.
            _recoverCorotine = StartCoroutine(RecoverEffectValue());
            _poisonRecoveryData.Setup();
            _paralysisRecoveryData.Setup();
        }

        private void Update()
        {
            // Effects only tick while alive, so on death their timers freeze and nothing is
            // removed by UpdateState.
            if (!_character.IsDead)
            {
                UpdateState();
            }

            DebugMode();
        }

        private void OnDestroy()
        {
            StopCoroutine(_recoverCorotine);
        }

        public void AddSlowEffect(float slowRate, float duration)
        {
            if (_character.Ignore) { return; }

            // Not checked with ExistEffect, so several slow effects can run at once.
            AddEffect(new SlowStateEffect(_character, slowRate, duration));
        }
        public void AddStiffEffect(float duration = 0.15f)
        {
            if (_character.Ignore) { return; }

            if (!_character.IsDead)
            {
                StiffStateEffect effect = new StiffStateEffect(_character, duration);

                // A second stiff effect while one is active is discarded rather than extending the
                // first.
                if (ExistEffect(effect.Type))
                {
                    return;
                }

                AddEffect(effect);
            }
        }
        public void AddStunEffect(float duration)
        {
            if (_character.Ignore) { return; }

            StunStateEffect effect = new StunStateEffect(_character, duration);

            if (ExistEffect(effect.Type))
            {
                return;
            }

            AddEffect(effect);
        }
        /// <summary>
        /// Only affects characters that have an NpcCharacter and are not already Neutral; calling
        /// it again while Neutral does nothing. No state effect is stored, so nothing here times it
        /// out; Entity.ResetType is what restores the original type.
        /// </summary>
        public void AddChaosEffect()
        {
            if (_character.Ignore) { return; }

            if (_npcCharacter && _character.Entity.CurrentType != EntityType.Neutral)
            {
                // A Neutral entity's TryFindAttackTargets returns every other entity, so together
                // with WeaponTarget.All the character attacks anyone.
                _character.Entity.ChangeToNeutral();
                _character.Animation.SetColor(Color.black);
                _npcCharacter.SetTarget(null);

                if (_weaponLauncher != null)
                {
                    _weaponLauncher.SetWeaponTarget(WeaponTarget.All);
                }
            }
        }
        public void AddAngryEffect()
        {
            if (_character.Ignore) { return; }

            AngryStateEffect effect = new AngryStateEffect(_character);
            AddEffect(effect);
        }
        public void AddMagnetEffect(float duration, Vector3 target, float speed)
        {
            if (_character.Ignore) { return; }

            MagnetStateEffect effect = new MagnetStateEffect(_character, duration, target, speed);

            if (ExistEffect(effect.Type))
            {
                return;
            }

            AddEffect(effect);
        }

        /// <summary>
        /// Unlike the other Add methods, this checks for death instead of the Ignore flag.
        /// </summary>
        public void AddBuff(BuffData data)
        {
            if (data == null || _character.IsDead) { return; }

            foreach (IStateEffect effect in _stateEffects)
            {
                // Buffs are matched by Key, not by effect type, so a repeated buff refreshes the
                // existing one instead of stacking.
                if (effect is BuffStateEffect buffeEffect && buffeEffect.Key == data.Key)
                {
                    buffeEffect.Refresh();
                    return;
                }
            }

            AddEffect(new BuffStateEffect(_character, data));
        }

        /// <summary>
        /// Shared entry point for every effect; buffs get a per-key icon while the other effects
        /// get one icon per type.
        /// </summary>
        private void AddEffect(IStateEffect newEffect)
        {
            _stateEffects.Add(newEffect);

            if (newEffect is BuffStateEffect buffEffect)
            {
                _stateEffectHolder.AddBuff(buffEffect.Key, buffEffect.Icon);
            }
            else
            {
                _stateEffectHolder.AddEffect(newEffect.Type);
            }

            Debug.Log($"Add effect: {newEffect.Type}");
        }
        /// <summary>
        /// GetEffects returns a separate list, which is what allows removing from _stateEffects
        /// inside this loop.
        /// </summary>
        private void RemoveEffect(StateEffectType type)
        {
            foreach (IStateEffect effect in GetEffects(type))
            {
                _stateEffects.Remove(effect);
                RemoveEffectIcon(effect);
                Debug.Log($"Remove effect: {effect.Type}");
            }
        }

        /// <summary>
        /// Callers must take the effect out of _stateEffects before calling this, so ExistEffect
        /// only sees the remaining effects of the same type.
        /// </summary>
        private void RemoveEffectIcon(IStateEffect effect)
        {
            if (effect is BuffStateEffect buffEffect)
            {
                _stateEffectHolder.RemoveBuff(buffEffect.Key);
                return;
            }

            // For check effect if exist, such as stiff and stun effect, but give only one icon
            if (!ExistEffect(effect.Type))
            {
                _stateEffectHolder.RemoveEffect(effect.Type);
            }
        }

        /// <summary>
        /// Only damageRate reaches the effect. Example: 0 + 60 gives 60 and nothing happens;
        /// another 60 gives 120, which is at least 100, so Poison is added; another 60 gives 180,
        /// clamped to 150, and no second Poison is added.
        /// </summary>
        public void AddPoisonValue(float value, float damageRate, float damageMultiplier, float dieRate)
        {
            _poisonValue += value;
            if (_poisonValue > _advMaxEffectValue)
            {
                _poisonValue = _advMaxEffectValue;
            }

            // No new Poison is added while an AdvancePoison effect is active.
            if (!ExistEffect(StateEffectType.AdvancePoison) && _poisonValue >= _maxEffectValue)
            {
                if (!ExistEffect(StateEffectType.Poison))
                {
                    AddEffect(new PoisonStateEffect(_character, damageRate));
                }
            }
        }
        /// <summary>
        /// Works like AddPoisonValue; crossing 100 adds one Paralysis effect unless a Paralysis or
        /// AdvanceParalysis effect already exists.
        /// </summary>
        public void AddParalysisValue(float value, float slowRate, float stiffRate)
        {
            _paralysisValue += value;
            if (_paralysisValue > _advMaxEffectValue)
            {
                _paralysisValue = _advMaxEffectValue;
            }

            if (!ExistEffect(StateEffectType.AdvanceParalysis) && _paralysisValue >= _maxEffectValue)
            {
                if (!ExistEffect(StateEffectType.Paralysis))
                {
                    AddEffect(new ParalysisStateEffect(_character, slowRate, stiffRate));
                }
            }
        }
        public void AddChaosValue(float value)
        {
            AddChaosEffect();
        }

        /// <summary>
        /// Unlike poison and paralysis, this meter has no cap and does not drain over time.
        /// Example: 40, 40, 40 reaches 120, adds a weak effect and resets to 0, so the extra 20 is
        /// dropped.
        /// </summary>
        public void AddWeakValue(int value, float attackRate, float defenceRate, float speedRate, float duration)
        {
            _weakValue += value;
            if (_weakValue >= 100)
            {
                AddEffect(new WeakStateEffect(_character, attackRate, defenceRate, speedRate, duration));
                _weakValue = 0;
            }
        }

        public void UpdateState()
        {
            // Finished effects are collected first and removed afterwards so _stateEffects is not
            // changed while the loop walks it.
            List<IStateEffect> removeEffects = new List<IStateEffect>();

            for (int i = 0; i < _stateEffects.Count; i++)
            {
                IStateEffect effect = _stateEffects[i];
                effect.Tick();

                if (effect.IsFinished)
                {
                    removeEffects.Add(effect);
                }
            }

            foreach (IStateEffect effect in removeEffects)
            {
                // Remove runs before the effect leaves the list and before its icon check, so a
                // same-type effect still in the list keeps the shared icon.
                effect.Remove();
                _stateEffects.Remove(effect);
                RemoveEffectIcon(effect);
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
        /// <summary>
        /// Returns a new list even when empty, so callers can safely remove from _stateEffects
        /// while iterating it.
        /// </summary>
        private List<IStateEffect> GetEffects(StateEffectType type)
        {
            List<IStateEffect> result = new List<IStateEffect>();

            foreach (IStateEffect effect in _stateEffects)
            {
                if (effect.Type == type)
                {
                    result.Add(effect);
                }
            }

            return result;
        }

        /// <summary>
        /// Once a second, drains each meter by its recovery value plus a random 1 to 3. Example:
        /// poison at 100 with recovery 5 loses 6 to 8 per second and empties in about 13 to 17
        /// seconds.
        /// </summary>
        private IEnumerator RecoverEffectValue()
        {
            WaitForSeconds wait = new WaitForSeconds(1f);

            while (true)
            {
                if (_poisonValue > 0)
                {
                    float recovery = _poisonRecovery + Random.Range(1f, 3f);
                    _poisonValue -= recovery;
                    // Poison clears its effects when the meter reaches exactly zero or below, so
                    // both poison types end on the same pass.
                    if (_poisonValue <= 0)
                    {
                        _poisonValue = 0;
                        FinishEffect(StateEffectType.Poison);
                        FinishEffect(StateEffectType.AdvancePoison);
                    }
                }

                if (_paralysisValue > 0)
                {
                    float recovery = _paralysisRecovery + Random.Range(1f, 3f);
                    _paralysisValue -= recovery;
                    // Paralysis uses a strict below-zero test, so a meter landing exactly on 0 is
                    // cleared on the next pass, when it is no longer above 0.
                    if (_paralysisValue < 0)
                    {
                        _paralysisValue = 0;
                        FinishEffect(StateEffectType.Paralysis);
                        FinishEffect(StateEffectType.AdvanceParalysis);
                        // Besides finishing the effects, this resets the speed, max-damage flag
                        // and shake directly on the character.
                        _character.Movement.SpeedMultiplier.ResetDecrement();
                        _character.Movement.ResetSpeed();
                        _character.SetTakeMaxDamage(false);
                        _character.Animation.StopShake();
                    }
                }
                yield return wait;
            }
        }

        /// <summary>
        /// Only marks the effects; they are removed and their Remove runs in the next UpdateState,
        /// which does not happen while the character is dead.
        /// </summary>
        public void FinishEffect(StateEffectType type)
        {
            foreach (IStateEffect effect in GetEffects(type))
            {
                effect.IsFinished = true;
            }
        }

        private void DebugMode()
        {
        }
    }
}
