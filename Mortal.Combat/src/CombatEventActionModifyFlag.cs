/*
 * Overwrites a flag's state with a fixed value, replacing any earlier value instead of adding to
 * it, then waits one frame.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;
using Mortal.Core;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/事件/動作/修改旗標", fileName = "ModifyFlag")]
    public class CombatEventActionModifyFlag : CombatEventAction
    {
        [SerializeField, Label("旗標")] private FlagData _flag;
        [SerializeField, Label("數值")] private int _state;
        public override IEnumerator Action(CombatManager combatManager)
        {
            _flag.State = _state;
            yield return null;
        }
    }
}
