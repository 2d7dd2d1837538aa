/*
 * After actions resolve, cancels the source's own action and lets the target's action stand. Only
 * _sourceActions is checked; the target's action is not inspected.
 */
using System.Collections;
using System.Collections.Generic;
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/行動/使自身行動無效", fileName = "C_Effect_008")]
    public class C_Effect_008 : CombatStateEffectUnitScriptable
    {
        /// <summary>
        /// An empty array matches any action, so the source's action is then always cancelled.
        /// </summary>
        [SerializeField, Label("我方發動指令")] private CombatActionType[] _sourceActions;

        public override IEnumerator ApplyAfterAction(CombatStateEffectParameter param)
        {
            var source = param.Source;
            var target = param.Target;

            var sourceCheck = CheckActions(source, _sourceActions);
            if (sourceCheck)
            {
                // The source is marked failed with 無法動作 and the target successful with 正常, the
                // reverse of C_Effect_005.
                source.CurrentActionResult.IsSuccess = false;
                source.CurrentActionResult.ResultType = CombatActionResultType.無法動作;
                target.CurrentActionResult.IsSuccess = true;
                target.CurrentActionResult.ResultType = CombatActionResultType.正常;
            }

            yield return null;
        }
        /// <summary>
        /// Returns true for an empty list or when the current action equals any entry.
        /// </summary>
        private bool CheckActions(CombatActionController controller, CombatActionType[] actions)
        {
            var action = controller.CurrentActionResult.Action;
            if (actions.Length == 0)
            {
                return true;
            }
            else
            {
                foreach (var a in actions)
                {
                    if (a == action)
                        return true;
                }

                return false;
            }
        }
    }
}
