/*
 * After actions resolve, overrides both results so that the source's action stands and the
 * target's fails. The override happens only when the source's current action matches
 * _sourceActions and the target's matches _targetActions.
 */
using System.Collections;
using System.Collections.Generic;
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/行動/使對方行動無效", fileName = "C_Effect_005")]
    public class C_Effect_005 : CombatStateEffectUnitScriptable
    {
        /// <summary>
        /// An empty array matches any action.
        /// </summary>
        [SerializeField, Label("我方發動指令")] private CombatActionType[] _sourceActions;
        [SerializeField, Label("敵方發動指令")] private CombatActionType[] _targetActions;

        public override IEnumerator ApplyAfterAction(CombatStateEffectParameter param)
        {
            var source = param.Source;
            var target = param.Target;

            var sourceCheck = CheckActions(source, _sourceActions);
            var targetCheck = CheckActions(target, _targetActions);
            if (sourceCheck && targetCheck)
            {
                // The source is marked successful with 正常, and the target is marked failed with
                // 無法動作.
                source.CurrentActionResult.IsSuccess = true;
                source.CurrentActionResult.ResultType = CombatActionResultType.正常;
                target.CurrentActionResult.IsSuccess = false;
                target.CurrentActionResult.ResultType = CombatActionResultType.無法動作;
            }

            yield return null;
        }
        /// <summary>
        /// Returns true for an empty list or when the controller's current action equals any entry.
        /// Example: the list {捅人} with current action 捅人 gives true.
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
