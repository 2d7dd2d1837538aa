using UnityEngine;

namespace Mortal.Core
{
    /// <summary>
    /// 收藏夾獎勵道具
    /// </summary>
    [System.Serializable]
    public class LibraryAwardStatItem
    {
        [SerializeField]
        private GameStat _stat;
        [SerializeField]
        private int _value;


        /// <summary>
        /// 數值資料
        /// </summary>
        public GameStat Stat => _stat;
        /// <summary>
        /// 數值
        /// </summary>
        public int Value => _value;


        /// <summary>
        /// 執行獎勵
        /// </summary>
        public void Execute()
        {
            // Adds to the stat with the same true argument that facility stat rewards pass.
            _stat.AddValue(_value, true);
        }
    }
}
