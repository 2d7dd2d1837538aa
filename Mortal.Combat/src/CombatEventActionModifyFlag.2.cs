/*
 * Event action that overwrites a flag's state with a fixed configured number, replacing the
 * earlier value rather than adding to it, then yields one frame.
 */
using System.Collections;
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/事件/動作/修改旗標", fileName = "ModifyFlag")]
    public class CombatEventActionModifyFlag : CombatEventAction
    {
        [SerializeField, Label("旗標")]
        FlagData _flag = null;

        [SerializeField, Label("數值")]
        int _state;

        public override IEnumerator Action(CombatManager combatManager)
        {
            _flag.State = _state;
            yield return null;
        }
    }
}
