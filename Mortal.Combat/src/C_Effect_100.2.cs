/*
 * Renames one of the source's commands, and optionally changes its cost, while the state lasts.
 * ApplyInitAction sets both overrides on param.Source. Remove restores both name and cost to their
 * defaults.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/Effect Unit/特殊/改變自身指令名稱", fileName = "C_Effect_100")]
    public class C_Effect_100 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("指令")]
        private CombatActionType _actionType = CombatActionType.捅人;
        [SerializeField, Label("新名稱")]
        private string _name = "";
        [SerializeField, Label("改變消耗氣")]
        private bool _changeCost;
        [SerializeField, Label("新的消耗氣"), ShowIf(nameof(_changeCost))]
        private int _newCost;
        
        public override IEnumerator ApplyInitAction(CombatStateEffectParameter param)
        {
            param.Source.SetActionName(_actionType, _name);
            if (_changeCost)
            {
                param.Source.SetActionCost(_actionType, _newCost);
            }
            
            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            param.Source.ResetActionName(_actionType);
            // Cost is reset unconditionally, even when this effect never changed it.
            param.Source.ResetDefaultActionCost(_actionType);
            yield return null;
        }
    }
}
