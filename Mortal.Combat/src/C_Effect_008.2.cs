/*
 * After both actions resolve, cancels the source's action when it matches one of the listed
 * commands. It also marks the target's action as a normal success. Both CurrentActionResult
 * objects are rewritten in place, so later readers see the source as 無法動作 and the target as 正常.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/Effect Unit/特殊/使自身行動無效", fileName = "C_Effect_008")]
    public class C_Effect_008 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("我方發動指令")]
        private CombatActionType[] _sourceActions;

        public override IEnumerator ApplyAfterAction(CombatStateEffectParameter param)
        {
            var sourceController = param.Source;
            var targetController = param.Target;

            if (CheckActions(sourceController, _sourceActions))
            {
                sourceController.CurrentActionResult.IsSuccess = false;
                sourceController.CurrentActionResult.ResultType = CombatActionResultType.無法動作;
                // The target is forced to success even if its own action had failed.
                targetController.CurrentActionResult.IsSuccess = true;
                targetController.CurrentActionResult.ResultType = CombatActionResultType.正常;
            }
            
            yield return null;
        }
        
        /// <summary>
        /// Linear search for the controller's current action; an empty list counts as a match, and
        /// no entry matching returns false.
        /// </summary>
        private bool CheckActions(CombatActionController controller, CombatActionType[] actions)
        {
            CombatActionType action = controller.CurrentActionResult.Action;
            if (actions.Length == 0)
            {
                return true;
            }
            
            foreach (CombatActionType t in actions)
            {
                if (t == action)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
