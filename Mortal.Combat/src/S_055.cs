/*
 * When the target's current action is one of the configured types, marks the source's current
 * action result as forced after the action. It clears the mark after the result, so forcing lasts
 * for a single action.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenuAttribute(menuName = "Mortal/決鬥/狀態效果/特殊/其他/不被打斷行動", fileName = "S_055")]
    public class S_055 : CombatStateEffectUnitScriptable
    {
        [SerializeField][Label("敵方動作指令")] CombatActionType[] _actionType;


        public override IEnumerator ApplyAfterAction(CombatStateEffectParameter param)
        {
            CombatActionController source = param.Source;
            CombatActionController target = param.Target;
            if (CheckActionType(target))
            {
                source.CurrentActionResult.IsForce = true;
            }
            yield return null;
        }

        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            CombatActionController source = param.Source;
            // Cleared without checking, so IsForce is false after every result while this effect
            // is active.
            source.CurrentActionResult.IsForce = false;
            yield return null;
        }

        /// <summary>
        /// Linear scan of the configured types; an empty array never matches.
        /// </summary>
        bool CheckActionType(CombatActionController controller)
        {
            CombatActionType action = controller.CurrentActionResult.Action;
            foreach (var item in _actionType)
            {
                if (action == item)
                {
                    return true;
                }
            }
            return false;
        }

    }
}
