/*
 * Battle level collection asset with an inspector sort button; Get returns the first entry whose
 * name matches, or the default value if none does.
 */
using System.Linq;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Battle{
	[CreateAssetMenu (menuName = "Mortal/Battle/LevelConfig", fileName = "BattleLevelConfig")]
	public class BattleLevelConfig : Core.CollectionData<BattleLevel> {
		[Button ("排序")]
		void Sort () {
			Resort ();
		}

		public BattleLevel Get (string name) {
			return List.FirstOrDefault (x => x.name == name);
		}
	}

}
