/*
 * Keeps named GameTimeData assets, resets them all to a default time, and restores each one from a
 * TimeSave matched by asset name.
 */
using UnityEngine;
using NaughtyAttributes;
using System.Linq;

namespace Mortal.Core
{
    /// <summary>
    /// 時間集合
    /// </summary>
    [CreateAssetMenu(menuName = "Mortal/數值/時間集合")]
    public class GameTimeDataCollection : CollectionData<GameTimeData>
    {
        [SerializeField]
        private GameTime _defaultTime;

        [Button("排序")]
        private void Sort()
        {
            Resort();
        }

        /// <summary>
        /// 重置資料
        /// </summary>
        public void ResetData()
        {
            foreach (var item in _list)
            {
                // Builds a new GameTime for each entry from the default's year, month and stage.
                item.GameTime = new GameTime(_defaultTime.Year, _defaultTime.Month, _defaultTime.Stage);
            }
        }

        public GameTimeData Get(string key)
        {
            // Matches the Unity asset name, not an Id; returns null when nothing matches.
            return _list.FirstOrDefault(x => x.name == key);
        }

        /// <summary>
        /// 讀取
        /// </summary>
        public void Load(TimeSave data)
        {
            var target = Get(data.Name);
            // A save with an unknown name is ignored.
            if (target != null)
            {
                target.GameTime = new GameTime(data.Year, data.Month, data.Stage);
            }
        }
    }
}
