/*
 * Inspector-set pairing of a RelationshipStat with a GameObject prefab, exposed through read-only
 * properties; the class only stores references and runs no logic of its own.
 */
using UnityEngine;
using NaughtyAttributes;

namespace Mortal.Core
{
    /// <summary>
    /// 機緣角色關係資料
    /// </summary>
    [System.Serializable]
    public class FateBonusSocialModel
    {
        [SerializeField]
        private RelationshipStat _stat;
        [SerializeField]
        private GameObject _prefab;



        /// <summary>
        /// 好感度
        /// </summary>
        public RelationshipStat Stat => _stat;

        /// <summary>
        /// 設施面板
        /// </summary>
        public GameObject Prefab => _prefab;
    }
}
