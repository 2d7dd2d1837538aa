/*
 * After the action, overrides the source's damage presentation when its current action is one of
 * the listed commands. It writes the animation name and the damage count onto the source's
 * CurrentDamageResult.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/特殊/改變自身動作演出", fileName = "C_Effect_101")]
    public class C_Effect_101 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("指令")]
        private CombatActionType[] _actionType;
        [SerializeField, Label("複寫動畫名稱")]
        private string _overrideAnimation = "";
        [SerializeField, Label("傷害數量")]
        private int _damageCount = 1;
        
        public override IEnumerator ApplyAfterAction(CombatStateEffectParameter param)
        {
            var actionResult = param.Source.CurrentActionResult;
            var actionDamageResult = param.Source.CurrentDamageResult;
            // The first match writes both values and stops the loop; an empty list, or no match,
            // changes nothing.
            foreach (CombatActionType actionType in _actionType)
            {
                if (actionResult.Action == actionType)
                {
                    actionDamageResult.OverrideAnimation = _overrideAnimation;
                    actionDamageResult.DamageCount = _damageCount;
                    break;
                }
            }
            
            yield return null;
        }
    }
}
