/*
 * Inspector-set pairing of a FlagData with a GameObject prefab, both exposed read-only; the class
 * holds no logic and never changes either value.
 */
using UnityEngine;
using NaughtyAttributes;

namespace Mortal.Core
{
    /// <summary>
    /// 機緣旗標資料
    /// </summary>
    [System.Serializable]
    public class FateBonusFlagModel
    {
        [SerializeField]
        private FlagData _stat;
        [SerializeField]
        private GameObject _prefab;



        /// <summary>
        /// 旗標
        /// </summary>
        public FlagData Stat => _stat;

        /// <summary>
        /// 設施面板
        /// </summary>
        public GameObject Prefab => _prefab;
    }
}
