using DG.Tweening;
using Mortal;
using Mortal.Core;
using NaughtyAttributes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Mortal.Combat
{
    /// <summary>
    /// Needs a CombatStatController on the same GameObject, since Awake fetches it with
    /// GetComponent and nearly every member reads it through Stat.
    /// </summary>
    public class CombatActionController : MonoBehaviour
    {
        /// <summary>
        /// Null until Awake has run; Setup and everything after it read Stat.Data, so the stat
        /// controller must already hold its data when Setup is called.
        /// </summary>
        public CombatStatController Stat { get; private set; }
        public CombatStatUI UI { get { return _statUI; } }        
        public CombatActionInfoPanel ActionInfo { get { return _actionInfoPanel; } }
        /// <summary>
        /// Both points come from the character spawned in Setup, so reading them before Setup
        /// dereferences a null _characterController.
        /// </summary>
        public Transform HitPointTransform { get { return _characterController.HitPoint; } }
        public Transform TextPointTransform { get { return _characterController.TextPoint; } }

        /// <summary>
        /// Assigned through SetCurrentAction. GetAbsortDamage, HandleDodgeAction, the combo methods
        /// and UpdateCurrentActionName read it without a null check, so it must be set before they
        /// run; only UpdateCurrentActionInfoText checks for null.
        /// </summary>
        public CombatActionResult CurrentActionResult { get; private set; }
        /// <summary>
        /// Created once in Awake and reused every turn: the Update*DamageResult methods overwrite
        /// its base value and dice in place instead of making a new result.
        /// </summary>
        public CombatDamageResult CurrentDamageResult { get; private set; }
        public string CurrentFailureDialog { get; set; }
        public int CurrentTotalDamage { get; private set; }
        /// <summary>
        /// The opponent passed to Setup. GetWeaponHitRate, GetAttackHitRate and ResetAttackCombo
        /// read it unguarded, and NotifyEffectRemoved forwards removal notices to it when it is not
        /// null.
        /// </summary>
        public CombatActionController TargetAction { get; private set; }
        public string CharacterName { get { return Stat.CharacterName; } }
        public CombatCharacterController Character { get { return _characterController; } }

        /// <summary>
        /// One item per action kind. All three ultimate levels map to the single UltimateAction in
        /// GetActionItem, so a cost or name set for any ultimate level applies to whichever level
        /// is current.
        /// </summary>
        public CombatActionItem TalkAction { get; private set; }
        public CombatActionItem AttackAction { get; private set; }
        public CombatActionItem WeaponAction { get; private set; }
        public CombatActionItem BlockAction { get; private set; }
        public CombatActionItem UltimateAction { get; private set; }

        /// <summary>
        /// Backed by _alreadyDead, which ModifyHealth sets once health drops to zero or below and
        /// only Setup clears again.
        /// </summary>
        public bool IsDead { get { return _alreadyDead; } }

        [Label("準備位置水平位移量")]
        [SerializeField] private float _standbyOffset;

        [Label("移動時間")]
        [SerializeField] private float _moveDuration = 0.5f;

        [Header("設定")]
        [Label("數值計算")] [SerializeField] private CombatStatConvertData _combatStatConvert;

        [Header("UI")]
        [Label("狀態")] [SerializeField] private CombatStatUI _statUI;
        [Label("對話框")] [SerializeField] private CombatDialogUI _dialog;
        /// <summary>
        /// Buff, Debuff and Support effects each get an instance of their own prefab under their
        /// own container when AddEffect shows them; effects of any other StateType get no icon.
        /// </summary>
        [Label("Buff 狀態容器")] [SerializeField] private Transform _stateBuffContainer;
        [Label("Buff Prefab")] [SerializeField] private GameObject _buffPrefab;
        [Label("Debuff 狀態容器")] [SerializeField] private Transform _stateDebuffContainer;
        [Label("Debuff Prefab")] [SerializeField] private GameObject _debuffPrefab;
        [Label("Support Prefab")] [SerializeField] private GameObject _supportPrefab;
        [Label("Support 狀態容器")] [SerializeField] private Transform _stateSupportContainer;
        [Label("人物狀態")] [SerializeField] private CombatCharacterStatusUI _characterStatus;
        [Label("動作資訊面板")] [SerializeField] private CombatActionInfoPanel _actionInfoPanel;
        [Label("動作骰子面板")] [SerializeField] private CombatDiceInfoPanel _diceInfoPanel;
        /// <summary>
        /// Shows Stat.AttackComboCount; refreshed only through UpdateAttackCombo.
        /// </summary>
        [Label("連擊數")] [SerializeField] private CombatAttackComboText _attackComboText;
        

        [Header("物件參考")]
        [Label("角色生成物件")] [SerializeField] private Transform _characterTransform;

        private CombatCharacterController _characterController;
        /// <summary>
        /// Position captured in Awake before _standbyOffset is applied; it is the destination of
        /// MoveToOrigin.
        /// </summary>
        private Vector3 _originPosition;
        /// <summary>
        /// Icon list kept beside _effects; it only holds entries for effects whose Show flag was
        /// true, and lookups match on effect key and take the first hit, so with several effects
        /// sharing a key only the first icon is found.
        /// </summary>
        private List<CombatStateEffectUI> _effectsUI;
        /// <summary>
        /// Live effect list in insertion order. The phase coroutines walk it by index and re-read
        /// Count on each pass, so an effect appended while a hook is running is also visited in
        /// that same pass.
        /// </summary>
        private List<CombatStateEffect> _effects;
        /// <summary>
        /// Rebuilt from scratch on each GetActionByStat call; it only serves as a working buffer
        /// for the weighted draw.
        /// </summary>
        private List<CombatActionRate> _actionRate;
        /// <summary>
        /// These tables all have five entries, indexed by the 0 to 4 result of GetStatLevel. This
        /// one is returned by GetRestoreStamina for the Disposition level; for example, Disposition
        /// 45 gives level 2 and a value of 5.
        /// </summary>
        private static readonly int[] _restoreStaminaLevel = { 3, 4, 5, 6, 7 };
        /// <summary>
        /// Default talk cost per Disposition level. A positive value makes CanUseTalkAction pass
        /// with no stamina check; a negative one needs that much stamina. For example, level 4
        /// gives -3, so 3 stamina is required.
        /// </summary>
        private static readonly int[] _takingCostLevel = { 3, 2, 0, -1, -3 };

        /// <summary>
        /// Default attack cost per Disposition level (always negative, so stamina is needed), with
        /// the paired table below that GetAttackResotreStaminaLevel returns for non-block actions.
        /// </summary>
        private static readonly int[] _attackCostLevel = { -8, -7, -7, -6, -5 };
        private static readonly int[] _attackResotreLevel = { 0, 1, 2, 3, 4 };

        /// <summary>
        /// Default weapon cost per Disposition level, and the restore values that
        /// GetWeaponRestoreStamina returns for non-block actions; the level 4 restore is negative.
        /// </summary>
        private static readonly int[] _weaponCostLevel = { -3, -5, -7, -7, -10 };
        private static readonly int[] _weaponRestoreLevel = { 1, 1, 0, 2, -3 };

        /// <summary>
        /// Default block cost, and the block restore values that both restore getters return
        /// whenever the action passed in is 備揍.
        /// </summary>
        private static readonly int[] _blockCostLevel = { -2, -3, -3, -4, -6 };
        private static readonly int[] _blockRestoreLevel = { 5, 5, 3, 2, 1 };

        //絕招極波掌
        private static readonly int[] _ultimateOneCostLevel = { -40, -38, -36, -32, -30 };
        //絕招爆烈閃
        private static readonly int[] _ultimateTwoCostLevel = { -52, -50, -50, -48, -50 };
        //絕招轟蓮炎
        private static readonly int[] _ultimateThreeCostLevel = { -60, -58, -60, -60, -72 };

        private bool _alreadyDead;

        #region 初始化
        /// <summary>
        /// Builds the effect lists, fetches Stat and applies the standby shift after saving the
        /// origin, so MoveToOrigin returns to the scene-placed spot. Action names come from the
        /// "CombatAction/..." localization keys, so LocalizationManager.Instance must exist by the
        /// time Awake runs.
        /// </summary>
        private void Awake()
        {
            _effectsUI = new List<CombatStateEffectUI>();
            _effects = new List<CombatStateEffect>();

            Stat = GetComponent<CombatStatController>();
            _originPosition = transform.position;
            Vector3 p = transform.position;
            p.x += _standbyOffset;
            transform.position = p;
            
            var lm = LocalizationManager.Instance;
            // Single damage result reused by the damage methods; its Item and Dice are overwritten
            // for each action.
            CurrentDamageResult = new CombatDamageResult();

            TalkAction = new CombatActionItem(lm.LocaleResolver.GetString("CombatAction/curse"));
            AttackAction = new CombatActionItem(lm.LocaleResolver.GetString("CombatAction/attack"));
            WeaponAction = new CombatActionItem(lm.LocaleResolver.GetString("CombatAction/weapon"));
            BlockAction = new CombatActionItem(lm.LocaleResolver.GetString("CombatAction/block"));
            UltimateAction = new CombatActionItem(lm.LocaleResolver.GetString("CombatAction/ultimate"));
        }        

        /// <summary>
        /// Binds the opponent, resets the stat UI, respawns the character model from
        /// Stat.Data.CharacterPrefab, and puts poison and paralysis displays back to level 1 with a
        /// zero tip. It also revives the fighter, since _alreadyDead is cleared.
        /// </summary>
        public void Setup(CombatActionController target)
        {
            TargetAction = target;

            _statUI.Setup();

            // Clear Previous Character
            foreach (Transform item in _characterTransform)
            {
                Destroy(item.gameObject);
            }

            GameObject characterObj = Instantiate(Stat.Data.CharacterPrefab, _characterTransform, false);
            _characterController = characterObj.GetComponent<CombatCharacterController>();
            
            // Level 1 is the display used for no poison and no paralysis stage; ModifyPoisonValue
            // and ModifyParalyzedValue go back to it when a value returns to zero or after the top
            // stage fires.
            _statUI.SetPoisonLevel(1);
            _statUI.SetParalyzedLevel(1);
            _statUI.UpdatePoisonTip(0);
            _statUI.UpdateParalyzedTip(0);

            _alreadyDead = false;
        }
        #endregion

        #region 技能效果、狀態
        /// <summary>
        /// Lets the status panel set itself up with this controller and waits for it to finish.
        /// </summary>
        public IEnumerator SetupStatusUI()
        {
            yield return _characterStatus.Setup(this);
        }

        /// <summary>
        /// Adds each talent's combat effect in ascending Priority. When DisplayLevel is set, the
        /// key gets the level appended; for example, key "K" at level 2 becomes "K_2". Effects are
        /// added one at a time with no extra rounds, so when two talents give the same key,
        /// AddEffect's duplicate rules decide the outcome and the earlier priority is already in
        /// place.
        /// </summary>
        public IEnumerator InitSkill()
        {
            var items = Stat.Data.TalentItems.OrderBy(x => x.Data.Priority);
            foreach (CombatTalentItem item in items)
            {
                string key = item.Data.CombatSkillKey;
                if (item.Data.DisplayLevel)
                {
                    key += string.Format("_{0}",item.Level);
                }
                yield return AddStateEffect(key, 0);
            }
        }
        #endregion
        /// <summary>
        /// Defence is derived from Strength and Fist in GetBaseDefence, so it is recomputed here
        /// after new stats are applied.
        /// </summary>
        public void SetStat(CombatStat data)
        {
            Stat.SetStat(data);
            _statUI.SetStat(Stat);
            UpdateDefenceValue();
        }
        #region 狀態效果處理
        /// <summary>
        /// Keys come out in insertion order, and duplicates appear once per instance.
        /// </summary>
        public List<string> GetEffectKeyList()
        {
            var list = new List<string>();
            foreach (CombatStateEffect item in _effects)
            {
                list.Add(item.Key);
            }
            return list;
        }

        /// <summary>
        /// Returns every instance with the key, as a new list, which is useful for plural effects
        /// that AddEffect allows to stack.
        /// </summary>
        public List<CombatStateEffect> GetEffects(string key)
        {
            return _effects.Where(x => x.Key == key).ToList();
        }

        /// <summary>
        /// Returns the first instance with the key, or null when none exists.
        /// </summary>
        public CombatStateEffect GetEffect(string key)
        {
            return _effects.FirstOrDefault(x => x.Key == key);
        }

        /// <summary>
        /// The support helpers filter on StateType only, so hidden support effects are counted as
        /// well.
        /// </summary>
        public CombatStateEffect GetFirstSupportEffect()
        {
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
        /// 加入狀態
        /// </summary>
        /// <param name="effect"></param>
        /// <returns></returns>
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
                if (effect.Type == CombatStateEffectType.次數)
                {
                    // An incoming 次數 effect with zero or negative rounds changes nothing, yet
                    // still returns here without being added.
                    if (effect.RemainRounds > 0)
                    {
                        var target = _effects.FirstOrDefault(x => x.Key == effect.Key);
                        var ui = _effectsUI.FirstOrDefault(x => x.Effect.Key == effect.Key);
                        target.RemainRounds += effect.RemainRounds;
                        if (ui != null)
                        {
                            // Refreshes the existing icon so it shows the merged count.
                            yield return ui.Setup(target);
                        }
                    }
                    yield break;
                }
                if (effect.Type == CombatStateEffectType.倒數效果 && !effect.Plural)
                {
                    yield return InstantlyRemoveEffectByKey(effect.Key, false);
                }
            }

            // Init runs before the effect joins _effects, so the phase hooks never see an effect
            // that has not been initialised.
            yield return effect.Init();
            _effects.Add(effect);

            // The icon is tied back to the effect through SetUI, and stored in _effectsUI, which
            // is where removal and refresh look for it by key.
            if (effect.Show == true)
            {
                switch (effect.StateType)
                {
                    case CombatStateType.Buff:
                        {
                            var go = Instantiate(_buffPrefab, _stateBuffContainer, false);
                            var ui = go.GetComponentInChildren<CombatStateEffectUI>();
                            yield return ui.Setup(effect);
                            _effectsUI.Add(ui);
                            effect.SetUI(ui);
                            break;
                        }
                    case CombatStateType.Debuff:
                        {
                            var go = Instantiate(_debuffPrefab, _stateDebuffContainer, false);
                            var ui = go.GetComponentInChildren<CombatStateEffectUI>();
                            yield return ui.Setup(effect);
                            _effectsUI.Add(ui);
                            effect.SetUI(ui);
                            break;
                        }
                    case CombatStateType.Support:
                        {
                            var go = Instantiate(_supportPrefab, _stateSupportContainer, false);
                            var ui = go.GetComponentInChildren<CombatStateEffectUI>();
                            yield return ui.Setup(effect);
                            _effectsUI.Add(ui);
                            effect.SetUI(ui);
                            break;
                        }
                    default:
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

        /// <summary>
        /// Only debuffs with Show set count, so hidden internal debuffs do not make this true.
        /// </summary>
        public bool HasDebuffEffect()
        {
            return _effects.Any(x => x.StateType == CombatStateType.Debuff && x.Show);
        }

        /// <summary>
        /// 套用行動前使用的效果
        /// </summary>
        /// <returns></returns>
        public IEnumerator ApplyEffectBeforeAction()
        {
            var removeList = new List<string>();
            for (int i = 0; i < _effects.Count; i++)
            {
                var currentEffect = _effects[i];
                switch (currentEffect.Type)
                {
                    case CombatStateEffectType.常駐:
                    case CombatStateEffectType.倒數效果:
                        if (currentEffect.RemainRounds != 0)
                        {
                            yield return currentEffect.ApplyBeforeAction();
                        }
                        break;
                    case CombatStateEffectType.倒數觸發:
                        {
                            if (currentEffect.RemainRounds == 0)
                            {
                                yield return currentEffect.ApplyBeforeAction();
                                removeList.Add(currentEffect.Key);
                            }
                            break;
                        }
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// 套用行動初始化時使用的效果
        /// </summary>
        /// <returns></returns>
        public IEnumerator ApplyEffectInitAction()
        {
            for (int i = 0; i < _effects.Count; i++)
            {
                var currentEffect = _effects[i];
                switch (currentEffect.Type)
                {
                    default:
                        if (currentEffect != null)
                        {
                            yield return currentEffect.ApplyInitAction();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Runs every effect's after-action hook regardless of type or remaining rounds.
        /// </summary>
        public IEnumerator ApplyEffectAfterAction()
        {
            for (int i = 0; i < _effects.Count; i++)
            {
                var currentEffect = _effects[i];
                switch (currentEffect.Type)
                {
                    default:
                        if (currentEffect != null)
                        {
                            yield return currentEffect.ApplyAfterAction();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Runs every effect's before-result hook regardless of type or remaining rounds.
        /// </summary>
        public IEnumerator ApplyEffectBeforeResult()
        {
            for (int i = 0; i < _effects.Count; i++)
            {
                var currentEffect = _effects[i];
                switch (currentEffect.Type)
                {
                    default:
                        if (currentEffect != null)
                        {
                            yield return currentEffect.ApplyBeforeResult();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Same gating as ApplyEffectBeforeAction: persistent and countdown effects fire while
        /// their count is not zero, and 倒數觸發 fires only at exactly zero.
        /// </summary>
        public IEnumerator ApplyEffectAfterResult()
        {
            for (int i = 0; i < _effects.Count; i++)
            {
                var currentEffect = _effects[i];
                switch (currentEffect.Type)
                {
                    case CombatStateEffectType.常駐:
                    case CombatStateEffectType.倒數效果:
                        if (currentEffect.RemainRounds != 0)
                        {
                            yield return currentEffect.ApplyAfterResult();
                        }
                        break;
                    case CombatStateEffectType.倒數觸發:
                        {
                            if (currentEffect.RemainRounds == 0)
                            {
                                yield return currentEffect.ApplyAfterResult();
                            }
                            break;
                        }
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// End-of-round tick. A 倒數效果 loses a round only when IsApply is set and is removed at zero.
        /// A 倒數觸發 loses a round each tick and is removed at -1, so with 2 rounds it goes 1, 0
        /// (firing in that round's hooks), then -1 and is dropped. A 常駐 is removed once IsRemove is
        /// set. Effects with negative counts are not decremented.
        /// </summary>
        public IEnumerator UpdateRemainEffect(CombatActionController target)
        {
            var removeList = new List<CombatStateEffect>();
            var removeUIList = new List<CombatStateEffectUI>();
            for (int i = 0; i < _effects.Count; i++)
            {
                var currentEffect = _effects[i];
                CombatStateEffectType type = currentEffect.Type;
                if (currentEffect != null)
                {
                    //扣除剩餘回合數
                    if (currentEffect.RemainRounds >= 0)
                    {
                        if (type == CombatStateEffectType.倒數效果 && currentEffect.IsApply == true)
                        {
                            currentEffect.RemainRounds--;
                        }
                        else if (type == CombatStateEffectType.倒數觸發)
                        {
                            currentEffect.RemainRounds--;
                        }                
                    }

                    if (type == CombatStateEffectType.倒數效果 && currentEffect.RemainRounds == 0)
                    {
                        removeList.Add(currentEffect);
                    }
                    else if (type == CombatStateEffectType.常駐 && currentEffect.IsRemove == true)
                    {
                        removeList.Add(currentEffect);
                    }
                    else if (type == CombatStateEffectType.倒數觸發 && currentEffect.RemainRounds == -1)
                    {
                        removeList.Add(currentEffect);
                    }
                }
            }

            // The icon pass uses the same three conditions on the already-decremented effects, so
            // it picks exactly the icons of the effects queued above; every other icon is
            // refreshed.
            for (int i = 0; i < _effectsUI.Count; i++)
            {
                var ui = _effectsUI[i];
                var type = ui.Effect.Type;
                if (ui != null && ui.Effect.RemainRounds == 0 && type == CombatStateEffectType.倒數效果)
                {
                    removeUIList.Add(ui);
                }
                else if (type == CombatStateEffectType.常駐 && ui.Effect.IsRemove == true)
                {
                    removeUIList.Add(ui);
                }
                else if (type == CombatStateEffectType.倒數觸發 && ui.Effect.RemainRounds == -1)
                {
                    removeUIList.Add(ui);
                }
                else
                {
                    ui.UpdateEffect();
                }
            }

            // Effects are removed first, then their icons are destroyed, and only then are
            // notifications sent, so removal handlers see both lists already settled.
            for (int i = 0; i < removeList.Count; i++)
            {
                var item = removeList[i];
                yield return item.Remove();
                _effects.Remove(item);
            }

            for (int i = 0; i < removeUIList.Count; i++)
            {
                var item = removeUIList[i];                
                _effectsUI.Remove(item);
                Destroy(item.Root);
            }

            for (int i = 0; i < removeList.Count; i++)
            {
                yield return NotifyEffectRemoved(removeList[i].Key);
            }

            yield return null;
        }

        /// <summary>
        /// 狀態移除後的衍生效果
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        IEnumerator NotifyEffectRemoved(string key)
        {
            yield return HandleStateEffectRemoved(this, key);            
            if (TargetAction != null)
            {
                yield return TargetAction.HandleStateEffectRemoved(this, key);
            }
        }

        /// <summary>
        /// Walks a snapshot so handlers may remove effects during the pass, and skips any snapshot
        /// entry that an earlier handler has already removed.
        /// </summary>
        IEnumerator HandleStateEffectRemoved(CombatActionController removedOwner, string key)
        {
            var list = _effects.ToArray();
            foreach (CombatStateEffect item in list)
            {
                //檢查該效果是否被其它效果對應移除
                if (!_effects.Contains(item))
                {
                    continue;
                }
                yield return item.OnStateEffectRemoved(removedOwner, key);
            }
        }

        /// <summary>
        /// Refreshes every icon without touching counts; use it after changing an effect's values
        /// outside the tick.
        /// </summary>
        public void UpdateStateEffectUI()
        {
            for (int i = 0; i < _effectsUI.Count; i++)
            {
                var ui = _effectsUI[i];
                ui.UpdateEffect();                
            }
        }

        /// <summary>
        /// 直接移除狀態
        /// </summary>
        /// <param name="key"></param>
        /// <param name="notify">是否通知其它狀態效果</param>
        /// <returns></returns>
        public IEnumerator InstantlyRemoveEffectByKey(string key, bool notify = true)
        {
            var effect = _effects.FirstOrDefault(m => m.Key == key);
            var ui = _effectsUI.FirstOrDefault(m => m.Effect.Key == key);
            if (effect != null)
            {
                yield return effect.Remove();
                _effects.Remove(effect);
            }

            if (ui != null)
            {
                _effectsUI.Remove(ui);
                Destroy(ui.Root);
            }

            if (effect != null & notify)
            {
                yield return NotifyEffectRemoved(key);
            }

            yield return null;
        }

        /// <summary>
        /// 受到打擊後觸發
        /// </summary>
        /// <returns></returns>
        public IEnumerator TriggerEffectAfterAttacked()
        {
            if (IsDead)
                yield break;

            var removeList = new List<string>();
            for (int i = 0; i < _effects.Count; i++)
            {
                var currentEffect = _effects[i];
                var type = currentEffect.Type;
                if (currentEffect != null && currentEffect.CheckTriggerAfterAttacked())
                {
                    yield return currentEffect.TriggerAfterAttacked();

                    //木偶替身次數-1 (註: 未來有可能會有其它遞減的效果)
                    if (type == CombatStateEffectType.次數 && currentEffect.RemainRounds > 0)
                    {
                        currentEffect.RemainRounds--;
                        var ui =_effectsUI.FirstOrDefault(m => m.Effect.Key == currentEffect.Key);
                        if (ui != null)
                        {
                            ui.UpdateEffect();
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
                // Removal here notifies both fighters, so effects that react to this one's removal
                // still fire.
                yield return InstantlyRemoveEffectByKey(key, true);
            }
        }

        /// <summary>
        /// Lowers the first matching effect's count without going below zero (3 minus 5 gives 0),
        /// refreshes its icon, and removes it with notification once it reaches zero. Effects whose
        /// count is already zero or negative are left alone, and a missing key does nothing.
        /// </summary>
        public IEnumerator ReduceEffectCount(string key, int amount)
        {
            var currentEffect = GetEffect(key);
            if (currentEffect == null)
                yield break;

            if (currentEffect.RemainRounds > 0)
            {
                currentEffect.RemainRounds = Mathf.Max(currentEffect.RemainRounds - amount, 0);
                var ui = _effectsUI.FirstOrDefault(m => m.Effect.Key == currentEffect.Key);
                if (ui != null)
                {
                    ui.UpdateEffect();
                }

                if (currentEffect.RemainRounds == 0)
                {
                    yield return InstantlyRemoveEffectByKey(currentEffect.Key, true);
                }
            }
        }

        /// <summary>
        /// 攻擊前觸發
        /// </summary>
        /// <returns></returns>
        public IEnumerator TriggerEffectDuringAttack()
        {
            for (int i = 0; i < _effects.Count; i++)
            {
                var currentEffect = _effects[i];
                if (currentEffect != null)
                {
                    yield return currentEffect.TriggerDuringAttack();
                }
            }
        }

        /// <summary>
        /// Shows this fighter's line with a black mask behind it and waits for the next input
        /// before hiding both; null or empty text shows nothing.
        /// </summary>
        public IEnumerator Think(string text)
        {
            if (string.IsNullOrEmpty(text))
                yield break;

            var combatManager = CombatManager.Instance;
            combatManager.ShowDialogBlackMask(true);
            _dialog.Say(Stat.Data.Name, text, Stat.Data.HeadImage);

            yield return combatManager.WaitNextInput();

            combatManager.ShowDialogBlackMask(false);
            _dialog.Hide();
        }

        /// <summary>
        /// Like Think but without the black mask; it also waits for input before hiding.
        /// </summary>
        public IEnumerator Say(string text)
        {
            if (string.IsNullOrEmpty(text))
                yield break;

            _dialog.Say(Stat.Data.Name, text, Stat.Data.HeadImage);
            yield return CombatManager.Instance.WaitNextInput();

            _dialog.Hide();
        }

        /// <summary>
        /// Shows the dialog without waiting; pair it with HideDialog.
        /// </summary>
        public void ShowDialog(string text)
        {
            _dialog.Say(Stat.Data.Name, text, Stat.Data.HeadImage);
        }

        public void HideDialog() { 
            _dialog.Hide();
        }

        /// <summary>
        /// Turns the stat's percent cap into an absolute damage cap, with a negative percent
        /// returning -1. For example, a 30 percent cap on 250 max health gives 75.
        /// </summary>
        public int GetMaxDamageCap()
        {
            int cap = Stat.CurrentMaxDamagePercentCap;
            if (cap < 0)
            {
                return -1;
            }
            return Mathf.RoundToInt(Stat.MaxHealthValue * (cap / 100f));
        }

        /// <summary>
        /// 更新狀態列
        /// </summary>
        /// <returns></returns>
        public IEnumerator ModifyHealth(int value)
        {
            if (_alreadyDead)
            {
                yield break;
            }

            //如果被修改狀態致死, 更新HP後的死亡演算會接著處理

            yield return Stat.ModifyHealth(value);
            yield return _statUI.UpdateHealth();

            float hpPct = Stat.CurrentHealthPct;
            if (hpPct <= 0)
            {
                _alreadyDead = true;
                var soundMgr = SoundManager.Instance;
                soundMgr.PlaySound(Stat.Data.DieSoundData.Key);                
                yield return _characterController.Die(1);
            }
            else
            {
                if (hpPct <= 20)
                {
                    _characterController.SetWeak(true);
                }
                else
                {
                    _characterController.SetWeak(false);
                }
            }
        }

        /// <summary>
        /// The level text is refreshed after every change, since GetStaminaLevel, and with it the
        /// ultimate tier, depends on current stamina.
        /// </summary>
        public IEnumerator ModifyStamina(int value)
        {
            if (IsDead)
            {
                yield break;
            }
            yield return Stat.ModifyStamina(value);
            yield return _statUI.UpdateStamina();

            UI.SetLevelText(GetStaminaLevel());
        }

        /// <summary>
        /// Starts both bar animations at once and waits for both, so the total wait is the longer
        /// of the two rather than their sum.
        /// </summary>
        public IEnumerator UpdateStat()
        {
            Coroutine healthCoro = StartCoroutine(_statUI.UpdateHealth());
            Coroutine staminaCoro = StartCoroutine(_statUI.UpdateStamina());
            yield return healthCoro;
            yield return staminaCoro;
        }
        #endregion



        #region 行動處理
        /// <summary>
        /// True when the fighter cannot act or is in any crazy mode, meaning AutoAction should
        /// choose instead of the normal chooser.
        /// </summary>
        public bool IsAutoAction()
        {
            if (!Stat.CanAction)
                return true;

            if (Stat.CrazyMode != CombatCrazyMode.None)
                return true;

            return false;
        }

        /// <summary>
        /// Setting the action also refreshes its display name, so CurrentActionResult.Name always
        /// matches the item's current name.
        /// </summary>
        public void SetCurrentAction(CombatActionResult result) {
            CurrentActionResult = result;
            UpdateCurrentActionName();
        }

        /// <summary>
        /// Renames the item for this action kind with the localized string at "CombatAction/" plus
        /// key; kinds without an item are ignored.
        /// </summary>
        public void SetActionName(CombatActionType type, string key)
        {
            var item = GetActionItem(type);
            if (item != null)
            {
                var lm = LocalizationManager.Instance;
                string value = lm.LocaleResolver.GetString("CombatAction/" + key);
                item.SetName(value);
            }
        }

        public void ResetActionName(CombatActionType type)
        {
            var item = GetActionItem(type);
            if (item != null)
            {
                item.ResetName();
            }
        }

        /// <summary>
        /// Picks an action from the crazy mode. A fighter that cannot act gets 無動作 with 無法動作. Each
        /// mode forces its own action when that action is usable; AttackWeapon chooses between
        /// attack and weapon. When the forced action is unusable, or the mode matches none of these
        /// branches, the result is 無動作 with 無氣力.
        /// </summary>
        public CombatActionResult AutoAction()
        {
            var result = new CombatActionResult();
            if (!Stat.CanAction)
            {
                result.Action = CombatActionType.無動作;
                result.ResultType = CombatActionResultType.無法動作;
                return result;
            }

            int currentStamina = Stat.CurrentStamina;
            int talkingCost = Mathf.Abs(GetActionCost(CombatActionType.嘴砲));
            int attackCost = Mathf.Abs(GetActionCost(CombatActionType.捅人));
            int weaponCost = Mathf.Abs(GetActionCost(CombatActionType.暗器));
            int blockCost = Mathf.Abs(GetActionCost(CombatActionType.備揍));
            var crazyMode = Stat.CrazyMode;

            if (crazyMode == CombatCrazyMode.Talk && CanUseTalkAction())
            {
                result.Action = CombatActionType.嘴砲;
                result.ResultType = CombatActionResultType.自動攻擊;
                return result;
            }

            if (crazyMode == CombatCrazyMode.Block && CanUseBlockAction())
            {
                result.Action = CombatActionType.備揍;
                result.ResultType = CombatActionResultType.自動攻擊;
                return result;
            }

            bool canAttack = CanUseAttackAction();
            if ((crazyMode == CombatCrazyMode.Attack) && canAttack)
            {
                result.Action = CombatActionType.捅人;
                result.ResultType = CombatActionResultType.自動攻擊;
                return result;
            }

            bool canWeapon = CanUseWeaponAction();
            if ((crazyMode == CombatCrazyMode.Weapon) && canWeapon)
            {
                result.Action = CombatActionType.暗器;
                result.ResultType = CombatActionResultType.自動攻擊;
                return result;
            }


            if (crazyMode == CombatCrazyMode.Ultimate && CanUseUltimateAction())
            {
                // The ultimate tier follows current stamina through GetCurrentUltimateLevel, so
                // 絕招2 or 絕招3 is chosen when stamina is high enough.
                result.Action = GetCurrentUltimateLevel();
                result.ResultType = CombatActionResultType.自動攻擊;
                return result;
            }

            if (crazyMode == CombatCrazyMode.AttackWeapon)
            {
                if (canAttack && canWeapon)
                {
                    // Random.value lies in 0 to 1, so the split between weapon and attack is about
                    // even.
                    if (UnityEngine.Random.value < 0.5f)
                    {
                        result.Action = CombatActionType.暗器;
                    }
                    else
                    {
                        result.Action = CombatActionType.捅人;
                    }
                    result.ResultType = CombatActionResultType.自動攻擊;
                }
                else
                {
                    if (canAttack)
                    {
                        result.Action = CombatActionType.捅人;
                        result.ResultType = CombatActionResultType.自動攻擊;
                    }
                    else if (canWeapon)
                    {
                        result.Action = CombatActionType.暗器;
                        result.ResultType = CombatActionResultType.自動攻擊;
                    }
                }
                return result;
            }

            result.Action = CombatActionType.無動作;
            result.ResultType = CombatActionResultType.無氣力;
            return result;
        }

        /// <summary>
        /// Weighted random choice among usable actions. Each usable action takes the range [running
        /// total, running total + rate). For example, weapon 20 and attack 50 give weapon [0,20)
        /// and attack [20,70), and a draw of 35 picks attack. The ultimate entry is stored as 絕招1
        /// and mapped to the stamina tier on selection. With no usable action, or all rates zero,
        /// the result is 無動作 with 無氣力.
        /// </summary>
        public CombatActionResult GetActionByStat()
        {
            var result = new CombatActionResult();
            float random = UnityEngine.Random.value;
            var data = Stat.Data;

            _actionRate = new List<CombatActionRate>();
            if (CanUseUltimateAction())
            {
                _actionRate.Add(new CombatActionRate(CombatActionType.絕招1, Stat.UltimateRate));
            }
            if (CanUseWeaponAction())
            {
                _actionRate.Add(new CombatActionRate(CombatActionType.暗器, Stat.WeaponRate));
            }
            if (CanUseAttackAction())
            {
                _actionRate.Add(new CombatActionRate(CombatActionType.捅人, Stat.AttackRate));
            }
            if (CanUseTalkAction())
            {
                _actionRate.Add(new CombatActionRate(CombatActionType.嘴砲, Stat.TalkRate));
            }
            if (CanUseBlockAction())
            {
                _actionRate.Add(new CombatActionRate(CombatActionType.備揍, Stat.BlockRate));
            }

            if (_actionRate.Count > 0)
            {
                float min = 0;
                float rateSum = 0;
                for (int i = 0; i < _actionRate.Count; i++)
                {
                    var item = _actionRate[i];
                    item.Min = min;                    
                    item.Max = item.Min + item.Rate;
                    min = item.Max;
                    rateSum += item.Rate;
                }

                // The draw spans the sum of all rates, so each action's chance is its rate divided
                // by that sum.
                float rt = UnityEngine.Random.Range(0f, rateSum);
                var current = _actionRate.FirstOrDefault(x => x.Min <= rt && x.Max > rt);
                if (current != null)
                {
                    Debug.Log(string.Format("[{0}] 隨機值:{1}, 符合:{2}, Min:{3}, Max:{4}", name, rt, current.ActionType.ToString(), current.Min, current.Max));
                    var type = current.ActionType;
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

        /// <summary>
        /// Chooses a reply to a known player action by walking a fixed preference chain and taking
        /// the first usable action. For example, a player 嘴砲 is met with 捅人, then 暗器, ultimate or
        /// 備揍. An ultimate reply is returned as 絕招1 as is, without the stamina-tier mapping that
        /// AutoAction and GetActionByStat apply.
        /// </summary>
        public CombatActionResult GetActionByPlayerAction(CombatActionResult playerAction)
        {
            var result = new CombatActionResult();
            bool canUseAttack = CanUseAttackAction();
            bool _canUseWeapon = CanUseWeaponAction();
            bool _canUseTalk = CanUseTalkAction();
            bool _canUseBlock = CanUseBlockAction();
            bool _canUseUltimate = CanUseUltimateAction();

            var playerType = playerAction.Action;
            switch (playerType)
            {
                case CombatActionType.嘴砲:
                    {
                        if (canUseAttack == true)
                        {
                            result.Action = CombatActionType.捅人;
                        }
                        else if (_canUseWeapon == true)
                        {
                            result.Action = CombatActionType.暗器;
                        }
                        else if (_canUseUltimate == true)
                        {
                            result.Action = CombatActionType.絕招1;
                        }
                        else if (_canUseBlock == true)
                        {
                            result.Action = CombatActionType.備揍;
                        }
                        else
                        {
                            result.Action = CombatActionType.無動作;
                        }
                        break;
                    }
                case CombatActionType.捅人:
                    {
                        if (_canUseWeapon == true)
                        {
                            result.Action = CombatActionType.暗器;
                        }
                        else if (_canUseUltimate == true)
                        {
                            result.Action = CombatActionType.絕招1;
                        }
                        else if (_canUseBlock == true)
                        {
                            result.Action = CombatActionType.備揍;
                        }
                        else
                        {
                            result.Action = CombatActionType.無動作;
                        }
                        break;
                    }
                case CombatActionType.暗器:
                    {
                        if (_canUseUltimate == true)
                        {
                            result.Action = CombatActionType.絕招1;
                        }
                        else if (_canUseBlock == true)
                        {
                            result.Action = CombatActionType.備揍;
                        }
                        else
                        {
                            result.Action = CombatActionType.無動作;
                        }
                        break;
                    }
                case CombatActionType.備揍:
                    {
                        if (_canUseTalk == true)
                        {
                            result.Action = CombatActionType.嘴砲;
                        }
                        else if (canUseAttack == true)
                        {
                            result.Action = CombatActionType.捅人;
                        }
                        else if (_canUseWeapon == true)
                        {
                            result.Action = CombatActionType.暗器;
                        }
                        else if (_canUseUltimate == true)
                        {
                            result.Action = CombatActionType.絕招1;
                        }
                        else if (_canUseBlock == true)
                        {
                            result.Action = CombatActionType.備揍;
                        }
                        else
                        {
                            result.Action = CombatActionType.無動作;
                        }
                        break;
                    }
                case CombatActionType.絕招1:
                case CombatActionType.絕招2:
                case CombatActionType.絕招3:
                    {
                        if (_canUseTalk == true)
                        {
                            result.Action = CombatActionType.嘴砲;
                        }
                        else if (_canUseBlock == true)
                        {
                            result.Action = CombatActionType.備揍;
                        }
                        else
                        {
                            result.Action = CombatActionType.無動作;
                        }
                        break;
                    }
                // Actions without their own case, such as 無動作, use the same chain as a player 備揍.
                default:
                    {
                        if (_canUseTalk == true)
                        {
                            result.Action = CombatActionType.嘴砲;
                        }
                        else if (canUseAttack == true)
                        {
                            result.Action = CombatActionType.捅人;
                        }
                        else if (_canUseWeapon == true)
                        {
                            result.Action = CombatActionType.暗器;
                        }
                        else if (_canUseUltimate == true)
                        {
                            result.Action = CombatActionType.絕招1;
                        }
                        else if (_canUseBlock == true)
                        {
                            result.Action = CombatActionType.備揍;
                        }
                        else
                        {
                            result.Action = CombatActionType.無動作;
                        }
                        break;
                    }
            }

            Debug.Log("看穿你的行動, 敵方行動:" + result.Action);
            return result;
        }

        /// <summary>
        /// Kinds with no action item, such as 無動作, get the localized "CombatAction/idle" text as
        /// their name.
        /// </summary>
        public void UpdateCurrentActionName()
        {
            var item = GetActionItem(CurrentActionResult.Action);
            if (item == null)
            {
                string text = LocalizationManager.Instance.LocaleResolver.GetString("CombatAction/idle");
                CurrentActionResult.Name = text;
                return;
            }
            CurrentActionResult.Name = item.Name;
        }

        /// <summary>
        /// Returns null for any kind other than the four basic actions and the three ultimate
        /// levels; callers treat null as no item, no cost and no name.
        /// </summary>
        public CombatActionItem GetActionItem(CombatActionType type)
        {
            CombatActionItem action = null;
            switch (type)
            {
                case CombatActionType.嘴砲:
                    action = TalkAction;
                    break;
                case CombatActionType.捅人:
                    action = AttackAction;
                    break;
                case CombatActionType.暗器:
                    action = WeaponAction;
                    break;
                case CombatActionType.備揍:
                    action = BlockAction;
                    break;
                case CombatActionType.絕招1:
                case CombatActionType.絕招2:
                case CombatActionType.絕招3:
                    action = UltimateAction;
                    break;
                default:
                    break;
            }
            return action;
        }

        /// <summary>
        /// Decides the cases that need no head-to-head comparison, in this order: a random failure
        /// roll (ActionFailureRate 0.1 fails about one time in ten), no action, self invincible
        /// against a vulnerable opponent, an opponent that is idle or blocking, and an invincible
        /// opponent. Any other combination leaves IsSuccess unchanged for CompareAction to settle.
        /// </summary>
        public void CheckActionResult(CombatActionResult selfActionResult, CombatActionResult targetActionResult, CombatActionController target)
        {
            var selfStat = Stat;
            var targetStat = target.Stat;
            var selfType = selfActionResult.Action;
            var targetType = targetActionResult.Action;
            selfActionResult.IsForce = false;
            targetActionResult.IsForce = false;

            //判定是否失敗, 試算
            if (UnityEngine.Random.value <= selfStat.ActionFailureRate)
            {
                // The failure roll overwrites the action with 無動作 and marks it 行動失敗.
                selfActionResult.IsSuccess = false;
                selfActionResult.Action = CombatActionType.無動作;
                selfActionResult.ResultType = CombatActionResultType.行動失敗;
                return;
            }

            //自己沒行動
            if (selfType == CombatActionType.無動作)
            {
                selfActionResult.IsSuccess = false;
                return;
            }

            //自己無敵, 對方可攻擊
            if (selfStat.Invincible && !targetStat.Invincible)
            {
                selfActionResult.IsSuccess = true;
                return;
            }

            //自己可攻擊, 對方無動作、備揍
            if (targetType == CombatActionType.無動作 || targetType == CombatActionType.備揍)
            {
                selfActionResult.IsSuccess = true;
                return;
            }

            //對手無敵 (StateType.Supper)
            if (targetStat.Invincible)
            {
                selfActionResult.IsSuccess = false;
                selfActionResult.Action = CombatActionType.無動作;
                selfActionResult.ResultType = CombatActionResultType.絕對先制攻擊;
                return;
            }
        }

        /// <summary>
        /// Settles the head-to-head case. 嘴砲 fails only against 捅人, while 捅人 and 暗器 fail only
        /// against an ultimate. Ultimates and 備揍 always succeed, and any other kind leaves
        /// IsSuccess unchanged. IsParry is cleared first so a value from the previous turn does not
        /// carry over.
        /// </summary>
        public void CompareAction(CombatActionResult selfActionResult, CombatActionResult targetActionResult, CombatActionController target)
        {
            var selfStat = Stat;
            var targetStat = target.Stat;
            var selfType = selfActionResult.Action;
            var targetType = targetActionResult.Action;
            selfActionResult.IsParry = false;

            switch (selfType)
            {
                case CombatActionType.嘴砲:
                    {
                        if (targetType == CombatActionType.捅人)
                        {
                            selfActionResult.IsSuccess = false;
                        }
                        else
                        {
                            selfActionResult.IsSuccess = true;
                        }
                        break;
                    }
                case CombatActionType.捅人:
                    {
                        if (targetActionResult.IsUltimateAction())
                        {
                            selfActionResult.IsSuccess = false;
                        }
                        else
                        {
                            selfActionResult.IsSuccess = true;
                        }
                        break;
                    }
                case CombatActionType.暗器:
                    {
                        if (targetActionResult.IsUltimateAction())
                        {
                            selfActionResult.IsSuccess = false;
                        }
                        else
                        {
                            selfActionResult.IsSuccess = true;
                        }
                        break;
                    }
                case CombatActionType.絕招1:
                case CombatActionType.絕招2:
                case CombatActionType.絕招3:
                    {
                        selfActionResult.IsSuccess = true;
                        break;
                    }
                case CombatActionType.備揍:
                    {
                        //備揍不競爭，直接打成功
                        selfActionResult.IsSuccess = true;
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// Only writes a log line; the attacked stats argument is not read.
        /// </summary>
        public void AttackFailure(CombatStatController attacked)
        {
            AddGameLog("攻擊失敗");
        }

        /// <summary>
        /// True when the fighter may act and at least one of the five action checks passes.
        /// </summary>
        public bool CanUseAnyAction()
        {
            return Stat.CanAction && (CanUseAttackAction() || CanUseTalkAction() || CanUseBlockAction() || CanUseWeaponAction() || CanUseUltimateAction());
        }

        /// <summary>
        /// The talk check fails under any crazy mode other than Talk and when talk is blocked. A
        /// positive cost (a stamina gain) always passes. Otherwise current stamina must cover the
        /// cost's size, so a cost of 0 needs no stamina.
        /// </summary>
        public bool CanUseTalkAction()
        {
            if (Stat.CrazyMode != CombatCrazyMode.None && Stat.CrazyMode != CombatCrazyMode.Talk)
                return false;

            if (Stat.BlockTalk)
                return false;

            int cost = GetActionCost(CombatActionType.嘴砲);
            if (cost > 0)
                return true;

            return Stat.Data.CurrentStamina >= Mathf.Abs(cost);
        }

        /// <summary>
        /// Allowed in no crazy mode, in Attack and in AttackWeapon; then the same block flag and
        /// cost rules as talk apply.
        /// </summary>
        public bool CanUseAttackAction()
        {
            if (Stat.CrazyMode != CombatCrazyMode.None && Stat.CrazyMode != CombatCrazyMode.Attack && Stat.CrazyMode != CombatCrazyMode.AttackWeapon)
                return false;

            if (Stat.BlockAttack)
                return false;

            int cost = GetActionCost(CombatActionType.捅人);
            if (cost > 0)
                return true;

            return Stat.Data.CurrentStamina >= Mathf.Abs(cost);
        }

        /// <summary>
        /// Allowed in no crazy mode, in Weapon and in AttackWeapon; then the same block flag and
        /// cost rules apply.
        /// </summary>
        public bool CanUseWeaponAction()
        {
            if (Stat.CrazyMode != CombatCrazyMode.None && Stat.CrazyMode != CombatCrazyMode.Weapon && Stat.CrazyMode != CombatCrazyMode.AttackWeapon)
                return false;

            if (Stat.BlockWeapon)
                return false;

            int cost = GetActionCost(CombatActionType.暗器);
            if (cost > 0)
                return true;

            return Stat.Data.CurrentStamina >= Mathf.Abs(cost);
        }

        /// <summary>
        /// Allowed only in no crazy mode or in Block; then the same block flag and cost rules
        /// apply.
        /// </summary>
        public bool CanUseBlockAction()
        {
            if (Stat.CrazyMode != CombatCrazyMode.None && Stat.CrazyMode != CombatCrazyMode.Block)
                return false;

            if (Stat.BlockDefence)
                return false;

            int cost = GetActionCost(CombatActionType.備揍);
            if (cost > 0)
                return true;

            return Stat.Data.CurrentStamina >= Mathf.Abs(cost);
        }

        /// <summary>
        /// Uses the cost of the current stamina tier's ultimate. At tier 0 that is the 絕招1 cost, so
        /// the check fails when stamina is below the lowest ultimate cost.
        /// </summary>
        public bool CanUseUltimateAction()
        {
            if (Stat.CrazyMode != CombatCrazyMode.None && Stat.CrazyMode != CombatCrazyMode.Ultimate)
                return false;

            if (Stat.BlockUltimate)
                return false;

            var action = GetCurrentUltimateLevel();
            int cost = GetActionCost(action);
            if (cost > 0)
                return true;

            return Stat.Data.CurrentStamina >= Mathf.Abs(cost);
        }

        /// <summary>
        /// Costs are signed: negative spends stamina and positive restores it. With
        /// ConsumeAllStamina the cost becomes minus the current stamina (37 stamina gives -37),
        /// which always passes the stamina check. Kinds with no item cost 0.
        /// </summary>
        public int GetActionCost(CombatActionType action)
        {
            var item = GetActionItem(action);
            if (item == null)
                return 0;

            if (item.ConsumeAllStamina)
                return Stat.Data.CurrentStamina * -1;

            return item.Cost;
        }

        /// <summary>
        /// Looks up the table cost for the Disposition level. For example, Disposition 65 gives
        /// level 3, which makes 捅人 cost -6 and 絕招2 cost -48; kinds outside the table cost 0.
        /// </summary>
        public int GetDefaultActionCost(CombatActionType action)
        {
            int statLevel = GetStatLevel(Stat.Disposition);
            int cost = 0;
            switch (action)
            {
                case CombatActionType.嘴砲:
                    cost = _takingCostLevel[statLevel];
                    break;
                case CombatActionType.捅人:
                    cost = _attackCostLevel[statLevel];
                    break;
                case CombatActionType.暗器:
                    cost = _weaponCostLevel[statLevel];
                    break;
                case CombatActionType.備揍:
                    cost = _blockCostLevel[statLevel];
                    break;
                case CombatActionType.絕招1:
                    cost = _ultimateOneCostLevel[statLevel];
                    break;
                case CombatActionType.絕招2:
                    cost = _ultimateTwoCostLevel[statLevel];
                    break;
                case CombatActionType.絕招3:
                    cost = _ultimateThreeCostLevel[statLevel];
                    break;
                default:
                    break;
            }
            return cost;

        }
        public void SetActionCost(CombatActionType action, int cost)
        {
            var item = GetActionItem(action);
            if (item != null)
            {
                item.SetCost(cost);
            }
        }

        public void SetConsumeAllStamina(CombatActionType action, bool value)
        {
            var item = GetActionItem(action);
            if (item != null)
            {
                item.SetConsumeAllStamina(value);
            }
        }

        /// <summary>
        /// Resets the four basic actions, then only the current ultimate tier, because all tiers
        /// share one item and the last reset sets its cost.
        /// </summary>
        public void ResetDefaultActionCost()
        {
            ResetDefaultActionCost(CombatActionType.嘴砲);
            ResetDefaultActionCost(CombatActionType.捅人);
            ResetDefaultActionCost(CombatActionType.暗器);
            ResetDefaultActionCost(CombatActionType.備揍);

            var ult = GetCurrentUltimateLevel();
            ResetDefaultActionCost(ult);
        }

        /// <summary>
        /// Also turns consume-all off, so after a reset the item uses its table cost again.
        /// </summary>
        public void ResetDefaultActionCost(CombatActionType action)
        {
            int cost = GetDefaultActionCost(action);
            var item = GetActionItem(action);
            if (item != null)
            {
                item.SetCost(cost);
                item.SetConsumeAllStamina(false);
            }
        }

        /// <summary>
        /// Stamina regained per turn by Disposition level, from 3 at level 0 to 7 at level 4.
        /// </summary>
        public int GetRestoreStamina()
        {
            int statLevel = GetStatLevel(Stat.Disposition);
            return _restoreStaminaLevel[statLevel];
        }


        /// <summary>
        /// 火爆等級加成公式
        /// 本次攻擊是否會觸發Debuff [火爆]
        /// 暴躁等級 = [暴躁度+火爆加成]/100%
        /// 暴躁等級 = (（你的口才/4） + 25）+（火爆加成）  暴躁程度
        /// </summary>
        /// <param name="attackerTalking">口才</param>
        /// <returns></returns>
        public bool IsAngry(int attackerTalking)
        {
            int statLevel = GetStatLevel(Stat.Training);
            int angryAdditionValue = Stat.AdditionAngryValue.FinalValue;
            int angryValue = 0;

            float passValue;
            switch (statLevel)
            {
                case 0:
                    break;
                case 1:
                    {
                        // Only level 1 adds a dice result, so its chance varies from roll to roll.
                        DiceResult dice = DiceUtils.GetDiceResult(6, 6);
                        angryValue = attackerTalking / 4 + 25 + dice.Result;
                        break;
                    }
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
                default:
                    break;
            }

            passValue = (angryValue + angryAdditionValue) / 100f;
            return UnityEngine.Random.value < passValue;
        }

        /// <summary>
        /// 膽小等級 低, 中, 高 -> 20%, 10%, 5%
        /// </summary>
        /// <returns></returns>
        public bool IsCoward()
        {
            int statLevel = GetStatLevel(Stat.Disposition);
            float passValue = 0f;
            switch (statLevel)
            {
                case 1:
                    passValue = 0.2f;
                    break;
                case 2:
                    passValue = 0.1f;
                    break;
                case 3:
                    passValue = 0.05f;
                    break;
                default:
                    break;
            }

            bool result = UnityEngine.Random.value < passValue;
            return result;
        }

        /// <summary>
        /// Grants one weapon-style effect picked by Disposition level, and only when that effect is
        /// not already present. Levels 1 and 2 are also skipped while the "B001" effect exists, and
        /// level 4 grants nothing.
        /// </summary>
        public IEnumerator AddWeaponBuff()
        {
            int statLevel = GetStatLevel(Stat.Disposition);

            string lackStyleKey = "B4108_1";//缺角一族(S)
            string resonableStyleKey = "B4108_2";//合情合理(SS)
            string goodStyleKey = "B4108_3";//小心有病(SSS)
            string rightStyleKey = "B4109";//暗碼章
            string codeClassBadge = "B001";

            switch (statLevel)
            {
                case 0:
                    if (!ExistEffect(goodStyleKey))
                    {
                        yield return AddStateEffect(goodStyleKey, 0);
                    }
                    break;
                case 1:
                    //沒有2、下位[無產碼徽章]
                    if (!ExistEffect(resonableStyleKey) && !ExistEffect(codeClassBadge))
                    {
                        yield return AddStateEffect(resonableStyleKey,0);
                    }
                    break;
                case 2:
                    //沒有2、下位[無產碼徽章]
                    if (!ExistEffect(lackStyleKey) && !ExistEffect(codeClassBadge))
                    {
                        yield return AddStateEffect(lackStyleKey, 0);
                    }
                    break;
                case 3:
                    if (!ExistEffect(rightStyleKey))
                    {
                        yield return AddStateEffect(rightStyleKey, 0);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Block uses the block table, and every other action uses the weapon table. For example,
        /// Disposition level 4 gives 1 for block and -3 for others.
        /// </summary>
        public int GetWeaponRestoreStamina(CombatActionType action)
        {
            int statLevel = GetStatLevel(Stat.Disposition);

            if (action == CombatActionType.備揍)
            {
                return _blockRestoreLevel[statLevel];
            }
            else
            {
                return _weaponRestoreLevel[statLevel];
            }
        }

        /// <summary>
        /// Same shape as GetWeaponRestoreStamina, but non-block actions read the attack table,
        /// which runs 0 to 4 by level.
        /// </summary>
        public int GetAttackResotreStaminaLevel(CombatActionType action)
        {
            int statLevel = GetStatLevel(Stat.Disposition);

            if (action == CombatActionType.備揍)
            {
                return _blockRestoreLevel[statLevel];
            }
            else
            {
                return _attackResotreLevel[statLevel];
            }
        }

        /// <summary>
        /// Fetches the effect template by key from the combat manager's database and creates an
        /// instance tied to this GameObject. Extra rounds are added before AddEffect, so a merged
        /// 次數 duplicate also receives them. An unknown key logs a warning and waits one frame.
        /// </summary>
        public IEnumerator AddStateEffect(string key, int addRounds = 0)
        {
            var prefab = CombatManager.Instance.EffectDatabase.GetByKey(key);
            if (prefab == null)
            {
                Debug.LogWarning("技能 " + key + " 未定義");
                yield return null;
            }
            else
            {
                var effect = prefab.Init(gameObject);
                effect.RemainRounds += addRounds;
                yield return AddEffect(effect);
            }
        }
        #endregion

        #region 戰鬥演出
        /// <summary>
        /// Shakes the spawned character model for the given number of seconds and waits for it to
        /// finish.
        /// </summary>
        public IEnumerator Shake(float duration)
        {
            yield return _characterController.Shake(duration);
        }

        /// <summary>
        /// A hit marks the current action as hit and shakes. A miss plays the dodge only when the
        /// character is not already animating, so a running animation is not cut short.
        /// </summary>
        public IEnumerator HandleDodgeAction(bool hit, float shakeDuraion)
        {
            if (hit)
            {
                CurrentActionResult.IsGetHit = true;
                yield return Shake(shakeDuraion);
            }
            else
            {
                if (!Character.CheckAnimationProcessing())
                {
                    yield return Character.Dodge();
                }
            }
        }

        /// <summary>
        /// Changes poison and moves between the three poison stages. Reaching the maximum swaps
        /// stages 1 and 2 for stage 3 and subtracts the maximum back off. At 100 or more stage 2
        /// replaces stage 1, and from 50 to 99 stage 1 replaces stage 2 (120 minus 60 gives 60,
        /// which goes back to stage 1). At exactly 0 both are cleared. Values from 1 to 49 keep
        /// whatever stage is present.
        /// </summary>
        public IEnumerator ModifyPoisonValue(int value)
        {
            //單次操作最低毒性值
            int value1 = 50;
            //單次操作最高毒性值
            int value2 = 100;
            string level1 = "D101";
            string level2 = "D102";
            string level3 = "D103";
            // Stage flags are read before the change, so the branches compare the new value with
            // the stages held beforehand.
            bool isLevel1 = ExistEffect(level1);
            bool isLevel2 = ExistEffect(level2);
            int prevValue = Stat.Data.CurrentPoisonValue;
            Stat.ModifyPoisonValue(value);
            int currentValue = Stat.Data.CurrentPoisonValue;
            

            // The bar animates only when the stored value actually changed, for example not when a
            // change is fully clamped away.
            if (currentValue != prevValue)
                yield return _statUI.UpdatePoisonValue(Stat.MaxPoisonValue);

            if (Stat.IsMaxPoison())
            {
                if (isLevel1)
                    yield return InstantlyRemoveEffectByKey(level1, true);
                if (isLevel2)
                    yield return InstantlyRemoveEffectByKey(level2, true);

                yield return AddStateEffect(level3, 0);
                Stat.ModifyPoisonValue(Stat.MaxPoisonValue * -1);//此狀態會重置
                yield return _statUI.UpdatePoisonValue(Stat.MaxPoisonValue);

                // After the top stage fires, the display goes back to level 1 because the value
                // has been reset; the level 3 effect itself carries the stage.
                UI.SetPoisonLevel(1);
            }
            else if (currentValue >= value2 && !isLevel2)
            {
                if (isLevel1)
                    yield return InstantlyRemoveEffectByKey(level1, true);

                yield return AddStateEffect(level2, 0);

                UI.SetPoisonLevel(3);
            }
            else if (currentValue >= value1 && currentValue < value2 && !isLevel1)
            {
                if (isLevel2)
                    yield return InstantlyRemoveEffectByKey(level2, true);

                yield return AddStateEffect(level1, 0);

                UI.SetPoisonLevel(2);
            }
            else if (currentValue == 0)
            {
                if (isLevel1)
                    yield return InstantlyRemoveEffectByKey(level1, true);
                if (isLevel2)
                    yield return InstantlyRemoveEffectByKey(level2, true);

                UI.SetPoisonLevel(1);
            }

            UI.UpdatePoisonTip(Stat.Data.CurrentPoisonValue);
        }

        /// <summary>
        /// Mirror of ModifyPoisonValue for paralysis, with the same thresholds, stage order, reset
        /// on maximum and tip refresh, but using the paralysis effects, values and UI calls.
        /// </summary>
        public IEnumerator ModifyParalyzedValue(int value)
        {
            //單次操作最低麻痺值
            int value1 = 50;
            //單次操作最高麻痺值
            int value2 = 100;
            string level1 = "D201";
            string level2 = "D202";
            string level3 = "D203";
            bool isLevel1 = ExistEffect(level1);
            bool isLevel2 = ExistEffect(level2);
            int prevValue = Stat.Data.CurrentParalyzedValue;
            Stat.ModifyParalyzedValue(value);
            int currentValue = Stat.Data.CurrentParalyzedValue;


            if (currentValue != prevValue)
                yield return _statUI.UpdateParalyzedValue(Stat.MaxParalyzedValue);

            if (Stat.IsMaxParalyzed())
            {
                if (isLevel1)
                    yield return InstantlyRemoveEffectByKey(level1, true);
                if (isLevel2)
                    yield return InstantlyRemoveEffectByKey(level2, true);

                yield return AddStateEffect(level3, 0);
                Stat.ModifyParalyzedValue(Stat.MaxParalyzedValue * -1);//此狀態會重置
                yield return _statUI.UpdateParalyzedValue(Stat.MaxParalyzedValue);

                UI.SetParalyzedLevel(1);
            }
            else if (currentValue >= value2 && !isLevel2)
            {
                if (isLevel1)
                    yield return InstantlyRemoveEffectByKey(level1, true);

                yield return AddStateEffect(level2, 0);

                UI.SetParalyzedLevel(3);
            }
            else if (currentValue >= value1 && currentValue < value2 && !isLevel1)
            {
                if (isLevel2)
                    yield return InstantlyRemoveEffectByKey(level2, true);

                yield return AddStateEffect(level1, 0);

                UI.SetParalyzedLevel(2);
            }
            else if (currentValue == 0)
            {
                if (isLevel1)
                    yield return InstantlyRemoveEffectByKey(level1, true);
                if (isLevel2)
                    yield return InstantlyRemoveEffectByKey(level2, true);

                UI.SetParalyzedLevel(1);
            }

            UI.UpdateParalyzedTip(Stat.Data.CurrentParalyzedValue);
        }

        /// <summary>
        /// Lowers poison by the resist value, at least 1 per call. A resist of 8 gives -8, and a
        /// resist of 0 or less gives -1, so poison always moves toward zero.
        /// </summary>
        public IEnumerator RestorePoisonValue()
        {
            //至少減1
            int value = Mathf.Min(Stat.Data.PoisonResist * -1, -1);
            yield return ModifyPoisonValue(value);
        }

        /// <summary>
        /// Same rule as RestorePoisonValue, using paralysis resist.
        /// </summary>
        public IEnumerator RestoreParalyzedValue()
        {
            //至少減1
            int value = Mathf.Min(Stat.Data.ParalyzedResist * -1, -1);
            yield return ModifyParalyzedValue(value);
        }

        /// <summary>
        /// Sets poison straight to zero and animates the bar; unlike ModifyPoisonValue it neither
        /// removes stage effects nor updates the level display or tip.
        /// </summary>
        public IEnumerator ResetPoisonValue()
        {
            Stat.Data.CurrentPoisonValue = 0;
            yield return _statUI.UpdatePoisonValue(Stat.MaxPoisonValue);
        }

        /// <summary>
        /// Sets paralysis straight to zero; stage effects, level display and tip are left
        /// unchanged.
        /// </summary>
        public IEnumerator ResetParalyzedValue()
        {
            Stat.Data.CurrentParalyzedValue = 0;
            yield return _statUI.UpdateParalyzedValue(Stat.MaxParalyzedValue);
        }

        /// <summary>
        /// Tweens back to the Awake position over _moveDuration and waits for the tween to
        /// complete.
        /// </summary>
        public IEnumerator MoveToOrigin()
        {
            yield return transform.DOMove(_originPosition, _moveDuration).WaitForCompletion();
        }

        public IEnumerator Flash(Color color)
        {
            yield return _characterController.Flash(color);
        }
        #endregion







        #region 各項數值計算

        /// <summary>
        /// Tier of current stamina measured against the default ultimate costs for the Disposition
        /// level, highest first. At level 0 the thresholds are 60, 52 and 40, so 55 stamina gives
        /// tier 2. Costs changed through SetActionCost do not affect the tier.
        /// </summary>
        public int GetStaminaLevel()
        {
            int stamina = Stat.CurrentStamina;
            int ult3 = Mathf.Abs(GetDefaultActionCost(CombatActionType.絕招3));
            if (stamina >= ult3) return 3;

            int ult2 = Mathf.Abs(GetDefaultActionCost(CombatActionType.絕招2));
            if (stamina >= ult2) return 2;

            int ult1 = Mathf.Abs(GetDefaultActionCost(CombatActionType.絕招1));
            if (stamina >= ult1) return 1;

            return 0;
        }

        /// <summary>
        /// Tier 0 also maps to 絕招1, so callers always get an ultimate kind even when stamina cannot
        /// pay for one.
        /// </summary>
        public CombatActionType GetCurrentUltimateLevel()
        {
            switch (GetStaminaLevel())
            {
                case 1:
                    {
                        return CombatActionType.絕招1;
                    }
                case 2:
                    {
                        return CombatActionType.絕招2;
                    }
                case 3:
                    {
                        return CombatActionType.絕招3;
                    }
                default:
                    return CombatActionType.絕招1;
            }
        }

        /// <summary>
        /// Fills CurrentDamageResult for the chosen action; 備揍 and any other kind leave the
        /// previous contents unchanged.
        /// </summary>
        public void SetCurrentDamageResult(CombatActionType action)
        {
            switch (action)
            {
                case CombatActionType.嘴砲:
                    {
                        UpdateTalkDamageResult();
                        break;
                    }
                case CombatActionType.捅人:
                    {
                        UpdateAttackDamageResult();
                        break;
                    }
                case CombatActionType.暗器:
                    {
                        UpdateWeaponDamageResult();
                        break;
                    }
                case CombatActionType.絕招1:
                case CombatActionType.絕招2:
                case CombatActionType.絕招3:
                    {
                        UpdateUltimateDamageResult();
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// Talking is halved with integer division before adding 30; for example, talk 61 gives (30
        /// + 30) / 100 = 0.6.
        /// </summary>
        public float GetTalkUltimateHitRate()
        {
            int addRate = 30;
            return (Stat.Talking.FinalValue / 2 + addRate) / 100f;
        }

        /// <summary>
        /// Reduces this fighter's stored base damage by the target's talk: the kept share is 1 -
        /// (talk/5 + 60)/100. For example, talk 50 keeps 0.3, so a base of 100 becomes 30. The
        /// final value is then recomputed from the new base.
        /// </summary>
        public void AbsortTalkUltimateDamage(CombatActionController target)
        {
            int baseDamage = CurrentDamageResult.BaseDamage;
            int absorbValue = 60;
            float percent = 1 - (target.Stat.Talking.FinalValue / 5 + absorbValue) / 100f;
            int absorbDamage = Mathf.RoundToInt(baseDamage * percent);
            CurrentDamageResult.Item.SetBaseValue(absorbDamage);
            CurrentDamageResult.Item.UpdateFinalValue();
        }


        /// <summary>
        /// Shows the dice from the last damage calculation in the dice panel.
        /// </summary>
        public IEnumerator ShowDiceResult()
        {
            if (CurrentDamageResult != null)
            {
                yield return _diceInfoPanel.SetDice(CurrentDamageResult.Dice);
            }
            yield return null;
        }


        /// <summary>
        /// Parry chance from defence, the stat's attack parry bonus and a 0.1 base. For example,
        /// defence 40 gives 0.1 + bonus + 0.1.
        /// </summary>
        public float GetAttackParryRate()
        {
            var defence = GetDefence();
            float baseParryRate = 0.1f;
            return defence / 4f / 100f + Stat.AttackParryRate + baseParryRate;
        }

        /// <summary>
        /// Share of incoming damage kept while blocking; higher defence lowers it. For example,
        /// defence 55 gives 0.65 - 0.1 = 0.55.
        /// </summary>
        public float GetBlockAbsorbRate()
        {
            var defence = GetDefence();
            return 0.65f - defence / 5.5f / 100f;
        }

        /// <summary>
        /// Since GetBaseDodgeRate returns one minus the clamped DodgeRate, the last term is the
        /// clamped DodgeRate itself, added to dexterity/400 and the block dodge bonus.
        /// </summary>
        public float GetBlockDodgeRate()
        {
            return Stat.Dexterity.FinalValue / 4f / 100f + Stat.BlockDodgeRate + (1 - GetBaseDodgeRate());
        }

        /// <summary>
        /// Same shape as GetBlockDodgeRate, with defence in place of dexterity and the block parry
        /// bonus.
        /// </summary>
        public float GetBlockParryRate()
        {
            return GetDefence() / 4f / 100f + Stat.BlockParryRate + (1 - GetBaseDodgeRate());
        }

        /// <summary>
        /// Applies the block absorb rate only when the current action is 備揍. For example, 200
        /// damage at 0.55 becomes 110; every other action takes the full damage.
        /// </summary>
        public int GetAbsortDamage(int damage)
        {
            int finalDamage = damage;
            var action = CurrentActionResult.Action;
            if (action == CombatActionType.備揍)
            {
                float rate = GetBlockAbsorbRate();
                finalDamage = Mathf.RoundToInt(damage * rate);
            }
            return finalDamage;
        }

        public int GetDefence()
        {
            return Stat.Defence.FinalValue;
        }

        /// <summary>
        /// Writes the derived defence as the item's base and recomputes its final value, so
        /// modifiers on Defence stack on the fresh base.
        /// </summary>
        public void UpdateDefenceValue()
        {
            int defence = GetBaseDefence();
            var item = Stat.Defence;
            item.SetBaseValue(defence);
            item.UpdateFinalValue();
        }

        /// <summary>
        /// Sums the converted Strength and Fist defence, the data's defence addition and the data's
        /// flat defence.
        /// </summary>
        public int GetBaseDefence() { 
            return _combatStatConvert.GetBlockDefence(Stat.Strength.FinalValue, Stat.Fist.FinalValue) + Stat.Data.DefenceAddition + Stat.Data.Defence;
        }

        public void SetCurrentTotalDamage(int value)
        {
            CurrentTotalDamage = value;
        }

        /// <summary>
        /// Weapon hit chance: 50, plus how far own weapon skill exceeds the target's dexterity
        /// (never below 0), plus item bonus, all scaled by HitRate and clamped to 0 to 1. For
        /// example, 70 against 50 gives 20, plus 10 gives 80, so HitRate 1 yields 0.8.
        /// </summary>
        public float GetWeaponHitRate()
        {
            int weaponAddRate = 50;
            int statValue = Mathf.RoundToInt(Stat.MartialWeapon.FinalValue - TargetAction.Stat.Dexterity.FinalValue);
            statValue = Mathf.Max(statValue, 0);
            int itemAddRate = Stat.WeaponHitValue.FinalValue;
            float rate = Mathf.Clamp01((weaponAddRate + statValue + itemAddRate) / 100f * Stat.HitRate);
            Debug.Log(string.Format("{0} 暗器命中 {1}", Stat.name, rate));
            return rate;
        }

        //嘴砲
        public int GetBaseTalkingDamage()
        {
            return Stat.Talking.FinalValue / 8;
        }

        /// <summary>
        /// Talk rolls a single die through DiceUtils.GetDiceResult(1, 6) and sets the base to the
        /// talk damage.
        /// </summary>
        private void UpdateTalkDamageResult()
        {
            int baseDamage = GetBaseTalkingDamage();
            DiceResult diceResult = DiceUtils.GetDiceResult(1, 6);
            //依狀態修正嘴砲數值
            CurrentDamageResult.Item.SetBaseValue(baseDamage);
            CurrentDamageResult.Dice = diceResult;
            CurrentDamageResult.Item.UpdateFinalValue();
        }

        //捅人
        public int GetAttackBaseDamage()
        {
            int stateBonus = Stat.Data.AttackDamageAddition;
            int statBonus = _combatStatConvert.GetAttackDamage(Stat.Stamina.FinalValue, Stat.Sword.FinalValue, Stat.Fist.FinalValue);
            int baseDamage = stateBonus + statBonus;
            float multiplier = 1 + Stat.MeleeAttackDamageMultiplier;
            return Mathf.RoundToInt(baseDamage * multiplier);
        }

        /// <summary>
        /// The dice count is the attack dice stat plus the preset attack dice; the damage count is
        /// reset to 1 and the animation override cleared.
        /// </summary>
        private void UpdateAttackDamageResult()
        {
            int baseDamage = GetAttackBaseDamage();
            int baseDice = Stat.AttackDiceAddition.FinalValue;
            int presetDice = Stat.AddDice.Attack;
            DiceResult diceResult = DiceUtils.GetDiceResult(baseDice + presetDice, 6);
            //依狀態修正捅人數值
            CurrentDamageResult.Item.SetBaseValue(baseDamage);
            CurrentDamageResult.Dice = diceResult;
            CurrentDamageResult.Item.UpdateFinalValue();
            CurrentDamageResult.DamageCount = 1;
            CurrentDamageResult.OverrideAnimation = "";
        }

        //暗器
        public int GetWeaponBaseDamage()
        {
            int stateWeapon = Stat.WeaponDamageAddition.FinalValue;
            int statWeapon = _combatStatConvert.GetWeaponDamage(Stat.MartialWeapon.FinalValue);
            int baseDamage = stateWeapon + statWeapon;
            return baseDamage;
        }

        /// <summary>
        /// Weapon dice are the converted weapon skill plus the state dice bonus, before the preset
        /// dice that UpdateWeaponDamageResult adds.
        /// </summary>
        public int GetWeaponBaseDice()
        {
            int baseDice = _combatStatConvert.GetWeaponDice(Stat.MartialWeapon.FinalValue);
            int stateDice = Stat.WeaponDiceAddition.FinalValue;
            return baseDice + stateDice;
        }

        private void UpdateWeaponDamageResult()
        {
            int baseDamage = GetWeaponBaseDamage();
            int baseDice = GetWeaponBaseDice();
            int presetDice = Stat.AddDice.Weapon;
            DiceResult diceResult = DiceUtils.GetDiceResult(baseDice + presetDice, 6);
            //依狀態修正暗器數值
            CurrentDamageResult.Item.SetBaseValue(baseDamage);
            CurrentDamageResult.Dice = diceResult;
            CurrentDamageResult.Item.UpdateFinalValue();
            CurrentDamageResult.DamageCount = 1;
            CurrentDamageResult.OverrideAnimation = "";
        }

        //絕招
        public int GetUltimateBaseDamage()
        {
            int stateBonus = Stat.Data.AttackDamageAddition;
            float stateRate = Stat.Data.UltimateDamageRate;
            int statBonus = _combatStatConvert.GetUltimateDamage(Stat.Stamina.FinalValue, Stat.Strength.FinalValue, Stat.Dexterity.FinalValue, Stat.Sword.FinalValue, Stat.Fist.FinalValue, Stat.MartialWeapon.FinalValue, stateRate);
            int baseDamage = stateBonus + statBonus;
            float multiplier = 1 + Stat.UltimateAttackDamageMultiplier;
            return Mathf.RoundToInt(baseDamage * multiplier);
        }

        /// <summary>
        /// Ultimates use the attack dice stat plus the preset ultimate dice, and reset the count
        /// and animation override like the attack path.
        /// </summary>
        private void UpdateUltimateDamageResult()
        {
            int baseDice = Stat.AttackDiceAddition.FinalValue;
            int baseDamage = GetUltimateBaseDamage();
            int presetDice = Stat.AddDice.Ultimate;
            DiceResult diceResult = DiceUtils.GetDiceResult(baseDice + presetDice, 6);
            //依狀態修正絕招數值
            CurrentDamageResult.Item.SetBaseValue(baseDamage);
            CurrentDamageResult.Dice = diceResult;
            CurrentDamageResult.Item.UpdateFinalValue();
            CurrentDamageResult.DamageCount = 1;
            CurrentDamageResult.OverrideAnimation = "";
        }

        /// <summary>
        /// Current health percent plus the Stamina stat over 100, scaled by the stamina-tier
        /// multiplier of 1, 1.2, 1.5 or 2.
        /// </summary>
        public float GetUltimateInteral()
        {
            float interalMultiplier = GetLevelInternalMultiplier();
            return (Stat.CurrentHealthPct + Stat.Stamina.FinalValue / 100f) * interalMultiplier;
        }
        #endregion

        #region 利用骰子、命中骰子、閃避
        /// <summary>
        /// 計算命中率
        /// </summary>
        /// <returns></returns>
        public float GetAttackHitRate()
        {
            float diceRate = TargetAction.GetBaseDodgeRate();
            return Stat.HitRate * diceRate;
        }

        /// <summary>
        /// 計算閃避
        /// </summary>
        /// <returns></returns>
        public float GetBaseDodgeRate()
        {
            float dceRate = Stat.DodgeRate;
            dceRate = Mathf.Clamp(dceRate, 0, 1f);
            dceRate = 1f - dceRate;
            return dceRate;
        }

        /// <summary>
        /// The four tier tables below are indexed by GetStaminaLevel's 0 to 3 result; tiers 2 and 3
        /// share the top dice bonus of 6.
        /// </summary>
        public int GetLevelDice()
        {
            int[] levelBonus = { 0, 3, 6, 6 };
            int level = GetStaminaLevel();
            return levelBonus[level];
        }

        public float GetLevelDamageMultiplier()
        {
            float[] levelRate = { 1f, 1.1f, 1.2f, 1.2f };
            int level = GetStaminaLevel();
            return levelRate[level];
        }

        /// <summary>
        /// Damage-taken multiplier by tier; lower means more absorbed, down to 0.8 at tier 3.
        /// </summary>
        public float GetLevelDamageAbsorb()
        {
            float[] levelRate = { 1f, 0.95f, 0.9f, 0.8f };
            int level = GetStaminaLevel();
            return levelRate[level];
        }

        public float GetLevelInternalMultiplier()
        {
            float[] levelRate = { 1f, 1.2f, 1.5f, 2f };
            int level = GetStaminaLevel();
            return levelRate[level];
        }
        #endregion

        #region Helper
        /// <summary>
        /// Forwards the text to the combat manager's game log.
        /// </summary>
        private void AddGameLog(string log)
        {
            CombatManager.Instance.AddGameLog(log);
        }

        /// <summary>
        /// 根據玩家數值區分玩家等級
        /// 數值 數值
        ///      0 -  20
        ///     21 -  40
        ///     41 -  60
        ///     61 -  80
        ///     81 -  99
        /// </summary>
        /// <param name="stat"></param>
        private int GetStatLevel(int stat)
        {
            const int interval = 20;
            int level = stat / interval;
            if (level >= 5)
                level = 4;
            return level;
        }        
        #endregion

        #region 連擊數
        /// <summary>
        /// Adds 1 for a successful hit, then adds any positive combo addition on every call, even
        /// after a miss. For example, a successful hit with an addition of 2 adds 3.
        /// </summary>
        public IEnumerator AddAttackCombo()
        {
            if (CurrentActionResult.IsHit && CurrentActionResult.IsSuccess)
            {
                Stat.AttackComboCount++;
            }

            int addition = Stat.AttackComboAddition.FinalValue;
            if (addition > 0)
            {
                Stat.AttackComboCount += addition;
            }

            Debug.Log(string.Format("{0} 連擊數:{1}", Stat.CharacterName, Stat.AttackComboCount));
            yield return UpdateAttackCombo();
        }

        /// <summary>
        /// Resets the combo when this fighter was not blocking and the opponent's attack hit, or
        /// when its own weapon missed; &amp;&amp; binds tighter than ||, so these are the two
        /// separate conditions.
        /// </summary>
        public IEnumerator ResetAttackCombo()
        {
            //自已不為備揍，且敵人出攻擊行動且敵方沒閃開，
            //自已為暗器且沒打中對方
            if ((CurrentActionResult.Action != CombatActionType.備揍 && TargetAction.CurrentActionResult.IsAnyAttackAction() && TargetAction.CurrentActionResult.IsHit)
                || CurrentActionResult.IsWeaponAction() && !CurrentActionResult.IsHit)
            {
                Stat.AttackComboCount = 0;
                yield return UpdateAttackCombo();
            }
        }

        /// <summary>
        /// Pushes the current combo count to the combo text and waits for it.
        /// </summary>
        public IEnumerator UpdateAttackCombo()
        {
            int value = Stat.AttackComboCount;
            yield return _attackComboText.Setup(value);
        }
        #endregion

        /// <summary>
        /// Only 嘴砲 (showing the talk value) and 暗器 (showing the weapon hit rate) produce text; any
        /// other action, or no action, clears the panel to an empty string.
        /// </summary>
        public void UpdateCurrentActionInfoText()
        {
            string text = "";

            if (CurrentActionResult != null)
            {
                var type = CurrentActionResult.Action;
                switch (type)
                {
                    case CombatActionType.嘴砲:
                        {
                            string format = LocalizationManager.Instance.LocaleResolver.GetString("CombatInfo/actionTalking");
                            int value = Stat.Talking.FinalValue;
                            text = string.Format(format, value);
                            break;
                        }
                    case CombatActionType.暗器:
                        {
                            string format = LocalizationManager.Instance.LocaleResolver.GetString("CombatInfo/actionHitRate");
                            float rate = GetWeaponHitRate();
                            text = string.Format(format, rate);
                            break;
                        }
                }
            }

            _actionInfoPanel.SetActionInfoText(text);
        }

        /// <summary>
        /// 取得暴怒攻擊的補正狀態效果
        /// </summary>
        /// <returns></returns>
        public string GetCurseSideEffect()
        {
            switch (Stat.CurseSideEffect)
            {   
                case 0:
                    return "B001";
                case 1:
                    return "D005";
                default:
                    return "B001";
            }
        }

        /// <summary>
        /// 取得暴怒攻擊的補正狀態效果LocalKey
        /// </summary>
        /// <returns></returns>
        public string GetCurseSideEffectLocaleKey()
        {
            switch (Stat.CurseSideEffect)
            {
                case 0:
                    return "CombatInfo/getAngry";                    
                case 1:
                    return "CombatInfo/getFear";
                default:
                    return "CombatInfo/getAngry";
            }
        }
    }
}
