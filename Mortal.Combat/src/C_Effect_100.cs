/*
 * Renames one of the source's commands while the effect is active, optionally changing its stamina
 * cost and making it consume all stamina. ApplyInitAction sets these values on param.Source.
 * Remove restores the name and default cost through the Reset calls, so the two must run on the
 * same source.
 */
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/特殊/通用指令觸發/改變自身指令名稱", fileName = "C_Effect_100")]
    public class C_Effect_100 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("指令")] private CombatActionType _actionType = CombatActionType.捅人;
        /// <summary>
        /// The name is applied as given, so an empty string is passed on unchanged.
        /// </summary>
        [SerializeField, Label("新名稱")] private string _name = "";
        [SerializeField, Label("改變消耗氣")] private bool _changeCost;
        [SerializeField, ShowIf("_changeCost"), Label("新的消耗氣")] private int _newCost;
        [SerializeField, Label("消耗目前所有氣力")] private bool _consumeAllStamina;

        public override IEnumerator ApplyInitAction(CombatStateEffectParameter param)
        {
            param.Source.SetActionName(_actionType, _name);

            if (_changeCost)
            {
                // The cost is applied only when _changeCost is set; otherwise the command keeps
                // its current cost.
                param.Source.SetActionCost(_actionType, _newCost);
            }

            if (_consumeAllStamina)
            {
                param.Source.SetConsumeAllStamina(_actionType, true);
            }

            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            param.Source.ResetActionName(_actionType);
            param.Source.ResetDefaultActionCost(_actionType);
            yield return null;
        }
    }
}
