/*
 * Serializable record of an enemy entry's id, level, people, team and default battle HP.
 */
using System;

namespace Mortal.Core
{
	[Serializable]
    public class EnemyTeamSave
    {
		public string Id;
		
		public int Level;
		
		public int People;

		public int Team;
		
		public int DefaultBattleHP;
    }
}
