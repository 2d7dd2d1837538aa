/*
 * Serializable pairing of player talent data with an integer level.
 */
namespace Mortal.Combat
{
    using System;
    using Mortal.Core;

    [Serializable]
    public class CombatTalentItem
    {
        public PlayerTalentData Data;
        public int Level;
    }
}
