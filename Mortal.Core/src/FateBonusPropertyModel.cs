/*
 * Inspector-set pairing of a GameStat with a GameObject prefab, exposed through read-only
 * properties; nothing here reads or modifies the stat itself.
 */
using UnityEngine;
using NaughtyAttributes;

namespace Mortal.Core
{
    /// <summary>
    /// 機緣角色屬性資料
    /// </summary>
    [System.Serializable]
    public class FateBonusPropertyModel
    {
        [SerializeField]
        private GameStat _stat;
        [SerializeField]
        private GameObject _prefab;



        /// <summary>
        /// 數值
        /// </summary>
        public GameStat Stat => _stat;

        /// <summary>
        /// 設施面板
        /// </summary>
        public GameObject Prefab => _prefab;
    }
}
