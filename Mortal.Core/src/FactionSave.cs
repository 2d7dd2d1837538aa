/*
 * Serializable faction state: level, fame, team, people, plus poison and weapon levels each with
 * its own array of upgrade item records.
 */
using System;

namespace Mortal.Core
{
    [Serializable]
    public class FactionSave
    {
        public int Level;
        public int Fame;
        public int Team;
        public int People;
        public int Poison;
        public UpgradeItemSave[] PoisonUpgradeItem;
        public int Weapon;
        public UpgradeItemSave[] WeaponUpgradeItem;
    }
}
