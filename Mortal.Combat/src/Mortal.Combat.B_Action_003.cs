/*
 * Picks the source's CrazyMode on Init and resets it to None on Remove. Init tries each
 * CombatCrazyModeConditionItem in array order and uses the mode of the first one that matches; if
 * none match, it uses _defaultMode. An item matches when the controller currently has any one of
 * the effect assets listed in it.
 */
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;
using Mortal.Core;

namespace Mortal.Combat
{
    /// <summary> 指定動作指令，Param(null) 
    /// </summary>
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/行動/指定動作指令", fileName = "B_Action_003")]
    public class B_Action_003 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("預設動作")]
        private CombatCrazyMode _defaultMode;

        [SerializeField, Label("特殊指定動作")]
        private CombatCrazyModeConditionItem[] _conditionModes;

        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            var source = param.Source;

            // The first matching entry wins, and yield break skips the _defaultMode assignment
            // below. If no entry matches, or the array is empty, execution falls through to the
            // default.
            if (_conditionModes.Length > 0)
            {
                foreach (var condition in _conditionModes)
                {
                    if (condition.Check(source))
                    {
                        source.Stat.CrazyMode = condition.Mode;
                        yield break;
                    }
                }
            }
            source.Stat.CrazyMode = _defaultMode;
            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            param.Source.Stat.CrazyMode = CombatCrazyMode.None;
            yield return null;
        }
    }

    [System.Serializable]
    public class CombatCrazyModeConditionItem
    {
        [SerializeField]
        private CombatCrazyMode _mode;

        [SerializeField]
        private CombatStateEffectScriptable[] _existAnyEffects;

        public CombatCrazyMode Mode => _mode;

        /// <summary>
        /// Checks the controller's effects by each asset's Key in array order and returns true at
        /// the first key found.
        /// </summary>
        public bool Check(CombatActionController controller)
        {
            // An entry with no listed effects never matches, so it cannot shadow later entries or
            // the default.
            if (_existAnyEffects.Length == 0)
                return false;

            foreach (var effect in _existAnyEffects)
            {
                var key = effect.Key;
                if (controller.ExistEffect(key))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
