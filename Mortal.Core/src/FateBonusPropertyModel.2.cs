/*
 * Inspector-set pairing of a GameStat with a prefab GameObject. Both are exposed read-only and
 * stay null until assigned in the inspector.
 */
using UnityEngine;

namespace Mortal.Core
{
	[System.Serializable]
	public class FateBonusPropertyModel
	{
		[SerializeField]
		private GameStat _stat = null;

        [SerializeField]
		private GameObject _prefab = null;

		public GameStat Stat
		{
			get { return _stat; }
		}
        public GameObject Prefab
        {
            get { return _prefab; }
        }
	}

}
