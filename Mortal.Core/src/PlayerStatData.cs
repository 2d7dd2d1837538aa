/*
 * A collection of GameStat entries looked up by stat type. Reset resets each stat in the list.
 */
using NaughtyAttributes;
using System.Linq;
using UnityEngine;

namespace Mortal.Core
{
    /// <summary>
    /// 遊戲內角色數值設定
    /// </summary>
    [CreateAssetMenu(menuName = "Mortal/數值/數值集合")]
    public class PlayerStatData : CollectionData<GameStat>
    {
        [Button("排序")]
        private void Sort()
        {
            Resort();
        }

        public void Reset()
        {
            foreach (var stat in _list)
            {
                stat.Reset();
            }
        }

        public GameStat Get(GameStatType type)
        {
            // Returns the first stat with the given type, or null. Add and Set call through this
            // directly, so the type must be present in the list.
            return _list.FirstOrDefault(x => x.StatType == type);
        }

        public void Add(GameStatType type, int value)
        {
            Get(type).AddValue(value, true);
        }

        public void Set(GameStatType type, int value)
        {
            Get(type).SetValue(value);
        }
    }
}
