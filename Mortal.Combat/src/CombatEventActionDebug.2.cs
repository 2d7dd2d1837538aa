/*
 * Event action that only writes a fixed log message and then yields one frame.
 */
using System.Collections;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/事件/動作/Debug", fileName = "Debug")]
    public class CombatEventActionDebug : CombatEventAction
    {
        public override IEnumerator Action(CombatManager combatManager)
        {
            Debug.Log("Just Debug pring.");
            yield return null;
        }
    }
}
