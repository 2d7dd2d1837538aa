/*
 * Base for event conditions. Subclasses answer Check from the state reachable through the
 * CombatManager.
 */
using UnityEngine;

namespace Mortal.Combat
{
    /// <summary>
    /// B 觸發事件的判斷條件。
    /// </summary>
    public abstract class CombatEventCondition : ScriptableObject
    {
        public abstract bool Check(CombatManager combatManager);
    }
}
