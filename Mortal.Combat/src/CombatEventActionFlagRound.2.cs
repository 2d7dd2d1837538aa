/*
 * Event action that records the current round count, plus a configured offset, into a flag.
 */
using System.Collections;
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/事件/動作/記錄回合數", fileName = "FlagRound")]
    public class CombatEventActionFlagRound : CombatEventAction
    {
        [SerializeField, Label("旗標")]
        FlagData _flag = null;

        [SerializeField, Label("額外回合")]
        int _add;

        public override IEnumerator Action(CombatManager combatManager)
        {
            // The state is set first and the offset added after, e.g. round 3 with _add of 2
            // leaves the flag at 5.
            _flag.State = combatManager.CurrentRounds;
            _flag.State += _add;
            yield return null;
        }
    }

}
