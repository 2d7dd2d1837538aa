/*
 * Wraps one state effect asset as a live instance tied to a source controller and to the target
 * that controller had at creation. Per-instance state lives here: remaining rounds, display count,
 * the UI link and the applied, removal and disabled flags. Fixed properties are read through to
 * the asset. Each phase method builds a CombatStateEffectParameter and runs the units' coroutines
 * for that phase one after another in list order, so each unit finishes before the next starts.
 * Disable skips every phase except InitCheck and Remove.
 */
namespace Mortal.Combat
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    public class CombatStateEffect
    {
        private CombatStateEffectScriptable _data;
        private CombatActionController _sourceAction;
        private CombatActionController _targetAction;

        private CombatManager _combatManager;

        public string Key => this._data.Key;
        public CombatStateType StateType => this._data.StateType;
        public CombatBuffStateType BuffType => this._data.BuffType;
        public CombatStateEffectType Type => this._data.Type;
        public bool Show => this._data.Show;
        public Sprite Icon => this._data.Icon;
        public CombatStateEffectUI UI { get; private set; }
        public bool Plural => this._data.Plural;
        public bool NoRepeat => this._data.NoRepeat;
        public int RemainRounds { get; set; }
        public int DisplayCount { get; set; } = -1;
        public List<CombatStateEffectUnitScriptable> Effects { get; private set; }
        public bool IsApply { get; private set; }
        public bool IsRemove { get; private set; }
        public bool Disable { get; private set; }

        /// <summary>
        /// obj must carry a CombatActionController. The target is read once from its TargetAction
        /// and never refreshed. Units are copied into a new list, so adding or removing entries in
        /// Effects leaves the asset's Units list alone, although the unit objects themselves are
        /// shared.
        /// </summary>
        public CombatStateEffect(CombatStateEffectScriptable data, GameObject obj)
        {
            this._combatManager = CombatManager.Instance;
            this._sourceAction = obj.GetComponent<CombatActionController>();
            this._targetAction = this._sourceAction.TargetAction;
            this._data = data;
            // The round count comes from the asset, evaluated for the source controller.
            this.RemainRounds = data.GetRounds(this._sourceAction);
            this.Disable = false;
            this.Effects = new List<CombatStateEffectUnitScriptable>();
            foreach (var unit in this._data.Units)
                this.Effects.Add(unit);
        }

        public void SetUI(CombatStateEffectUI ui)
        {
            this.UI = ui;
        }

        public void SetRemove(bool remove)
        {
            this.IsRemove = remove;
        }

        /// <summary>
        /// Every unit must pass; the loop stops at the first failure, and an effect with no units
        /// passes. Disable is not consulted here.
        /// </summary>
        public bool InitCheck()
        {
            var parameter = new CombatStateEffectParameter(this._combatManager, this._sourceAction,
                this._targetAction, this.UI, this);
            var result = true;
            foreach (var unit in this.Effects)
            {
                if (!unit.InitCheck(parameter))
                {
                    result = false;
                    break;
                }
            }
            return result;
        }

        public IEnumerator Init()
        {
            if (this.Disable)
                yield break;
            // One parameter object is shared by every unit in this pass, so a unit that changes
            // its public fields changes what later units see. Later phases build a fresh parameter
            // for each unit.
            var parameter = new CombatStateEffectParameter(this._combatManager, this._sourceAction,
                this._targetAction, this.UI, this);
            foreach (var unit in this.Effects)
                yield return unit.Init(parameter);
        }

        public IEnumerator ApplyBeforeAction()
        {
            if (this.Disable)
                yield break;
            var parameter = new CombatStateEffectParameter(this._combatManager, this._sourceAction,
                this._targetAction, this.UI, this);
            foreach (var unit in this.Effects)
                yield return unit.ApplyBeforeAction(parameter);
        }

        public IEnumerator ApplyInitAction()
        {
            if (this.Disable)
                yield break;
            // Set to true on the first init action; nothing in this class resets it.
            if (!this.IsApply)
            {
                this.IsApply = true;
            }
            foreach (var unit in this.Effects)
                yield return unit.ApplyInitAction(new CombatStateEffectParameter(this._combatManager, this._sourceAction,
                this._targetAction, this.UI, this));
        }

        public IEnumerator ApplyAfterAction()
        {
            if (this.Disable)
                yield break;
            foreach (var unit in this.Effects)
                yield return unit.ApplyAfterAction(new CombatStateEffectParameter(this._combatManager, this._sourceAction,
                this._targetAction, this.UI, this));
        }

        public IEnumerator ApplyBeforeResult()
        {
            if (this.Disable)
                yield break;
            foreach (var unit in this.Effects)
                yield return unit.ApplyBeforeResult(new CombatStateEffectParameter(this._combatManager, this._sourceAction,
                this._targetAction, this.UI, this));
        }

        public IEnumerator ApplyAfterResult()
        {
            if (this.Disable)
                yield break;
            foreach (var unit in this.Effects)
                yield return unit.ApplyAfterResult(new CombatStateEffectParameter(this._combatManager, this._sourceAction,
                this._targetAction, this.UI, this));
        }

        /// <summary>
        /// Returns false when disabled; otherwise it returns true only if every unit agrees, and
        /// true when there are no units.
        /// </summary>
        public bool CheckTriggerAfterAttacked()
        {
            if (this.Disable)
                return false;
            foreach (var unit in this.Effects)
            {
                if (!unit.CheckTriggerAfterAttacked(new CombatStateEffectParameter(this._combatManager, this._sourceAction,
                this._targetAction, this.UI, this)))
                {
                    return false;
                }
            }
            return true;
        }

        public IEnumerator TriggerAfterAttacked()
        {
            if (this.Disable)
                yield break;
            foreach (var unit in this.Effects)
                yield return unit.TriggerAfterAttacked(new CombatStateEffectParameter(this._combatManager, this._sourceAction,
                this._targetAction, this.UI, this));
        }

        public IEnumerator TriggerDuringAttack()
        {
            if (this.Disable)
                yield break;
            foreach (var unit in this.Effects)
                yield return unit.TriggerDuringAttack(new CombatStateEffectParameter(this._combatManager, this._sourceAction,
                this._targetAction, this.UI, this));
        }

        /// <summary>
        /// Unlike the other phases, this one runs even when the effect is disabled.
        /// </summary>
        public IEnumerator Remove()
        {
            foreach (var unit in this.Effects)
                yield return unit.Remove(new CombatStateEffectParameter(this._combatManager, this._sourceAction,
                this._targetAction, this.UI, this));
        }

        /// <summary>
        /// Passes the owner and key of the removed effect through to each unit alongside the usual
        /// parameter.
        /// </summary>
        public IEnumerator OnStateEffectRemoved(CombatActionController removedOwner, string key)
        {
            if (this.Disable)
                yield break;
            foreach (var unit in this.Effects)
                yield return unit.OnStateEffectRemoved(new CombatStateEffectParameter(this._combatManager, this._sourceAction,
                this._targetAction, this.UI, this), removedOwner, key);
        }

        public void SetDisable(bool disable)
        {
            this.Disable = disable;
        }

        /// <summary>
        /// Localization keys are built from the asset key: a key Foo gives CombatSkill/Name/Foo and
        /// CombatSkill/Desc/Foo.
        /// </summary>
        public string GetNameKey()
        {
            return $"CombatSkill/Name/{this._data.Key}";
        }

        public string GetDescKey()
        {
            return $"CombatSkill/Desc/{this._data.Key}";
        }
    }
}
