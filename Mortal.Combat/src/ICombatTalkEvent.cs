using System.Collections;

namespace Mortal.Combat
{
    /// <summary>
    /// Action returns IEnumerator, so callers can yield on it until it finishes.
    /// </summary>
    public interface ICombatTalkEvent
    {
        /// <summary>
        /// 檢查觸發條件
        /// </summary>
        /// <returns></returns>
        bool Check();

        /// <summary>
        /// 動作
        /// </summary>
        /// <returns></returns>
        IEnumerator Action();
    }
}
