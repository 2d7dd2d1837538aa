using System.Collections;

namespace Mortal.Combat
{
    /// <summary>
    /// 戰鬥事件介面
    /// </summary>
    public interface ICombatEvent
    {
        /// <summary>
        /// 檢查移除
        /// </summary>
        /// <returns></returns>
        bool CanRemove();

        void Init();

        /// <summary>
        /// 是否有效
        /// </summary>
        /// <returns></returns>
        bool Valid();

        /// <summary>
        /// 動作
        /// </summary>
        /// <returns></returns>
        IEnumerator Action();
    }
}
