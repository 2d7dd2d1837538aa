/*
 * When the base trigger and conditions pass, plays each configured dialog item in array order
 * through the combat manager.
 */
using NaughtyAttributes;
using System.Collections;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenuAttribute(menuName = "Mortal/決鬥/狀態效果/特殊/通用指令觸發/使用指令播放台詞", fileName = "C_Effect_105")]
    public class C_Effect_105 : C_Effect_Base
    {
        [SerializeField, Label("台詞")]
        private CombatDialogItem[] _dialogs;

        protected override IEnumerator Action(CombatStateEffectParameter param)
        {
            // A null array ends the coroutine with nothing played.
            if (_dialogs == null)
            {
                yield break;
            }

            foreach (CombatDialogItem item in _dialogs)
            {
                // Each item finishes before the next one begins.
                yield return item.Action(param.CombatManager);
            }
        }
    }
}
