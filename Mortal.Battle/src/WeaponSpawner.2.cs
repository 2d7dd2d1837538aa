/*
 * Base for weapon spawners, holding a serialized start delay and a Stop that ends their
 * coroutines.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public abstract class WeaponSpawner : MonoBehaviour
    {
        #region 序列化變數
        [SerializeField]
        protected float _delayFireSecond;                    // 開始攻擊延遲時間
        #endregion

        /// <summary>
        /// Does nothing here, and subclasses override it to begin firing.
        /// </summary>
        public virtual void Initialize()
        {

        }

        public virtual void Stop()
        {
            StopAllCoroutines();
        }
    }
}
