/*
 * Stores the combat's current round count plus a fixed offset in a flag: with CurrentRounds 4 and
 * an offset of 2, the flag ends at 6. A negative offset lowers it.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;
using Mortal.Core;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/事件/動作/記錄回合數", fileName = "FlagRound")]
    public class CombatEventActionFlagRound : CombatEventAction
    {
        [SerializeField, Label("旗標")] private FlagData _flag;
        [SerializeField, Label("額外回合")] private int _add;
        public override IEnumerator Action(CombatManager combatManager)
        {
            _flag.State = combatManager.CurrentRounds;
            _flag.State += _add;
            yield return null;
        }
    }
}
