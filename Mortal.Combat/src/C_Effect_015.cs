/*
 * Applies a configured combat result flag when the effect fires. The parameter is not read, and
 * the coroutine then waits one frame.
 */
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/旗標/設定旗標", fileName = "C_Effect_015")]
    public class C_Effect_015 : C_Effect_Base
    {
        [SerializeField, Label("旗標設定")] private CombatResultFlag _resultFlag;
        protected override IEnumerator Action(CombatStateEffectParameter param)
        {
            _resultFlag.Apply();
            yield return null;
        }
    }
}
