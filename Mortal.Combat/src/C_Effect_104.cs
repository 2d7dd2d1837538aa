/*
 * When the base trigger and conditions pass, shows a stamina change of the configured amount on
 * the source and then applies it.
 */
using NaughtyAttributes;
using System.Collections;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenuAttribute(menuName = "Mortal/決鬥/狀態效果/特殊/通用指令觸發/使用指令恢復氣力", fileName = "C_Effect_104")]
    public class C_Effect_104 : C_Effect_Base
    {
        [SerializeField, Label("恢復氣力")] private int _restoreStamina = 5;

        protected override IEnumerator Action(CombatStateEffectParameter param)
        {
            CombatManager combatManager = param.CombatManager;
            CombatActionController source = param.Source;

            // The number is displayed before ModifyStamina runs, and each step is awaited in turn.
            yield return combatManager.DisplayStamina(_restoreStamina, source);
            yield return source.ModifyStamina(_restoreStamina);
        }
    }
}
