/*
 * Classifies a combat action type as an attack: true only for 嘴砲, 捅人, 暗器, 絕招1, 絕招2 and 絕招3, false
 * for any other value.
 */
using UnityEngine;

namespace Mortal.Combat
{
    public static class CombatUtils
    {
        public static bool IsAttackAction(CombatActionType type)
        {
            return type == CombatActionType.嘴砲 || type == CombatActionType.捅人 ||
                   type == CombatActionType.暗器 || type == CombatActionType.絕招1 ||
                   type == CombatActionType.絕招2 || type == CombatActionType.絕招3;
        }
    }
}
