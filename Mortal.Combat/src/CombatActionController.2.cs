/*
 * Runs one combatant in a turn-based fight as a Unity component, with the opponent's controller
 * held as TargetAction. It owns the character's stat controller, the spawned character model,
 * status UI, and an ordered list of state effects plus the UI entries for the shown ones.
 * Coroutines add, tick, trigger and remove effects at fixed phases of a turn. Other methods pick
 * an action, either weighted by stats or forced by crazy mode, settle success against the
 * opponent's choice, and work out damage, hit, dodge, parry and stamina numbers. Awake builds the
 * action items and Setup spawns the model, so Setup must run before model-dependent calls.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;

namespace Mortal.Combat
{
    public class CombatActionController : MonoBehaviour
    {
        /// <summary>
        /// Fetched from the same GameObject in Awake; nearly every method reads through it, so
        /// nothing here works before Awake has run.
        /// </summary>
        public CombatStatController Stat { get; private set; } //數值

        [Header("設定")]
        [SerializeField, Label("數值計算")] private CombatStatConvertData _combatStatConvert;
        /// <summary>
        /// Awake moves the object along x by this amount at start and keeps the authored position
        /// in _originPosition, which MoveToOrigin tweens back to.
        /// </summary>
        [SerializeField, Label("準備位置水平位移量")] private float _standbyOffset;

        [Header("UI")]
        [SerializeField, Label("狀態")] private CombatStatUI _statUI;
        [SerializeField, Label("對話框")] private CombatDialogUI _dialog;
        /// <summary>
        /// Each effect with Show set gets an instance of the prefab matching its state type (Buff,
        /// Debuff or Support), parented to the matching container, in AddEffect.
        /// </summary>
        [SerializeField, Label("Buff 狀態容器")] private Transform _stateBuffContainer;
        [SerializeField, Label("Buff Prefab")] private GameObject _buffPrefab;
        [SerializeField, Label("Debuff 狀態容器")] private Transform _stateDebuffContainer;
        [SerializeField, Label("Debuff Prefab")] private GameObject _debuffPrefab;
        [SerializeField, Label("Support Prefab")] private GameObject _supportPrefab;
        [SerializeField, Label("Support 狀態容器")] private Transform _stateSupportContainer;
        [SerializeField, Label("人物狀態")] private CombatCharacterStatusUI _characterStatus;
        [SerializeField, Label("動作資訊面板")] private CombatActionInfoPanel _actionInfoPanel;
        [SerializeField, Label("動作骰子面板")] private CombatDiceInfoPanel _diceInfoPanel;
        [SerializeField, Label("連擊數")] private CombatAttackComboText _attackComboText;

        [Header("物件參考")]
        [SerializeField, Label("角色生成物件")] private Transform _characterTransform;
        /// <summary>
        /// Seconds taken by the DOTween move in MoveToOrigin.
        /// </summary>
        [SerializeField, Label("移動時間")] private float _moveDuration = 0.5f;

        public CombatStatUI UI { get { return _statUI; } } //數值 UI
        public CombatActionInfoPanel ActionInfo { get { return _actionInfoPanel; } }  //動作資訊
        /// <summary>
        /// Reads through _characterController, which is only assigned in Setup, so this and
        /// TextPointTransform need Setup to have run.
        /// </summary>
        public Transform HitPointTransform { get { return _characterController.HitPoint; } }  //被打位置
        public Transform TextPointTransform { get { return _characterController.TextPoint; } }  //對話位置
        /// <summary>
        /// Null until SetCurrentAction is called; most methods below read it without a null check,
        /// so an action must be set before they run.
        /// </summary>
        public CombatActionResult CurrentActionResult { get; private set; } //當前行動結果
        /// <summary>
        /// A single instance created in Awake and reused for every action; the Update*DamageResult
        /// methods overwrite its Item, Dice and other fields in place.
        /// </summary>
        public CombatDamageResult CurrentDamageResult { get; private set; } //當前動作隨機傷害
        public string CurrentFailureDialog { get; set; } //當前攻擊失敗對話
        public int CurrentTotalDamage { get; private set; }  //當前總輸出傷害
        /// <summary>
        /// Assigned in Setup; weapon hit rate, attack hit rate and combo reset all read the
        /// opponent's stats and current result through it.
        /// </summary>
        public CombatActionController TargetAction { get; private set; } //行動目標
        public string CharacterName { get { return Stat.CharacterName; } }

        private CombatCharacterController _characterController;  //角色 Controller
        private Vector3 _originPosition;  //初始位置
        /// <summary>
        /// Holds UI only for effects whose Show flag is set, matched to effects by Effect.Key
        /// rather than by index, so it is usually shorter than _effects.
        /// </summary>
        private List<CombatStateEffectUI> _effectsUI;
        /// <summary>
        /// Every active effect in insertion order; the phase coroutines walk it front to back, so
        /// earlier-added effects act first.
        /// </summary>
        private List<CombatStateEffect> _effects;
        /// <summary>
        /// Rebuilt from scratch on each GetActionByStat call; it holds the weighted ranges for that
        /// one roll.
        /// </summary>
        private List<CombatActionRate> _actionRate;
        /// <summary>
        /// Set when health drops to zero or below in ModifyHealth and cleared only by Setup; while
        /// set, health and stamina changes and after-attacked triggers are skipped.
        /// </summary>
        private bool _alreadyDead;

        /// <summary>
        /// Each table has five entries indexed by GetStatLevel of Disposition (0 to 4). Negative
        /// entries are stamina spent and positive ones are stamina gained. Disposition 45 gives
        /// level 2, so attack costs -7 and talk costs 0.
        /// </summary>
        private static readonly int[] _restoreStaminaLevel = new int[] { 3, 4, 5, 6, 7 };
        private static readonly int[] _takingCostLevel = new int[] { 3, 2, 0, -1, -3 };
        private static readonly int[] _attackCostLevel = new int[] { -8, -7, -7, -6, -5 };
        private static readonly int[] _attackResotreLevel = new int[] { 0, 1, 2, 3, 4 };
        private static readonly int[] _weaponCostLevel = new int[] { -3, -5, -7, -7, -10 };
        private static readonly int[] _weaponRestoreLevel = new int[] { 1, 1, 0, 2, -3 };
        private static readonly int[] _blockCostLevel = new int[] { -2, -3, -3, -4, -6 };
        private static readonly int[] _blockRestoreLevel = new int[] { 5, 5, 3, 2, 1 };
        /// <summary>
        /// The absolute values of these three ultimate tables also serve as the stamina thresholds
        /// in GetStaminaLevel; at level 2 they are 36, 50 and 60.
        /// </summary>
        private static readonly int[] _ultimateOneCostLevel = new int[] { -40, -38, -36, -32, -30 };
        private static readonly int[] _ultimateTwoCostLevel = new int[] { -52, -50, -50, -48, -50 };
        private static readonly int[] _ultimateThreeCostLevel = new int[] { -60, -58, -60, -60, -72 };

        public CombatCharacterController Character { get { return _characterController; } }
        /// <summary>
        /// The five action items are created in Awake with localized names; their costs are set
        /// later through SetActionCost or ResetDefaultActionCost. All three ultimate tiers share
        /// UltimateAction.
        /// </summary>
        public CombatActionItem TalkAction { get; private set; } //嘴砲動作
        public CombatActionItem AttackAction { get; private set; } //攻擊動作
        public CombatActionItem WeaponAction { get; private set; } //武器動作
        public CombatActionItem BlockAction { get; private set; } //防禦動作
        public CombatActionItem UltimateAction { get; private set; } //絕招動作

        public bool IsDead => _alreadyDead;

        /// <summary>
        /// Runs before any Setup call: creates the effect lists, caches Stat, applies the standby
        /// offset and builds the reusable damage result and action items.
        /// </summary>
        private void Awake()
        {
            _effectsUI = new List<CombatStateEffectUI>();
            _effects = new List<CombatStateEffect>();

            Stat = GetComponent<CombatStatController>();
            // The position is recorded before the offset is applied, so MoveToOrigin returns to
            // the authored spot; with origin x 2 and offset 3 the object starts at x 5.
            _originPosition = transform.position;

            Vector3 offset = transform.position;
            offset.x += _standbyOffset;
            transform.position = offset;

            LocalizationManager l10n = LocalizationManager.Instance;

            CurrentDamageResult = new CombatDamageResult();

            // Each item starts with its localized default name; SetActionName can later override
            // it and ResetActionName restores it.
            TalkAction = new CombatActionItem(l10n.LocaleResolver.GetString("CombatAction/curse"));
            AttackAction = new CombatActionItem(l10n.LocaleResolver.GetString("CombatAction/attack"));
            WeaponAction = new CombatActionItem(l10n.LocaleResolver.GetString("CombatAction/weapon"));
            BlockAction = new CombatActionItem(l10n.LocaleResolver.GetString("CombatAction/block"));
            UltimateAction = new CombatActionItem(l10n.LocaleResolver.GetString("CombatAction/ultimate"));
        }

        /// <summary>
        /// Binds the opponent, resets the status UI, replaces the character model and clears the
        /// dead flag, so it can be called again to reuse this controller for a new fight.
        /// </summary>
        public void Setup(CombatActionController target)
        {
            TargetAction = target;
            _statUI.Setup();

            // Destroy is deferred to the end of the frame, so the child transforms can still be
            // enumerated while they are being destroyed.
            foreach (Transform item in _characterTransform)
            {
                GameObject.Destroy(item.gameObject);
            }

            // Passing false keeps the prefab's local position, rotation and scale relative to
            // _characterTransform instead of preserving world placement.
            GameObject characterPrefab = GameObject.Instantiate<GameObject>(Stat.Data.CharacterPrefab, _characterTransform, false);

            _characterController = characterPrefab.GetComponent<CombatCharacterController>();

            // Resets both meter displays to level 1 with a zero tip, matching the state
            // ModifyPoisonValue and ModifyParalyzedValue treat as empty.
            _statUI.SetPoisonLevel(1);
            _statUI.SetParalyzedLevel(1);

            _statUI.UpdatePoisonTip(0);
            _statUI.UpdateParalyzedTip(0);

            _alreadyDead = false;
        }

        public IEnumerator SetupStatusUI()
        {
            yield return _characterStatus.Setup(this);
        }

        //武功初始化
        public IEnumerator InitSkill()
        {
            // Talents are added in ascending Priority order (OrderBy keeps ties in source order).
            // When DisplayLevel is set the level is appended, so key "K" at level 3 becomes "K_3".
            // Each goes through AddStateEffect with no extra rounds.
            IOrderedEnumerable<CombatTalentItem> items = Stat.Data.TalentItems.OrderBy(x => x.Data.Priority);
            foreach (CombatTalentItem item in items)
            {
                string key = item.Data.CombatSkillKey;
                if (item.Data.DisplayLevel)
                {
                    key += string.Format("_{0}", item.Level);
                }
                yield return AddStateEffect(key, 0);
            }
        }

        //設定數值
        public void SetStat(CombatStat data)
        {
            // Defence is recalculated after the new data is stored because the base defence
            // depends on the updated strength and fist values.
            Stat.SetStat(data);
            _statUI.SetStat(Stat);
            UpdateDefenceValue();
        }

        public List<string> GetEffectKeyList()
        {
            // Plural effects can share a key, so the list may contain the same key more than once.
            List<string> list = new List<string>();

            foreach (CombatStateEffect item in _effects)
            {
                list.Add(item.Key);
            }

            return list;
        }

        public List<CombatStateEffect> GetEffects(string key)
        {
            return _effects.Where(x => x.Key == key).ToList();
        }

        public CombatStateEffect GetEffect(string key)
        {
            // Returns the earliest-added effect with that key, or null when none exists.
            return _effects.FirstOrDefault(x => x.Key == key);
        }

        public CombatStateEffect GetFirstSupportEffect()
        {
            // Returns the earliest-added Support effect; GetSupportEffectList and GetSupportCount
            // cover all of them, shown or hidden.
            return _effects.FirstOrDefault(x => x.StateType == CombatStateType.Support);
        }

        public List<CombatStateEffect> GetSupportEffectList()
        {
            return _effects.FindAll(x => x.StateType == CombatStateType.Support);
        }

        public int GetSupportCount()
        {
            return _effects.Count(x => x.StateType == CombatStateType.Support);
        }

        /// <summary>
        /// An effect whose InitCheck fails is dropped. When one with the same key already exists, a
        /// NoRepeat effect is discarded. A 次數 effect adds its rounds to the existing one instead of
        /// being added. A non-plural 倒數效果 replaces the old one. Any other type is added alongside.
        /// The new effect is initialised, appended and, if shown, given a UI entry.
        /// </summary>
        public IEnumerator AddEffect(CombatStateEffect effect)
        {
            if (!effect.InitCheck())
            {
                yield break;
            }

            if (ExistEffect(effect.Key))
            {
                if (effect.NoRepeat)
                {
                    yield break;
                }
                else if (effect.Type == CombatStateEffectType.次數)
                {
                    // The incoming effect is never stored in this case. With 2 rounds existing and
                    // 3 incoming, the existing instance ends with 5; an incoming count of zero or
                    // less changes nothing.
                    if (effect.RemainRounds > 0)
                    {
                        CombatStateEffect current = _effects.FirstOrDefault(x => x.Key == effect.Key);
                        CombatStateEffectUI currentUI = _effectsUI.FirstOrDefault(x => x.Effect.Key == effect.Key);

                        // Only the first stored instance with this key receives the merged rounds,
                        // and its UI is refreshed to show the new count.
                        current.RemainRounds += effect.RemainRounds;

                        if (currentUI != null)
                        {
                            yield return currentUI.Setup(current);
                        }
                    }

                    yield break;
                }
                else if (effect.Type == CombatStateEffectType.倒數效果 && !effect.Plural)
                {
                    // The old instance is removed first, along with its UI, so at most one
                    // non-plural countdown effect per key is active.
                    yield return InstantlyRemoveEffectByKey(effect.Key);
                }
            }

            // Init is awaited before the effect joins _effects, so lookups made during Init do not
            // see it.
            yield return effect.Init();

            _effects.Add(effect);

            // Effects with Show false live only in _effects; UI lookups by key find nothing for
            // them.
            if (effect.Show)
            {
                CombatStateType stateType = effect.StateType;

                // A state type other than the three handled here gets no UI, even when Show is
                // set.
                switch (stateType)
                {
                    case CombatStateType.Buff:

                        GameObject buff = GameObject.Instantiate<GameObject>(_buffPrefab, _stateBuffContainer, false);
                        CombatStateEffectUI buffUI = buff.GetComponentInChildren<CombatStateEffectUI>();
                        yield return buffUI.Setup(effect);
                        // Registered only after Setup finishes, and linked back through SetUI so
                        // the effect can reach its own display.
                        _effectsUI.Add(buffUI);
                        effect.SetUI(buffUI);
                        break;
                    case CombatStateType.Debuff:

                        GameObject debuff = GameObject.Instantiate<GameObject>(_debuffPrefab, _stateDebuffContainer, false);
                        CombatStateEffectUI debuffUI = debuff.GetComponentInChildren<CombatStateEffectUI>();
                        yield return debuffUI.Setup(effect);
                        _effectsUI.Add(debuffUI);
                        effect.SetUI(debuffUI);
                        break;
                    case CombatStateType.Support:

                        GameObject support = GameObject.Instantiate<GameObject>(_supportPrefab, _stateSupportContainer, false);
                        CombatStateEffectUI supportUI = support.GetComponentInChildren<CombatStateEffectUI>();
                        yield return supportUI.Setup(effect);
                        _effectsUI.Add(supportUI);
                        effect.SetUI(supportUI);
                        break;
                }


            }
        }

        public bool ExistEffect(string key)
        {
            return _effects.Any(x => x.Key == key);
        }
        public int CountEffect(string key)
        {
            return _effects.Count(x => x.Key == key);
        }

        public bool HasDebuffEffect()
        {
            // Hidden debuffs are ignored, so a character can carry Debuff effects and still return
            // false.
            return _effects.Any(x => x.StateType == CombatStateType.Debuff && x.Show);
        }

        //應用效果之前
        public IEnumerator ApplyEffectBeforeAction()
        {
            // 常駐 and 倒數效果 effects run whenever RemainRounds is nonzero, so negative counts also
            // run. 倒數觸發 effects run only once their counter has reached 0. The loop rereads Count
            // each pass, so an effect appended during the loop is also visited.
            List<string> removeList = new List<string>();

            for (int i = 0; i < _effects.Count; i++)
            {
                CombatStateEffect currentEffect = _effects[i];
                CombatStateEffectType type = currentEffect.Type;

                if (currentEffect != null)
                {
                    if (type == CombatStateEffectType.常駐 || type == CombatStateEffectType.倒數效果)
                    {
                        if (currentEffect.RemainRounds != 0)
                        {
                            yield return currentEffect.ApplyBeforeAction();
                        }
                    }
                    else if (type == CombatStateEffectType.倒數觸發 && currentEffect.RemainRounds == 0)
                    {
                        yield return currentEffect.ApplyBeforeAction();
                        removeList.Add(currentEffect.Key);
                    }
                }
            }
        }

        //應用效果內容之前
        //可能會影響到使用結果
        public IEnumerator ApplyEffectInitAction()
        {
            // Every effect runs here regardless of type or remaining rounds, in insertion order.
            for (int i = 0; i < _effects.Count; i++)
            {
                CombatStateEffect currentEffect = _effects[i];
                CombatStateEffectType type = currentEffect.Type;

                if (currentEffect != null)
                {
                    yield return currentEffect.ApplyInitAction();
                }
            }
        }

        //應用效果行動之後
        public IEnumerator ApplyEffectAfterAction()
        {
            // Every effect runs here regardless of type or remaining rounds, in insertion order.
            for (int i = 0; i < _effects.Count; i++)
            {
                CombatStateEffect currentEffect = _effects[i];
                CombatStateEffectType type = currentEffect.Type;

                if (currentEffect != null)
                {
                    yield return currentEffect.ApplyAfterAction();
                }
            }
        }

        //行動結果之前
        //可能會對行動結果進行修改
        public IEnumerator ApplyEffectBeforeResult()
        {
            // Every effect runs here regardless of type or remaining rounds, in insertion order.
            for (int i = 0; i < _effects.Count; i++)
            {
                CombatStateEffect currentEffect = _effects[i];
                CombatStateEffectType type = currentEffect.Type;

                if (currentEffect != null)
                {
                    yield return currentEffect.ApplyBeforeResult();
                }
            }
        }

        /// <summary>
        /// Uses the same filter as ApplyEffectBeforeAction: persistent and countdown effects with
        /// nonzero rounds, and trigger effects only when their counter is exactly 0.
        /// </summary>
        public IEnumerator ApplyEffectAfterResult()
        {
            for (int i = 0; i < _effects.Count; i++)
            {
                CombatStateEffect currentEffect = _effects[i];
                CombatStateEffectType type = currentEffect.Type;

                if (currentEffect != null)
                {
                    if (type == CombatStateEffectType.常駐 || type == CombatStateEffectType.倒數效果)
                    {
                        if (currentEffect.RemainRounds != 0)
                        {
                            yield return currentEffect.ApplyAfterResult();
                        }
                    }
                    else if (type == CombatStateEffectType.倒數觸發 && currentEffect.RemainRounds == 0)
                    {
                        yield return currentEffect.ApplyAfterResult();
                    }
                }
            }
        }

        //更新倒數效果
        public IEnumerator UpdateRemainEffect(CombatActionController target)
        {
            // A tick runs in three passes. First, counters drop by one, but only when they are 0
            // or more; 倒數效果 counts only while IsApply is set. Then matching effects and UIs are
            // collected for removal. Finally the removals happen. Negative counters never tick, so
            // such countdown effects last until removed by key.
            List<CombatStateEffect> removeList = new List<CombatStateEffect>();
            List<CombatStateEffectUI> removeUIList = new List<CombatStateEffectUI>();

            for (int i = 0; i < _effects.Count; i++)
            {
                CombatStateEffect currentEffect = _effects[i];
                CombatStateEffectType type = currentEffect.Type;

                if (currentEffect != null)
                {
                    if (currentEffect.RemainRounds >= 0)
                    {
                        if (type == CombatStateEffectType.倒數效果 && currentEffect.IsApply)
                        {
                            currentEffect.RemainRounds--;
                        }
                        else if (type == CombatStateEffectType.倒數觸發)
                        {
                            currentEffect.RemainRounds--;
                        }

                    }

                    // A 倒數效果 goes when it hits 0, a 常駐 when it reports IsRemove, and a 倒數觸發 at -1.
                    // A trigger started at 2 ticks to 1, then to 0, which is when the phase
                    // methods fire it, then to -1 and is removed.
                    if (type == CombatStateEffectType.倒數效果 && currentEffect.RemainRounds == 0)
                    {
                        removeList.Add(currentEffect);
                    }
                    else if (type == CombatStateEffectType.常駐 && currentEffect.IsRemove)
                    {
                        removeList.Add(currentEffect);
                    }
                    else if (type == CombatStateEffectType.倒數觸發 && currentEffect.RemainRounds == -1)
                    {
                        removeList.Add(currentEffect);
                    }
                }
            }

            // The UI pass reads the counters already updated above, so UIs leave in the same tick
            // as their effects; the others are refreshed with UpdateEffect.
            for (int i = 0; i < _effectsUI.Count; i++)
            {
                CombatStateEffectUI currentUI = _effectsUI[i];
                CombatStateEffectType type = currentUI.Effect.Type;

                if (currentUI != null && currentUI.Effect.RemainRounds == 0 && type == CombatStateEffectType.倒數效果)
                {
                    removeUIList.Add(currentUI);
                }

                else if (type == CombatStateEffectType.常駐 && currentUI.Effect.IsRemove)
                {
                    removeUIList.Add(currentUI);
                }

                else if (type == CombatStateEffectType.倒數觸發 && currentUI.Effect.RemainRounds == -1)
                {
                    removeUIList.Add(currentUI);
                }
                else
                {
                    currentUI.UpdateEffect();
                }
            }

            // Removals wait until after both scans so the index loops never skip an entry; each
            // effect's Remove coroutine finishes before it leaves the list.
            for (int i = 0; i < removeList.Count; i++)
            {
                CombatStateEffect item = removeList[i];
                yield return item.Remove();
                _effects.Remove(item);
            }

            for (int i = 0; i < removeUIList.Count; i++)
            {
                CombatStateEffectUI item = removeUIList[i];
                _effectsUI.Remove(item);
                // Destroys the GameObject exposed as Root, not just the component, so the whole
                // instantiated prefab disappears.
                GameObject.Destroy(item.Root);
            }

            yield return null;
        }

        //更新狀態效果 UI
        public void UpdateStateEffectUI()
        {
            for (int i = 0; i < _effectsUI.Count; i++)
            {
                _effectsUI[i].UpdateEffect();
            }
        }

        /// <summary>
        /// Removes only the first effect and the first UI matching the key, so other instances of a
        /// plural key remain. The effect's own Remove runs before it leaves the list. An unknown
        /// key costs only the final one-frame wait.
        /// </summary>
        public IEnumerator InstantlyRemoveEffectByKey(string key)
        {
            CombatStateEffect effect = _effects.FirstOrDefault(m => m.Key == key);
            CombatStateEffectUI effectUI = _effectsUI.FirstOrDefault(m => m.Effect.Key == key);

            if (effect != null)
            {
                yield return effect.Remove();
                _effects.Remove(effect);
            }

            if (effectUI != null)
            {
                _effectsUI.Remove(effectUI);
                GameObject.Destroy(effectUI.Root);
            }

            yield return null;
        }

        // 受擊之後觸發
        public IEnumerator TriggerEffectAfterAttacked()
        {
            // A dead character triggers nothing. Each effect whose check passes fires once. A 次數
            // effect then uses up one charge: with 2 charges it has 1 after the first hit and 0
            // after the second, and at 0 it is removed by key once the loop ends.
            if (IsDead)
            {
                yield break;
            }

            List<string> removeList = new List<string>();
            for (int i = 0; i < _effects.Count; i++)
            {
                CombatStateEffect currentEffect = _effects[i];
                CombatStateEffectType type = currentEffect.Type;
                if (currentEffect != null && currentEffect.CheckTriggerAfterAttacked())
                {
                    yield return currentEffect.TriggerAfterAttacked();

                    if (type == CombatStateEffectType.次數 && currentEffect.RemainRounds > 0)
                    {
                        currentEffect.RemainRounds--;

                        CombatStateEffectUI effectUI = _effectsUI.FirstOrDefault(m => m.Effect.Key == currentEffect.Key);
                        if (effectUI != null)
                        {
                            effectUI.UpdateEffect();
                        }

                        if (currentEffect.RemainRounds == 0)
                        {
                            removeList.Add(currentEffect.Key);
                        }
                    }
                }
            }

            for (int i = 0; i < removeList.Count; i++)
            {
                string key = removeList[i];
                yield return InstantlyRemoveEffectByKey(key);
            }
        }

        // 攻擊中觸發
        public IEnumerator TriggerEffectDuringAttack()
        {
            // Every effect is given its during-attack hook in insertion order, with no type or
            // round filter.
            for (int i = 0; i < _effects.Count; i++)
            {
                CombatStateEffect currentEffect = _effects[i];
                if (currentEffect != null)
                {
                    yield return currentEffect.TriggerDuringAttack();
                }
            }
        }

        //思考
        public IEnumerator Think(string text)
        {
            // An empty or null text shows nothing. Otherwise the line appears over a darkening
            // mask and the coroutine blocks until CombatManager reports the next input; Say does
            // the same without the mask.
            if (string.IsNullOrEmpty(text)) yield break;

            CombatManager combatManager = CombatManager.Instance;

            combatManager.ShowDialogBlackMask(true);

            _dialog.Say(Stat.Data.Name, text, Stat.Data.HeadImage);

            yield return combatManager.WaitNextInput();

            combatManager.ShowDialogBlackMask(false);

            _dialog.Hide();
        }

        //說話
        public IEnumerator Say(string text)
        {
            if (string.IsNullOrEmpty(text)) yield break;

            _dialog.Say(Stat.Data.Name, text, Stat.Data.HeadImage);

            yield return CombatManager.Instance.WaitNextInput();

            _dialog.Hide();
        }

        //顯示對話框
        public void ShowDialog(string text)
        {
            // Returns at once, leaving the box open until HideDialog; unlike Say it does not wait
            // for input.
            _dialog.Say(Stat.Data.Name, text, Stat.Data.HeadImage);
        }

        //隱藏對話框
        public void HideDialog()
        {
            _dialog.Hide();
        }

        //角色修改血量
        public IEnumerator ModifyHealth(int value)
        {
            // Once dead, further changes are ignored. The stat and its UI update first, then the
            // health percentage decides the state: 0 or below marks death, plays the die sound and
            // waits for the death animation; 15 sets weak; 50 clears weak.
            if (_alreadyDead)
            {
                yield break;
            }

            yield return Stat.ModifyHealth(value);
            yield return _statUI.UpdateHealth();

            float currentHealthPct = Stat.CurrentHealthPct;

            if (currentHealthPct <= 0)
            {
                // Set before the death animation so any health change arriving while it plays is
                // dropped.
                _alreadyDead = true;
                SoundManager.Instance.PlaySound(Stat.Data.DieSoundData.Key);
                yield return _characterController.Die(1);
            }
            else if (currentHealthPct <= 20)
            {
                _characterController.SetWeak(true);
            }
            else
            {
                _characterController.SetWeak(false);
            }
        }

        //角色修改風塵
        public IEnumerator ModifyStamina(int value)
        {
            // Ignored once dead. After the stat changes, the level text is refreshed because the
            // stamina level decides the ultimate tier.
            if (IsDead)
            {
                yield break;
            }

            yield return Stat.ModifyStamina(value);
            yield return _statUI.UpdateStamina();

            UI.SetLevelText(GetStaminaLevel());
        }

        /// <summary>
        /// Both bar animations start together and the two yields wait for each, so they run in
        /// parallel.
        /// </summary>
        public IEnumerator UpdateStat()
        {
            Coroutine healthCoroutine = StartCoroutine(_statUI.UpdateHealth());
            Coroutine staminaCoroutine = StartCoroutine(_statUI.UpdateStamina());

            yield return healthCoroutine;
            yield return staminaCoroutine;
        }

        #region 動作

        //判斷是否為自動行動
        public bool IsAutoAction()
        {
            // True when the character cannot act or any crazy mode is set, meaning the choice
            // comes from AutoAction rather than from input.
            if (!Stat.CanAction)
            {
                return true;
            }
            else if (Stat.CrazyMode != CombatCrazyMode.None)
            {
                return true;
            }

            return false;
        }

        //設定當下行動
        public void SetCurrentAction(CombatActionResult result)
        {
            // The display name is refreshed right away so the item's current, possibly overridden,
            // name is copied into the result.
            CurrentActionResult = result;
            UpdateCurrentActionName();
        }

        //設定行動名稱
        public void SetActionName(CombatActionType type, string key)
        {
            // The key is prefixed with "CombatAction/" before lookup. All three ultimate tiers
            // rename the shared UltimateAction, and types without an item are ignored.
            CombatActionItem action = GetActionItem(type);

            if (action != null)
            {
                LocalizationManager l10n = LocalizationManager.Instance;
                string name = l10n.LocaleResolver.GetString("CombatAction/" + key);
                action.SetName(name);
            }

        }

        //重設行動名稱
        public void ResetActionName(CombatActionType type)
        {
            // Types without an item, such as 無動作, are ignored.
            CombatActionItem action = GetActionItem(type);

            if (action != null)
            {
                action.ResetName();
            }
        }

        //自動動作
        //狂暴用
        public CombatActionResult AutoAction()
        {
            // A character that cannot act returns 無法動作. Crazy modes are then tried in order: Talk,
            // Block, Attack, Weapon, Ultimate, AttackWeapon. Each forced action is chosen only if
            // its CanUse check passes. If no mode applies, or its action is unusable, the result
            // is 無動作 with 無氣力.
            CombatActionResult result = new CombatActionResult();

            if (!Stat.CanAction)
            {
                result.Action = CombatActionType.無動作;
                result.ResultType = CombatActionResultType.無法動作;

                return result;
            }

            int currentStamina = Stat.CurrentStamina;
            int talkingStamina = Mathf.Abs(GetActionCost(CombatActionType.嘴砲));
            int attackStamina = Mathf.Abs(GetActionCost(CombatActionType.捅人));
            int weaponStamina = Mathf.Abs(GetActionCost(CombatActionType.暗器));
            int blockStamina = Mathf.Abs(GetActionCost(CombatActionType.備揍));

            CombatCrazyMode crazyMode = Stat.CrazyMode;

            //發瘋嘴砲
            if (crazyMode == CombatCrazyMode.Talk && CanUseTalkAction())
            {
                result.Action = CombatActionType.嘴砲;
                result.ResultType = CombatActionResultType.自動攻擊;
                return result;
            }
            //發瘋備揍
            else if (crazyMode == CombatCrazyMode.Block && CanUseBlockAction())
            {
                result.Action = CombatActionType.備揍;
                result.ResultType = CombatActionResultType.自動攻擊;
                return result;
            }
            // Computed once and reused by the Attack and AttackWeapon branches.
            bool canAttack = CanUseAttackAction();
            //發瘋連擊
            if (crazyMode == CombatCrazyMode.Attack && canAttack)
            {
                result.Action = CombatActionType.捅人;
                result.ResultType = CombatActionResultType.自動攻擊;
                return result;
            }

            bool canWeapon = CanUseWeaponAction();
            if (crazyMode == CombatCrazyMode.Weapon && canWeapon)
            {
                result.Action = CombatActionType.暗器;
                result.ResultType = CombatActionResultType.自動攻擊;
                return result;
            }
            //發瘋絕招
            else if (crazyMode == CombatCrazyMode.Ultimate && CanUseUltimateAction())
            {
                // The ultimate is returned at the tier the current stamina reaches, not as a fixed
                // tier.
                result.Action = GetCurrentUltimateLevel();
                result.ResultType = CombatActionResultType.自動攻擊;
                return result;
            }

            //發瘋攻武
            else if (crazyMode == CombatCrazyMode.AttackWeapon)
            {
                // With both actions usable this is a coin flip. With one usable, that one is
                // chosen. With neither, the result returns without Action or ResultType being set
                // by this method.
                if (canAttack && canWeapon)
                {
                    // Random.value lies in [0, 1]; values under 0.5 pick 暗器 and the rest pick 捅人.
                    if (Random.value < 0.5f)
                    {
                        result.Action = CombatActionType.暗器;
                    }
                    else
                    {
                        result.Action = CombatActionType.捅人;
                    }
                    result.ResultType = CombatActionResultType.自動攻擊;
                }
                else if (canAttack)

                {
                    result.Action = CombatActionType.捅人;
                    result.ResultType = CombatActionResultType.自動攻擊;
                }
                else if (canWeapon)

                {
                    result.Action = CombatActionType.暗器;
                    result.ResultType = CombatActionResultType.自動攻擊;
                }

                return result;
            }

            result.Action = CombatActionType.無動作;
            result.ResultType = CombatActionResultType.無氣力;
            return result;
        }
        //意圖
        public CombatActionResult GetActionByStat()
        {
            // Picks one usable action at random, weighted by its rate from stat data. The weights
            // need not sum to 1, because the roll is made over their total.
            CombatActionResult result = new CombatActionResult();
            float rate = Random.value;

            CombatStat stat = Stat.Data;

            //創造範圍
            _actionRate = new List<CombatActionRate>();

            // Unusable actions get no entry, so their weight is shared out among the rest rather
            // than turning into a no-action chance.
            if (CanUseUltimateAction())
            {
                _actionRate.Add(new CombatActionRate(CombatActionType.絕招1, stat.UltimateRate));
            }
            if (CanUseWeaponAction())
            {
                _actionRate.Add(new CombatActionRate(CombatActionType.暗器, stat.WeaponkRate));
            }
            if (CanUseAttackAction())
            {
                _actionRate.Add(new CombatActionRate(CombatActionType.捅人, stat.AttackRate));
            }
            if (CanUseTalkAction())
            {
                _actionRate.Add(new CombatActionRate(CombatActionType.嘴砲, stat.TalkRate));
            }
            if (CanUseBlockAction())
            {
                _actionRate.Add(new CombatActionRate(CombatActionType.備揍, stat.BlockRate));
            }

            if (_actionRate.Count > 0)
            {
                // Ranges are laid end to end. With weapon 20, attack 50, talk 10 and block 20,
                // weapon covers [0,20), attack [20,70), talk [70,80) and block [80,100), so a roll
                // of 75 picks talk.
                float currentRate = 0f;
                float total = 0f;

                for (int i = 0; i < _actionRate.Count; i++)
                {
                    CombatActionRate item = _actionRate[i];
                    item.Min = currentRate;
                    item.Max = item.Min + item.Rate;

                    currentRate = item.Max;

                    total += item.Rate;
                }

                // When all weights are zero the total is 0, no range can contain the roll, and the
                // method falls through to the 無氣力 result.
                float random = Random.Range(0, total);
                CombatActionRate value = _actionRate.FirstOrDefault(x => x.Min <= random && x.Max > random);

                if (value != null)
                {
                    CombatActionType type = value.ActionType;

                    // The single 絕招1 entry stands for the ultimate in general and is resolved here
                    // to the tier the current stamina reaches.
                    if (type == CombatActionType.絕招1)
                    {
                        result.Action = GetCurrentUltimateLevel();
                    }
                    else
                    {
                        result.Action = type;
                    }

                    return result;
                }

            }

            result.Action = CombatActionType.無動作;
            result.ResultType = CombatActionResultType.無氣力;
            return result;
        }

        //更新當前動作名稱
        public void UpdateCurrentActionName()
        {
            // Actions without an item, such as 無動作, get the localized idle name.
            CombatActionItem item = GetActionItem(CurrentActionResult.Action);

            if (item == null)
            {
                CurrentActionResult.Name = LocalizationManager.Instance.LocaleResolver.GetString("CombatAction/idle");
            }
            else
            {
                CurrentActionResult.Name = item.Name;
            }
        }

        /// <summary>
        /// The three ultimate tiers map to the same item; every other type returns null, which
        /// callers treat as no cost and no custom name.
        /// </summary>
        public CombatActionItem GetActionItem(CombatActionType type)
        {
            CombatActionItem item = null;

            switch (type)
            {
                case CombatActionType.嘴砲:
                    item = TalkAction;
                    break;
                case CombatActionType.捅人:
                    item = AttackAction;
                    break;
                case CombatActionType.暗器:
                    item = WeaponAction;
                    break;
                case CombatActionType.備揍:
                    item = BlockAction;
                    break;
                case CombatActionType.絕招1:
                case CombatActionType.絕招2:
                case CombatActionType.絕招3:
                    item = UltimateAction;
                    break;
            }

            return item;
        }

        /// <summary>
        /// A first pass before CompareAction. It may fix IsSuccess early and returns at the first
        /// rule that applies. If none applies, IsSuccess is left for CompareAction to decide.
        /// </summary>
        public void CheckActionResult(CombatActionResult selfActionResult, CombatActionResult targetActionResult, CombatActionController target)
        {
            CombatStatController attackerStat = Stat;
            CombatStatController attackedStat = target.Stat;

            CombatActionType attackType = selfActionResult.Action;
            CombatActionType attackedType = targetActionResult.Action;

            //強制攻擊歸零
            selfActionResult.IsForce = false;
            // Forced-attack flags on both results are cleared at the start of every check.
            targetActionResult.IsForce = false;

            //行動失敗
            if (Random.value <= attackerStat.ActionFailureRate)
            {
                // A failure roll at or below ActionFailureRate turns the action into 無動作 with
                // 行動失敗; with a rate of 0.1 this happens about one time in ten.
                selfActionResult.IsSuccess = false;
                selfActionResult.Action = CombatActionType.無動作;
                selfActionResult.ResultType = CombatActionResultType.行動失敗;
                return;
            }

            //無法動作
            if (attackType == CombatActionType.無動作)
            {
                // The action type read before the failure roll decides this branch, so an action
                // that was already 無動作 fails without a result type of its own.
                selfActionResult.IsSuccess = false;
                return;
            }

            //受襲者對攻擊著無效化， 且行動者對受襲者為有效化
            if (attackerStat.Invincible && !attackedStat.Invincible)
            {
                // An invincible attacker beats a target that is not invincible, whatever the
                // target chose.
                selfActionResult.IsSuccess = true;
                return;
            }

            // 受襲對象在對方行動時無法動作
            if (attackedType == CombatActionType.無動作 || attackedType == CombatActionType.備揍)
            {
                // When the target is idle or blocking, the action goes through.
                selfActionResult.IsSuccess = true;
                return;
            }

            //如果受攻者對於所有動作無效化 則攻擊者失敗
            if (attackedStat.Invincible)
            {
                // Reached only when the target is invincible and acting; if both sides are
                // invincible, the attacker ends up here.
                selfActionResult.IsSuccess = false;
                selfActionResult.Action = CombatActionType.無動作;
                selfActionResult.ResultType = CombatActionResultType.絕對先制攻擊;
                return;
            }
        }

        //判斷攻擊者是否成功
        public void CompareAction(CombatActionResult selfActionResult, CombatActionResult targetActionResult, CombatActionController target)
        {
            // Settles success from the pair of chosen actions. 嘴砲 fails only against 捅人. 捅人 and 暗器
            // fail only against an ultimate. Ultimates and 備揍 always succeed. Any other type
            // leaves IsSuccess as it was.
            CombatStatController attackerStat = Stat;
            CombatStatController attackedStat = target.Stat;

            CombatActionType attackType = selfActionResult.Action;
            CombatActionType attackedType = targetActionResult.Action;

            // Parry is cleared on every comparison, so it reflects only what is set after this
            // call.
            selfActionResult.IsParry = false;

            switch (attackType)
            {
                case CombatActionType.嘴砲:
                    if (attackedType == CombatActionType.捅人)
                    {
                        selfActionResult.IsSuccess = false;
                    }
                    else
                    {
                        selfActionResult.IsSuccess = true;
                    }
                    break;
                case CombatActionType.捅人:
                    if (targetActionResult.IsUltimateAction())
                    {
                        selfActionResult.IsSuccess = false;
                    }
                    else
                    {
                        selfActionResult.IsSuccess = true;
                    }
                    break;
                case CombatActionType.暗器:
                    if (targetActionResult.IsUltimateAction())
                    {
                        selfActionResult.IsSuccess = false;
                    }
                    else
                    {
                        selfActionResult.IsSuccess = true;
                    }
                    break;
                case CombatActionType.絕招1:
                case CombatActionType.絕招2:
                case CombatActionType.絕招3:
                    selfActionResult.IsSuccess = true;
                    break;
                case CombatActionType.備揍:
                    selfActionResult.IsSuccess = true;
                    break;
            }
        }

        //攻擊失敗
        public void AttackFailure(CombatStatController attacked)
        {
            // Only writes a fixed log line through CombatManager; the parameter is not read.
            AddGameLog("攻擊失敗");
        }

        //檢查所有動作
        public bool CanUseAnyAction()
        {
            // True only when the character may act at all and at least one action passes its own
            // usability check.
            return Stat.CanAction && (CanUseAttackAction() || CanUseTalkAction() || CanUseBlockAction() || CanUseWeaponAction() || CanUseUltimateAction());
        }

        //檢查是否可以用嘴砲行動
        public bool CanUseTalkAction()
        {
            // Crazy modes other than Talk rule out talking, as does the BlockTalk flag. A positive
            // cost is a gain and is always allowed; otherwise stamina must cover it, so cost -7
            // with stamina 6 fails and cost 0 passes.
            if (Stat.CrazyMode != CombatCrazyMode.None && Stat.CrazyMode != CombatCrazyMode.Talk)
            {
                return false;
            }

            if (Stat.BlockTalk)
            {
                return false;
            }

            int cost = GetActionCost(CombatActionType.嘴砲);
            if (cost > 0)
            {
                return true;
            }
            else
            {
                return Stat.Data.CurrentStamina >= Mathf.Abs(cost);
            }
        }

        //檢查是否可以用捅人行動
        public bool CanUseAttackAction()
        {
            // Allowed in no crazy mode and in the Attack and AttackWeapon modes; blocked by
            // BlockAttack. The stamina rule matches the talk check.
            if (Stat.CrazyMode != CombatCrazyMode.None && Stat.CrazyMode != CombatCrazyMode.Attack && Stat.CrazyMode != CombatCrazyMode.AttackWeapon)
            {
                return false;
            }

            if (Stat.BlockAttack)
            {
                return false;
            }

            int cost = GetActionCost(CombatActionType.捅人);
            if (cost > 0)
            {
                return true;
            }
            else
            {
                return Stat.Data.CurrentStamina >= Mathf.Abs(cost);
            }
        }

        //檢查是否可以用暗器行動
        public bool CanUseWeaponAction()
        {
            // Allowed in no crazy mode and in the Weapon and AttackWeapon modes; blocked by
            // BlockWeapon. The stamina rule matches the talk check.
            if (Stat.CrazyMode != CombatCrazyMode.None && Stat.CrazyMode != CombatCrazyMode.Weapon && Stat.CrazyMode != CombatCrazyMode.AttackWeapon)
            {
                return false;
            }

            if (Stat.BlockWeapon)
            {
                return false;
            }

            int cost = GetActionCost(CombatActionType.暗器);
            if (cost > 0)
            {
                return true;
            }
            else
            {
                return Stat.Data.CurrentStamina >= Mathf.Abs(cost);
            }
        }

        //檢查是否可以用備揍行動
        public bool CanUseBlockAction()
        {
            // Only crazy modes other than Block rule this out; no flag blocks it. The stamina rule
            // matches the talk check.
            if (Stat.CrazyMode != CombatCrazyMode.None && Stat.CrazyMode != CombatCrazyMode.Block)
            {
                return false;
            }

            int cost = GetActionCost(CombatActionType.備揍);
            if (cost > 0)
            {
                return true;
            }
            else
            {
                return Stat.Data.CurrentStamina >= Mathf.Abs(cost);
            }
        }

        //檢查是否可以用絕招行動
        public bool CanUseUltimateAction()
        {
            // Allowed only in no crazy mode or Ultimate mode, and blocked by BlockUltimate. The
            // cost checked is that of the tier the current stamina reaches.
            if (Stat.CrazyMode != CombatCrazyMode.None && Stat.CrazyMode != CombatCrazyMode.Ultimate)
            {
                return false;
            }

            if (Stat.BlockUltimate)
            {
                return false;
            }

            CombatActionType action = GetCurrentUltimateLevel();

            int cost = GetActionCost(action);
            if (cost > 0)
            {
                return true;
            }
            else
            {
                return Stat.Data.CurrentStamina >= Mathf.Abs(cost);
            }
        }

        //取得當前行動消耗
        public int GetActionCost(CombatActionType action)
        {
            // Returns the cost stored on the item, which may differ from the table default after
            // SetActionCost. Because the ultimate tiers share one item, all three report whatever
            // cost was last stored on it. Types without an item return 0.
            CombatActionItem item = GetActionItem(action);

            if (item == null)
            {
                return 0;
            }
            else
            {
                return item.Cost;
            }
        }

        //取得預設行動消耗
        public int GetDefaultActionCost(CombatActionType action)
        {
            // Reads the tables by Disposition level. Disposition 65 gives level 3, so attack costs
            // -6, block -4 and 絕招2 -48. Types that are not listed return 0.
            int level = GetStatLevel(Stat.Disposition);

            int cost = 0;

            switch (action)
            {
                case CombatActionType.嘴砲:
                    cost = _takingCostLevel[level];
                    break;
                case CombatActionType.捅人:
                    cost = _attackCostLevel[level];
                    break;
                case CombatActionType.暗器:
                    cost = _weaponCostLevel[level];
                    break;
                case CombatActionType.備揍:
                    cost = _blockCostLevel[level];
                    break;
                case CombatActionType.絕招1:
                    cost = _ultimateOneCostLevel[level];
                    break;
                case CombatActionType.絕招2:
                    cost = _ultimateTwoCostLevel[level];
                    break;
                case CombatActionType.絕招3:
                    cost = _ultimateThreeCostLevel[level];
                    break;
            }

            return cost;
        }

        //設定動作消耗
        public void SetActionCost(CombatActionType action, int cost)
        {
            // Has no effect for types without an item; setting any ultimate tier writes the shared
            // UltimateAction cost.
            CombatActionItem item = GetActionItem(action);
            if (item != null)
            {
                item.SetCost(cost);
            }
        }

        //恢復預設動作消耗
        public void ResetDefaultActionCost()
        {
            // Restores the four basic actions and writes only the current tier's ultimate cost
            // onto the shared item, so the stored ultimate cost reflects the stamina at the time
            // of the call.
            ResetDefaultActionCost(CombatActionType.嘴砲);
            ResetDefaultActionCost(CombatActionType.捅人);
            ResetDefaultActionCost(CombatActionType.暗器);
            ResetDefaultActionCost(CombatActionType.備揍);
            CombatActionType action = GetCurrentUltimateLevel();
            ResetDefaultActionCost(action);
        }

        //恢復預設動作消耗
        public void ResetDefaultActionCost(CombatActionType action)
        {
            // For a type without an item the default is computed but not stored anywhere.
            int cost = GetDefaultActionCost(action);

            CombatActionItem item = GetActionItem(action);
            if (item != null)
            {
                item.SetCost(cost);
            }
        }

        //取得恢復的風塵
        public int GetRestoreStamina()
        {
            // Disposition 30 gives level 1, so 4 stamina is restored.
            int level = GetStatLevel(Stat.Disposition);
            return _restoreStaminaLevel[level];
        }

        /// <summary>
        /// The chance comes from the Training level and the attacker's talking value, plus
        /// AdditionAngryValue, read as a percentage. At level 2 with talking 60 the value is 60/2 +
        /// 10 = 40; a bonus of 5 makes it 0.45. Integer division truncates, so 50/3 gives 16.
        /// </summary>
        public bool IsAngry(int attackerTalking)
        {
            int level = GetStatLevel(Stat.Training);
            int bonus = Stat.AdditionAngryValue.FinalValue;

            int angryValue = 0;
            float angryPct;

            // Level 0 matches no case, so its angry value stays 0 and only the bonus counts.
            switch (level)
            {
                case 1:
                    DiceResult dice1 = DiceUtils.GetDiceResult(6, 6);

                    // Level 1 adds the result of DiceUtils.GetDiceResult(6, 6) on top of a quarter
                    // of the talking value plus 25.
                    angryValue = attackerTalking / 4 + 25 + dice1.Result;
                    break;
                case 2:
                    angryValue = attackerTalking / 2 + 10;
                    break;
                case 3:
                    angryValue = attackerTalking / 3 + 10;
                    break;
                case 4:
                    angryValue = attackerTalking / 3 - 5;
                    break;
                case 5:
                    angryValue = attackerTalking / 3 - 10;
                    break;

            }

            angryPct = (angryValue + bonus) / 100f;
            return (Random.value < angryPct);
        }

        /// <summary>
        /// Disposition level 1 gives a 20% chance, level 2 gives 10% and level 3 gives 5%. Levels 0
        /// and 4 keep chance 0, and Random.value is never below 0, so they never return true.
        /// </summary>
        public bool IsCoward()
        {
            int level = GetStatLevel(Stat.Disposition);
            float chance = 0f;

            switch (level)
            {
                case 1:
                    chance = 0.2f;
                    break;
                case 2:
                    chance = 0.1f;
                    break;
                case 3:
                    chance = 0.05f;
                    break;
            }

            return (Random.value < chance);
        }

        /// <summary>
        /// Picks one effect key by Disposition level and adds it only if it is not already present.
        /// Levels 1 and 2 are also skipped when the skillLevel0 key is active. Level 4 adds
        /// nothing.
        /// </summary>
        public IEnumerator AddWeaponBuff()
        {
            int level = GetStatLevel(Stat.Disposition);

            string skillLevel4 = "B4108_1";
            string skillLevel3 = "B4108_2";
            string skillLevel2 = "B4108_3";
            string skillLevel1 = "B4109";
            string skillLevel0 = "B001";

            switch (level)
            {
                case 0:
                    if (!ExistEffect(skillLevel2))
                    {
                        yield return AddStateEffect(skillLevel2, 0);
                    }
                    break;
                case 1:
                    if (!ExistEffect(skillLevel3) && !ExistEffect(skillLevel0))
                    {
                        yield return AddStateEffect(skillLevel3, 0);
                    }
                    break;
                case 2:
                    if (!ExistEffect(skillLevel4) && !ExistEffect(skillLevel0))
                    {
                        yield return AddStateEffect(skillLevel4, 0);
                    }

                    break;
                case 3:
                    if (!ExistEffect(skillLevel1))
                    {
                        yield return AddStateEffect(skillLevel1, 0);
                    }
                    break;

            }
        }

        /// <summary>
        /// For 備揍 this returns the block restore value; for any other action it returns the weapon
        /// restore value. At level 4 the weapon value is -3, a loss.
        /// </summary>
        public int GetWeaponRestoreStamina(CombatActionType action)
        {
            int level = GetStatLevel(Stat.Disposition);

            if (action == CombatActionType.備揍)
            {
                return _blockRestoreLevel[level];
            }
            else
            {
                return _weaponRestoreLevel[level];
            }
        }

        /// <summary>
        /// For 備揍 this returns the block restore value; for any other action it returns the attack
        /// restore value.
        /// </summary>
        public int GetAttackResotreStaminaLevel(CombatActionType action)
        {
            int level = GetStatLevel(Stat.Disposition);

            if (action == CombatActionType.備揍)
            {
                return _blockRestoreLevel[level];
            }
            else
            {
                return _attackResotreLevel[level];
            }
        }

        /// <summary>
        /// Resolves the key through CombatManager's effect database and creates an instance bound
        /// to this GameObject. An unknown key logs a warning, waits one frame and adds nothing.
        /// </summary>
        public IEnumerator AddStateEffect(string key, int addRounds)
        {
            CombatStateEffectScriptable state = CombatManager.Instance.EffectDatabase.GetByKey(key);

            if (state == null)
            {
                Debug.LogWarning(string.Format("技能 {0} 未定義", key));
                yield return null;
                yield break;
            }

            CombatStateEffect instance = state.Init(this.gameObject);

            // addRounds adds to the starting count defined by the effect data; AddEffect may still
            // merge, replace or discard the instance by its own rules.
            instance.RemainRounds += addRounds;

            yield return AddEffect(instance);

        }

        #endregion
        public IEnumerator Shake(float duration)
        {
            yield return _characterController.Shake(duration);
        }

        /// <summary>
        /// A hit marks the current result as hit and plays the shake. A miss plays the dodge only
        /// when no other animation is running.
        /// </summary>
        public IEnumerator HandleDodgeAction(bool hit, float shakeDuraion)
        {
            if (hit)
            {
                CurrentActionResult.IsGetHit = true;
                yield return Shake(shakeDuraion);
            }
            else if (!Character.CheckAnimationProcessing())
            {
                yield return Character.Dodge();
            }
        }

        #region 毒
        /// <summary>
        /// Poison escalates through keyed stage effects at 50 and 100, and through a third effect
        /// when the meter is full. The stage flags are read before the change, so a stage is only
        /// swapped when the value crosses into a band it is not already in.
        /// </summary>
        public IEnumerator ModifyPoisonValue(int value)
        {
            int value1 = 50;
            int value2 = 100;

            string level1 = "D101";
            string level2 = "D102";
            string level3 = "D103";

            bool isLevel1 = ExistEffect(level1);
            bool isLevel2 = ExistEffect(level2);

            int oldValue = Stat.Data.CurrentPoisonValue;

            Stat.ModifyPoisonValue(value);

            int currentValue = Stat.Data.CurrentPoisonValue;
            // The meter animates only when the value actually changed.
            if (currentValue != oldValue)
            {
                yield return _statUI.UpdatePoisonValue(Stat.MaxPoisonValue);
            }

            // At the maximum both lower stages are removed, the third stage is added,
            // MaxPoisonValue is subtracted from the meter and the display drops back to level 1.
            if (Stat.IsMaxPoison())
            {
                if (isLevel1)
                {
                    yield return InstantlyRemoveEffectByKey(level1);
                }
                if (isLevel2)
                {
                    yield return InstantlyRemoveEffectByKey(level2);
                }

                yield return AddStateEffect(level3, 0);
                Stat.ModifyPoisonValue(Stat.MaxPoisonValue * -1);
                yield return _statUI.UpdatePoisonValue(Stat.MaxPoisonValue);
                UI.SetPoisonLevel(1);
            }
            else
            {
                // A value of 100 or more without stage 2 swaps stage 1 out and stage 2 in. Going
                // from 70 to 110 (below the maximum) moves from stage 1 to stage 2 and UI level 3.
                if (currentValue >= value2 && !isLevel2)
                {
                    if (isLevel1)
                    {
                        yield return InstantlyRemoveEffectByKey(level1);
                    }

                    yield return AddStateEffect(level2, 0);
                    UI.SetPoisonLevel(3);
                }
                else if (currentValue >= value1 && currentValue < value2 && !isLevel1)
                {
                    if (isLevel2)
                    {
                        yield return InstantlyRemoveEffectByKey(level2);
                    }

                    yield return AddStateEffect(level1, 0);
                    UI.SetPoisonLevel(2);
                }
                else if (currentValue == 0)
                {
                    // Values from 1 to 49 match no branch and keep whatever stage is active; only
                    // an exact 0 clears both stages. Dropping from 60 to 30 therefore leaves stage
                    // 1 in place.
                    if (isLevel1)
                    {
                        yield return InstantlyRemoveEffectByKey(level1);
                    }

                    if (isLevel2)
                    {
                        yield return InstantlyRemoveEffectByKey(level2);
                    }

                    UI.SetPoisonLevel(1);
                }
            }

            UI.UpdatePoisonTip(Stat.Data.CurrentPoisonValue);
        }
        #endregion

        #region 麻
        /// <summary>
        /// Mirrors ModifyPoisonValue with its own keys and the same 50/100/maximum stages, driving
        /// the paralysis meter and level display.
        /// </summary>
        public IEnumerator ModifyParalyzedValue(int value)
        {
            int value1 = 50;
            int value2 = 100;

            string level1 = "D201";
            string level2 = "D202";
            string level3 = "D203";

            bool isLevel1 = ExistEffect(level1);
            bool isLevel2 = ExistEffect(level2);

            int oldValue = Stat.Data.CurrentParalyzedValue;

            Stat.ModifyParalyzedValue(value);

            int currentValue = Stat.Data.CurrentParalyzedValue;

            if (currentValue != oldValue)
            {
                yield return _statUI.UpdateParalyzedValue(Stat.MaxParalyzedValue);
            }

            if (Stat.IsMaxParalyzed())
            {
                if (isLevel1)
                {
                    yield return InstantlyRemoveEffectByKey(level1);
                }
                if (isLevel2)
                {
                    yield return InstantlyRemoveEffectByKey(level2);
                }

                yield return AddStateEffect(level3, 0);
                Stat.ModifyParalyzedValue(Stat.MaxParalyzedValue * -1);
                yield return _statUI.UpdateParalyzedValue(Stat.MaxParalyzedValue);
                UI.SetParalyzedLevel(1);
            }
            else
            {
                if (currentValue >= value2 && !isLevel2)
                {
                    if (isLevel1)
                    {
                        yield return InstantlyRemoveEffectByKey(level1);
                    }

                    yield return AddStateEffect(level2, 0);
                    UI.SetParalyzedLevel(3);
                }
                else if (currentValue >= value1 && currentValue < value2 && !isLevel1)
                {
                    if (isLevel2)
                    {
                        yield return InstantlyRemoveEffectByKey(level2);
                    }

                    yield return AddStateEffect(level1, 0);
                    UI.SetParalyzedLevel(2);
                }
                else if (currentValue == 0)
                {
                    if (isLevel1)
                    {
                        yield return InstantlyRemoveEffectByKey(level1);
                    }

                    if (isLevel2)
                    {
                        yield return InstantlyRemoveEffectByKey(level2);
                    }

                    UI.SetParalyzedLevel(1);
                }
            }

            UI.UpdateParalyzedTip(Stat.Data.CurrentParalyzedValue);
        }
        #endregion

        //恢復毒的數值
        public IEnumerator RestorePoisonValue()
        {
            // Lowers the meter by PoisonResist, but always by at least 1: resist 5 gives -5, and
            // resist 0 or less gives -1.
            int value = Mathf.Min(Stat.Data.PoisonResist * -1, -1);
            yield return ModifyPoisonValue(value);
        }

        //恢復麻的數值
        public IEnumerator RestoreParalyzedValue()
        {
            // Lowers the meter by ParalyzedResist, but always by at least 1, and then runs the
            // same stage rules.
            int value = Mathf.Min(Stat.Data.ParalyzedResist * -1, -1);
            yield return ModifyParalyzedValue(value);
        }

        //重設毒的數值
        public IEnumerator ResetPoisonValue()
        {
            // Writes 0 directly and skips the stage logic, so any stage effect and the level
            // display stay as they were.
            Stat.Data.CurrentPoisonValue = 0;
            yield return _statUI.UpdatePoisonValue(Stat.MaxPoisonValue);
        }

        //重設麻的數值
        public IEnumerator ResetParalyzedValue()
        {
            // Writes 0 directly and skips the stage logic, so any stage effect and the level
            // display stay as they were.
            Stat.Data.CurrentParalyzedValue = 0;
            yield return _statUI.UpdateParalyzedValue(Stat.MaxParalyzedValue);
        }

        //回到初始位置
        public IEnumerator MoveToOrigin()
        {
            // DOTween moves the transform back to the position saved in Awake, and the coroutine
            // waits for the tween to finish.
            yield return DG.Tweening.ShortcutExtensions.DOMove(transform, _originPosition, _moveDuration).WaitForCompletion();
        }

        //開始閃爍
        public IEnumerator Flash(Color color)
        {
            yield return _characterController.Flash(color);
        }

        /// <summary>
        /// 取得等級
        /// </summary>
        /// <returns> 目前等級 </returns>
        public int GetStaminaLevel()
        {
            // Stamina is compared, highest first, with the default (table) ultimate costs for the
            // current Disposition level, not with any overridden costs. At level 0 the thresholds
            // are 60, 52 and 40, so stamina 55 gives 2 and 39 gives 0.
            int stamina = Stat.CurrentStamina;

            int level3 = Mathf.Abs(GetDefaultActionCost(CombatActionType.絕招3));
            if (stamina >= level3)
            {
                return 3;
            }
            int level2 = Mathf.Abs(GetDefaultActionCost(CombatActionType.絕招2));
            if (stamina >= level2)
            {
                return 2;
            }
            int level1 = Mathf.Abs(GetDefaultActionCost(CombatActionType.絕招1));

            if (stamina >= level1)
            {
                return 1;
            }

            return 0;
        }

        //取得目前的絕招級別
        public CombatActionType GetCurrentUltimateLevel()
        {
            int level = GetStaminaLevel();

            switch (level)
            {
                case 1:
                    return CombatActionType.絕招1;
                case 2:
                    return CombatActionType.絕招2;
                case 3:
                    return CombatActionType.絕招3;
                // Level 0 still maps to 絕招1, so CanUseUltimateAction goes on to compare stamina
                // against that tier's cost.
                default:
                    return CombatActionType.絕招1;
            }
        }

        //取得當下行動傷害數值
        public void SetCurrentDamageResult(CombatActionType action)
        {
            // 備揍 and any other action leave CurrentDamageResult as the previous action left it.
            switch (action)
            {
                case CombatActionType.嘴砲:
                    UpdateTalkDamageResult();
                    break;
                case CombatActionType.捅人:
                    UpdateAttackDamageResult();
                    break;
                case CombatActionType.暗器:
                    UpdateWeaponDamageResult();
                    break;
                case CombatActionType.絕招1:
                case CombatActionType.絕招2:
                case CombatActionType.絕招3:
                    UpdateUltimateDamageResult();
                    break;
            }
        }

        #region 嘴砲數值

        //取得命中率
        public float GetTalkUltimateHitRate()
        {
            // Half the talking value plus 30, as a percentage: talking 50 gives 0.55. The result
            // is not clamped, so talking above 140 gives more than 1.
            int baseRate = 30;
            int rate = Stat.Talking.FinalValue / 2 + baseRate;
            return rate / 100f;
        }

        //取得絕招嘴砲吸收後的傷害
        public void AbsortTalkUltimateDamage(CombatActionController target)
        {
            // The target removes (its talking / 5 + 60) percent of the base damage. Target talking
            // 50 removes 70%, so a base of 40 becomes 12. The reduced value is written back into
            // this side's damage item and the final value is recalculated.
            int totalDamage = CurrentDamageResult.BaseDamage;

            int absortPct = 60;

            float value = 1f - (target.Stat.Talking.FinalValue / 5 + absortPct) / 100f;
            int newDamage = Mathf.RoundToInt(totalDamage * value);

            CurrentDamageResult.Item.SetBaseValue(newDamage);
            CurrentDamageResult.Item.UpdateFinalValue();
        }

        #endregion

        //顯示骰子點數顯示
        public IEnumerator ShowDiceResult()
        {
            // Shows the dice of the most recent damage calculation on the dice panel, then waits
            // one frame.
            if (CurrentDamageResult != null)
            {
                yield return _diceInfoPanel.SetDice(CurrentDamageResult.Dice);
            }

            yield return null;
        }

        #region 備揍數值

        //取得攻擊招架率
        public float GetAttackParryRate()
        {
            // Defence counts a quarter as a percentage, added to the stat's parry rate and a flat
            // 0.1. Defence 40 gives 0.2 plus the stat rate. The result is not clamped.
            int defense = GetDefence();
            float baseParry = 0.1f;
            return (defense / 4f / 100f) + Stat.AttackParryRate + baseParry;
        }

        //取得格擋減傷
        public float GetBlockAbsorbRate()
        {
            // The share of damage that gets through while blocking: 0.65 minus a quarter of
            // defence as a percentage, so defence 40 keeps 0.55. At defence 260 or more it reaches
            // 0 or below.
            int defence = GetDefence();
            return 0.65f - (defence / 4f / 100) + 0f;
        }

        //取得備揍閃躲率
        public float GetBlockDodgeRate()
        {
            // (1 - GetBaseDodgeRate()) equals the clamped DodgeRate. Dexterity 40, BlockDodgeRate
            // 0.05 and DodgeRate 0.2 give 0.1 + 0.05 + 0.2 = 0.35.
            return Stat.Dexterity.FinalValue / 4f / 100f + Stat.BlockDodgeRate + (1f - GetBaseDodgeRate());
        }

        //取得備揍招架率
        public float GetBlockParryRate()
        {
            // Like the block dodge rate but driven by defence: defence 40, BlockParryRate 0.05 and
            // DodgeRate 0.2 give 0.35.
            return (GetDefence() / 4f / 100f) + Stat.BlockParryRate + (1f - GetBaseDodgeRate());
        }

        //取得吸收傷害
        public int GetAbsortDamage(int damage)
        {
            // Damage is reduced only while this side's current action is 備揍; 20 damage at rate
            // 0.55 becomes 11. Any other action returns the damage unchanged.
            int result = damage;
            if (CurrentActionResult.Action == CombatActionType.備揍)
            {
                float rate = GetBlockAbsorbRate();
                result = Mathf.RoundToInt(damage * rate);
            }
            return result;
        }

        //取得防禦數值
        public int GetDefence()
        {
            return Stat.Defence.FinalValue;
        }

        //更新防禦數值
        public void UpdateDefenceValue()
        {
            // The base is recomputed from the current stats and the final value rebuilt on top of
            // it, so modifiers held by the stat item are applied again.
            int baseDefence = GetBaseDefence();
            CombatStatItem defence = Stat.Defence;
            defence.SetBaseValue(baseDefence);
            defence.UpdateFinalValue();
        }

        //取得基礎防禦數值
        public int GetBaseDefence()
        {
            // The converter's block defence from strength and fist, plus the data's
            // DefenceAddition and flat Defence.
            return _combatStatConvert.GetBlockDefence(Stat.Strength.FinalValue, Stat.Fist.FinalValue) + Stat.Data.DefenceAddition + Stat.Data.Defence;
        }

        #endregion

        // 設定總輸出傷害
        public void SetCurrentTotalDamage(int value)
        {
            CurrentTotalDamage = value;
        }

        #region 暗器數值

        //取得命中率
        public float GetWeaponHitRate()
        {
            // 50 plus how far this side's weapon skill exceeds the target's dexterity (never below
            // 0), plus the hit bonus, as a percentage scaled by HitRate and clamped to [0, 1].
            // Weapon 60 against dexterity 40 with bonus 5 gives 75, so 0.75 at HitRate 1.
            int baseRate = 50;
            int rate = Mathf.RoundToInt(Stat.MartialWeapon.FinalValue - TargetAction.Stat.Dexterity.FinalValue);
            rate = Mathf.Max(rate, 0);
            int bonus = Stat.WeaponHitValue.FinalValue;

            float result = Mathf.Clamp01(((baseRate + rate + bonus) / 100f) * Stat.HitRate);

            Debug.Log(string.Format("{0} 暗器命中 {1}", Stat.name, result));
            return result;
        }

        #endregion

        // 取得嘴砲基礎傷害
        public int GetBaseTalkingDamage()
        {
            // Integer division by 8: talking 50 gives 6.
            return Stat.Talking.FinalValue / 8;
        }

        #region 嘴砲數值
        //更新嘴砲數值
        private void UpdateTalkDamageResult()
        {
            // Rolls GetDiceResult(1, 6) on top of the talking base. Unlike the other updates it
            // does not reset DamageCount or OverrideAnimation, so those keep the previous action's
            // values.
            int totalDamage = GetBaseTalkingDamage();

            DiceResult diceResult = DiceUtils.GetDiceResult(1, 6);
            CurrentDamageResult.Item.SetBaseValue(totalDamage);
            CurrentDamageResult.Dice = diceResult;
            CurrentDamageResult.Item.UpdateFinalValue();
        }
        #endregion

        #region 攻擊數值

        //取得攻擊基礎傷害
        public int GetAttackBaseDamage()
        {
            // The flat bonus and the converter's damage are added before the melee multiplier is
            // applied: (20 + 10) * (1 + 0.2) gives 36.
            int bonus = Stat.Data.AttackDamageAddition;
            int result = _combatStatConvert.GetAttackDamage(Stat.Stamina.FinalValue, Stat.Sword.FinalValue, Stat.Fist.FinalValue);
            int total = bonus + result;
            float multiplier = 1f + Stat.MeleeAttackDamageMultiplier;

            return Mathf.RoundToInt(total * multiplier);
        }

        //更新攻擊數值
        private void UpdateAttackDamageResult()
        {
            // The number of dice comes only from AttackDiceAddition plus AddDice.Attack; each
            // update also sets a single hit and clears any animation override.
            int totalDamage = GetAttackBaseDamage();

            int diceBonus = Stat.AttackDiceAddition.FinalValue;
            int diceAdd = Stat.AddDice.Attack;
            int diceCount = diceBonus + diceAdd;
            DiceResult diceResult = DiceUtils.GetDiceResult(diceCount, 6);

            CurrentDamageResult.Item.SetBaseValue(totalDamage);
            CurrentDamageResult.Dice = diceResult;
            CurrentDamageResult.Item.UpdateFinalValue();

            CurrentDamageResult.DamageCount = 1;
            CurrentDamageResult.OverrideAnimation = "";
        }

        #endregion

        #region 暗器數值

        //取基暗器礎傷害
        public int GetWeaponBaseDamage()
        {
            // The flat bonus is added to the converter's damage for the weapon skill, with no
            // multiplier.
            int bonus = Stat.WeaponDamageAddition.FinalValue;
            int result = _combatStatConvert.GetWeaponDamage(Stat.MartialWeapon.FinalValue);
            return bonus + result;
        }

        /// <summary>
        /// The converter's dice for the weapon skill plus WeaponDiceAddition;
        /// UpdateWeaponDamageResult then adds AddDice.Weapon.
        /// </summary>
        public int GetWeaponBaseDice()
        {
            int baseDice = _combatStatConvert.GetWeaponDice(Stat.MartialWeapon.FinalValue);
            int bonus = Stat.WeaponDiceAddition.FinalValue;
            return baseDice + bonus;
        }

        //更新暗器數值
        private void UpdateWeaponDamageResult()
        {
            // Same steps as the attack update, with weapon damage and weapon dice.
            int totalDamage = GetWeaponBaseDamage();

            int diceCount = GetWeaponBaseDice() + Stat.AddDice.Weapon;
            DiceResult diceResult = DiceUtils.GetDiceResult(diceCount, 6);

            CurrentDamageResult.Item.SetBaseValue(totalDamage);
            CurrentDamageResult.Dice = diceResult;
            CurrentDamageResult.Item.UpdateFinalValue();

            CurrentDamageResult.DamageCount = 1;
            CurrentDamageResult.OverrideAnimation = "";
        }

        #endregion

        #region 絕招數值

        // 取絕招基礎傷害
        public int GetUltimateBaseDamage()
        {
            // UltimateDamageRate goes into the converter as its multiplier, and the attack bonus
            // is added afterward, so the bonus is not multiplied.
            int bonus = Stat.Data.AttackDamageAddition;
            float multiplier = Stat.Data.UltimateDamageRate;
            int result = _combatStatConvert.GetUltimateDamage(Stat.Stamina.FinalValue,
            Stat.Strength.FinalValue,
            Stat.Dexterity.FinalValue,
            Stat.Sword.FinalValue,
            Stat.Fist.FinalValue,
            Stat.MartialWeapon.FinalValue,
            multiplier);

            return bonus + result;
        }

        //更新絕招數值
        private void UpdateUltimateDamageResult()
        {

            // The ultimate shares AttackDiceAddition with normal attacks and adds AddDice.Ultimate
            // to it.
            int diceBonus = Stat.AttackDiceAddition.FinalValue;
            int totalDamage = GetUltimateBaseDamage();
            int diceCount = diceBonus + Stat.AddDice.Ultimate;

            DiceResult diceResult = DiceUtils.GetDiceResult(diceCount, 6);

            CurrentDamageResult.Item.SetBaseValue(totalDamage);
            CurrentDamageResult.Dice = diceResult;
            CurrentDamageResult.Item.UpdateFinalValue();

            CurrentDamageResult.DamageCount = 1;
            CurrentDamageResult.OverrideAnimation = "";
        }


        //取得絕招內功
        public float GetUltimateInteral()
        {
            // (health percentage + stamina / 100) times the stamina-level multiplier. With 80 and
            // stamina 50 at level 2 this gives 80.5 * 1.5 = 120.75.
            float multiplier = GetLevelInternalMultiplier();
            return (Stat.CurrentHealthPct + Stat.Stamina.FinalValue / 100f) * multiplier;
        }

        #endregion

        //取得攻擊命中率
        public float GetAttackHitRate()
        {
            // HitRate scaled by the target's non-dodge share: HitRate 0.9 against DodgeRate 0.2
            // gives 0.72.
            float targetDodgeRate = TargetAction.GetBaseDodgeRate();
            return Stat.HitRate * targetDodgeRate;
        }

        //取得基礎閃躲率
        public float GetBaseDodgeRate()
        {
            // Returns 1 minus DodgeRate clamped to [0, 1], so DodgeRate 0.3 gives 0.7 and 1.4
            // gives 0; callers use it as a hit multiplier.
            float dodge = Stat.DodgeRate;
            dodge = Mathf.Clamp(dodge, 0f, 1f);
            dodge = 1f - dodge;
            return dodge;
        }

        //取得等級骰子加成
        public int GetLevelDice()
        {
            // Indexed by the stamina level from GetStaminaLevel (0 to 3), so each of these arrays
            // has four entries.
            int[] diceLevels = new int[] { 0, 3, 6, 6 };

            int staminaLevel = GetStaminaLevel();
            return diceLevels[staminaLevel];
        }

        //取得層級傷害加成
        public float GetLevelDamageMultiplier()
        {
            // Stamina level 2 or 3 gives 1.2 times the damage, level 1 gives 1.1 and level 0
            // leaves damage unchanged.
            float[] multipliers = new float[] { 1f, 1.1f, 1.2f, 1.2f };

            int staminaLevel = GetStaminaLevel();
            return multipliers[staminaLevel];
        }

        //取得層級傷害減傷
        public float GetLevelDamageAbsorb()
        {
            // A factor applied to incoming damage: level 3 lets through 0.8 and level 0 lets
            // through all of it.
            float[] multipliers = new float[] { 1f, 0.95f, 0.9f, 0.8f };

            int staminaLevel = GetStaminaLevel();
            return multipliers[staminaLevel];
        }

        //取得等級內功加成
        public float GetLevelInternalMultiplier()
        {

            // Used by GetUltimateInteral; stamina level 3 doubles the value.
            float[] multipliers = new float[] { 1f, 1.2f, 1.5f, 2f };

            int staminaLevel = GetStaminaLevel();
            return multipliers[staminaLevel];
        }


        //新增戰鬥日誌
        private void AddGameLog(string log)
        {
            CombatManager.Instance.AddGameLog(log);
        }

        //取得數值等級
        private int GetStatLevel(int stat)
        {
            // Integer division by 20, capped at 4, so the level always fits the five-entry tables
            // for stats of zero or more: 0–19 gives 0, 40–59 gives 2 and 100 or more gives 4.
            int segment = 20; //每級 20 差異
            int level = stat / segment;

            if (level >= 5)
            {
                level = 4;
            }
            return level;
        }

        #region 連擊
        /// <summary>
        /// The combo grows only when the current action both hit and succeeded, but the display is
        /// refreshed every time.
        /// </summary>
        public IEnumerator AddAttackCombo()
        {
            if (CurrentActionResult.IsHit && CurrentActionResult.IsSuccess)
            {
                Stat.AttackComboCount += 1;
            }
            Debug.Log(string.Format("{0} 連擊數:{1}", Stat.CharacterName, Stat.AttackComboCount));
            yield return UpdateAttackCombo();
        }

        public IEnumerator ResetAttackCombo()
        {
            // && binds tighter than ||, so the combo resets when this side was not blocking and
            // the target's attack hit, or when this side's weapon action missed. Being hit while
            // blocking keeps the combo.
            if (CurrentActionResult.Action != CombatActionType.備揍 && TargetAction.CurrentActionResult.IsAnyAttackAction() && TargetAction.CurrentActionResult.IsHit
                || CurrentActionResult.IsWeaponAction() && !CurrentActionResult.IsHit)
            {
                Stat.AttackComboCount = 0;
                yield return UpdateAttackCombo();
            }
        }

        /// <summary>
        /// Pushes the stored combo count to the on-screen text.
        /// </summary>
        public IEnumerator UpdateAttackCombo()
        {
            int value = Stat.AttackComboCount;
            yield return _attackComboText.Setup(value);
        }

        #endregion

        // 更新資訊
        public void UpdateCurrentActionInfoText()
        {
            // Only 嘴砲 (talking value) and 暗器 (weapon hit rate) produce text, each through a
            // localized format string.
            string format = "";

            if (CurrentActionResult != null)
            {
                CombatActionType type = CurrentActionResult.Action;

                if (type == CombatActionType.嘴砲)
                {
                    string key = LocalizationManager.Instance.LocaleResolver.GetString("CombatInfo/actionTalking");
                    int value = Stat.Talking.FinalValue;
                    format = string.Format(key, value);
                }
                else if (type == CombatActionType.暗器)
                {
                    string key = LocalizationManager.Instance.LocaleResolver.GetString("CombatInfo/actionHitRate");
                    float value = GetWeaponHitRate();
                    format = string.Format(key, value);
                }
            }

            // Other actions, or a missing result, pass an empty string, which clears the panel's
            // text.
            _actionInfoPanel.SetActionInfoText(format);

        }
    }
}
