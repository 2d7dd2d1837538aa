/*
 * Raises the source's action failure stat for as long as the effect lasts, by adding a modifier
 * keyed by the effect's Key and removing that same key on Remove.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    /// <summary>
    /// 提升自身行動失敗率
    /// </summary>
    [CreateAssetMenuAttribute(menuName = "Mortal/決鬥/狀態效果/行動/提升自身行動失敗率", fileName = "D_Action_Failure_Pct_X")]
    public class D_Action_001 : CombatStateEffectUnitScriptable
    {
        /// <summary>
        /// 行動失敗率加成 (0 ~ 1)
        /// </summary>
        [SerializeField, Label("失敗率加成"), MinValue(0), MaxValue(1)]
        private float _rate = 0f;

        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            string name = param.Effect.Key;
            // The 0–1 rate becomes a whole percent: 0.25 gives 25, and 0.004 gives 0.
            int value = Mathf.RoundToInt(_rate * 100);

            param.Source.Stat.ActionFailure.AddModify(name, value);


            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            string name = param.Effect.Key;

            param.Source.Stat.ActionFailure.RemoveModify(name);

            yield return null;
        }
    }
}
