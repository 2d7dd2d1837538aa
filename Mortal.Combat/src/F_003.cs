/*
 * When the effect is removed, records the combat's current round count plus _add into the
 * referenced flag.
 */
using System.Collections;
using Mortal.Core;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(
  menuName = "Mortal/決鬥/狀態效果/旗標/移除時設定旗標-回合數",
  fileName = "F_003")]
    public class F_003 : CombatStateEffectUnitScriptable
    {
        [SerializeField]
        private FlagData _flagData;
        [SerializeField]
        private int _add;

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            int rounds = param.CombatManager.CurrentRounds;
            // The value is assigned and then added to, so at round 4 with _add set to 2 the state
            // ends at 6.
            _flagData.State = rounds;
            _flagData.State += _add;
            yield return null;
        }
    }
}
