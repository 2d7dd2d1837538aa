/*
 * Forces the source's CrazyMode to the configured _mode while this effect is active. Remove can
 * first write _flagState into an assigned flag, then sets CrazyMode back to None.
 */
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;
using Mortal.Core;

namespace Mortal.Combat
{
    /// <summary> 強制指定自身指令，Param(null) 
    /// </summary>
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/行動/自身強制指令", fileName = "B_Action_001")]
    public class B_Action_001 : CombatStateEffectUnitScriptable
    {
        [SerializeField]
        private CombatCrazyMode _mode;

        [SerializeField]
        private FlagData _flag;

        [SerializeField]
        private int _flagState;

        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            param.Source.Stat.CrazyMode = _mode;
            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            if (_flag != null)
            {
                _flag.State = _flagState;
            }
            // This writes None rather than a mode saved in Init, so any CrazyMode that was set
            // before Init is not restored.
            param.Source.Stat.CrazyMode = CombatCrazyMode.None;
            yield return null;
        }
    }
}
