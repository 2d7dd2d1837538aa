/*
 * When the effect is removed, overwrites the referenced flag's state with the fixed _state value,
 * discarding whatever value it held before.
 */
using System.Collections;
using Mortal.Core;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(
   menuName = "Mortal/決鬥/狀態效果/旗標/移除時設定旗標-常數",
   fileName = "F_002")]
    public class F_002 : CombatStateEffectUnitScriptable
    {
        [SerializeField]
        private FlagData _flagData;
        [SerializeField]
        private int _state;

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            _flagData.State = _state;
            yield return null;
        }
    }
}
