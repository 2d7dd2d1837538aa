/*
 * Writes a fixed line to the Unity console and waits one frame; it touches no combat state.
 */
using System.Collections;
using UnityEngine;
using NaughtyAttributes;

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
