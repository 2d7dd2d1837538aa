/*
 * After an action, if the source's current action type appears in the configured list, writes the
 * override animation name and damage count onto the source's current damage result; for any other
 * action it changes nothing.
 */
using NaughtyAttributes;
using System.Collections;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/特殊/通用指令觸發/改變自身動作演出", fileName = "C_Effect_101")]
    public class C_Effect_101 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("指令")] private CombatActionType[] _actionType;
        [SerializeField, Label("複寫動畫名稱")] private string _overrideAnimation = "";
        [SerializeField, Label("傷害數量")] private int _damageCount = 1;

        public override IEnumerator ApplyAfterAction(CombatStateEffectParameter param)
        {
            CombatActionResult result = param.Source.CurrentActionResult;
            CombatDamageResult damageResult = param.Source.CurrentDamageResult;

            // Only the first matching entry matters, because the break stops further writes, so
            // duplicates in the list change nothing.
            foreach (CombatActionType type in _actionType)
            {
                if (result.Action == type)
                {
                    damageResult.OverrideAnimation = _overrideAnimation;
                    damageResult.DamageCount = _damageCount;
                    break;
                }
            }

            yield return null;
        }
    }
}
