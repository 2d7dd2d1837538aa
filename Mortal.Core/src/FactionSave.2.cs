/*
 * Serializable faction record with level, fame, team and people, plus poison and weapon values
 * that each have their own UpgradeItemSave array.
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
