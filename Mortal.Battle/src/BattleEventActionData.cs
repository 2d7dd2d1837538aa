/*
 * Base for event actions: instant actions override Execute, and timed ones override
 * ExecuteRoutine, which events yield one after another.
 */
using System.Collections;
using UnityEngine;

namespace Mortal.Battle
{
    public abstract class BattleEventActionData : ScriptableObject
    {
        public virtual void Execute() { }

        // 執行動作流程(協程)，可等待動畫播放完成後再執行下一個動作
        // 預設行為：直接呼叫 Execute() 後結束
        public virtual IEnumerator ExecuteRoutine()
        {
            Execute();
            yield break;
        }
    }
}
