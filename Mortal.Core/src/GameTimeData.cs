/*
 * A ScriptableObject that holds one GameTime value.
 */
using UnityEngine;
using NaughtyAttributes;

namespace Mortal.Core
{
    /// <summary>
    /// 遊戲時間資料
    /// </summary>
    [CreateAssetMenu(menuName = "Mortal/數值/遊戲時間")]
    public class GameTimeData : ScriptableObject
    {
        public GameTime GameTime;
    }
}
